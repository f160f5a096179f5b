/*
 * Turns frame-to-frame change in a transform's local Z rotation into a -1..1 float animator
 * parameter. Update takes the shortest signed difference between the previous and current angle
 * and eases the parameter toward it at animationRate. When rolling stops, SmoothStep eases the
 * parameter back to 0 over decayTime. Initialise checks the Animator, its controller and the named
 * parameter; on the first failure it logs one error and stops for good.
 */
using UnityEngine;
using MIDITools;


namespace ZenraVik
{
    /// <summary>
    /// This class is used to animate a single Object connected to an animator with roll in its range - can be either left or right rotating.
    /// </summary>
	public class RollAnimator : MonoBehaviour
    {
        private bool initialised = false;
        /// <summary>
        /// Latched by any failed check, so Initialise stops retrying and each error is logged only
        /// once.
        /// </summary>
        private bool invalidSettings = false;

        private Animator theAnimator = null;
        [Header("What drives this?")]
        [Tooltip("Transform that drives the roll (taken from Z rotation), if none, uses the object's transform")]
        public Transform rotationTransform = null;

        /// <summary>
        /// Last value sent while rolling; the starting point both for easing and for decay.
        /// </summary>
        private float lastRollRateSet = 0;
        /// <summary>
        /// Value reached during decay; it becomes the new starting point if rolling resumes
        /// mid-decay, so the parameter does not jump.
        /// </summary>
        private float lastDecayRateSet = 0;
        /// <summary>
        /// Starts at 0, so the first frame measures its difference from 0 degrees.
        /// </summary>
        private float previousRollAngle = 0;
        private float decayTimer = 0;
        private bool decaying = false;

        [Header("Animation settings")]
        [Tooltip("String name of the attribute that is driven by the animation system, range from -1 thru 0 to 1.")]
        public string animAttribute = "Blend";
        /// <summary>
        /// Cached hash, so SetFloat does not look the name up each frame.
        /// </summary>
        private int animAttributeID = -1;
        [Tooltip("Rate at which turning causes the animation to trigger, higher means more reactive animation")]
        public float animationRate = 1.0f;
        [Tooltip("Time over which no movement causes animation to drift back to idle...")]
        public float decayTime = 1.0f;

        public string ClassName
        {
            get
            {
                // For example, ZenraVik.RollAnimator gives RollAnimator.
                string[] parts = this.GetType().FullName.Split('.');
                return parts[parts.Length - 1];
            }
        }

        bool Initialise()
        {
            if (this.invalidSettings == false)
            {
                theAnimator = GetComponent<Animator>();
                if (theAnimator != null)
                {
                    if (theAnimator.isActiveAndEnabled)
                    {
                        if (theAnimator.runtimeAnimatorController != null)
                        {

                            if (this.rotationTransform == null)
                            {
                                this.rotationTransform = this.transform;
                            }

                            if (AnimTools.ContainsParam(theAnimator, this.animAttribute))
                            {
                                this.animAttributeID = Animator.StringToHash(this.animAttribute);
                                initialised = true;
                            }
                            else
                            {
                                this.invalidSettings = true;
                                Debug.LogError(string.Format("{0}: AnimatorController assigned to Animator component doesn't have an attribute named '{1}' !\n\r{2}", ClassName, animAttribute, theAnimator.ListAttributes()));
                            }
                        }
                        else
                        {
                            this.invalidSettings = true;
                            Debug.LogError(string.Format("{0} script is attached to an object whos Animator component doesn't have an AnimationController assigned!", ClassName));
                        }
                    }
                    else
                    {
                        this.invalidSettings = true;
                        Debug.LogError(string.Format("{0} script is attached to an object whos Animator component isn't active in the object!", ClassName));
                    }
                }
                else
                {
                    this.invalidSettings = true;
                    Debug.LogError(string.Format("{0} script is attached to an object that does not contain an Animator component", ClassName));
                }
            }

            return this.initialised;
        }

        void Start()
        {
            Initialise();
        }

        /// <summary>
        /// Wraps into 0..360 by whole turns: -30 gives 330 and 370 gives 10, while 360 itself is
        /// kept.
        /// </summary>
        float ClampDegrees(float angle)
        {
            while (angle > 360)
            {
                angle = angle - 360;
            }
            while (angle < 0)
            {
                angle = angle + 360;
            }
            return angle;
        }

        float ClampDegreesSigned(float angle)
        {
            while (angle > 360)
            {
                angle = angle - 360;
            }
            while (angle < 360)
            {
                angle = angle + 360;
            }
            return angle;
        }

        /// <summary>
        /// A plain signed difference, angle2 - angle1, with no wrapping.
        /// </summary>
        float Clockwise(float angle1, float angle2)
        {
            float result;
            result = angle2 - angle1;

            return result;

        }

        /// <summary>
        /// The same difference taken the other way round the circle: a non-negative value loses 360
        /// and a negative one gains 360, so -340 becomes 20.
        /// </summary>
        float AntiClockwise(float angle1, float angle2)
        {
            float result;
            result = angle2 - angle1;
            result = result >= 0 ? result - 360 : result + 360;

            return result;
        }


        void Update()
        {
            if (this.initialised == false)
            {
                if (Initialise() == false)
                {
                    return;
                }
            }

            Quaternion q = this.rotationTransform.localRotation;

            Vector3 qe = q.eulerAngles;

            float angle = ClampDegrees(qe.z);

            float clockwise = Clockwise(angle, previousRollAngle);
            float antiClock = AntiClockwise(angle, previousRollAngle);

            float relative = clockwise;

            // Keeps whichever way round is shorter. For example, previous 10 and current 350 give
            // -340 and 20, so relative is 20. The sign is previous minus current.
            if(Mathf.Abs(clockwise) > Mathf.Abs(antiClock))
            {
                relative = antiClock;
            }

            previousRollAngle = angle;

            float newRate = 0;

            // A step below 0.01 degrees in a frame counts as no roll.
            if (Mathf.Abs(relative) < 0.01f)
            {
                // Make it decay towards 0
                if (decaying)
                {
                    // Reduce the decay timer and apply to the value
                    decayTimer = decayTimer - Time.deltaTime;
                    if (decayTimer <= 0)
                    {
                        newRate = lastRollRateSet = 0;
                    }
                    else
                    {
                        // Eases from lastRollRateSet down to 0 as decayTimer falls; halfway
                        // through, SmoothStep gives half the last value.
                        newRate = Mathf.SmoothStep(0, lastRollRateSet, decayTimer / this.decayTime);
                    }
                }
                else
                {
                    // The first still frame after movement starts the decay at full value (t = 1).
                    // If the rate is already 0, nothing changes and newRate stays 0.
                    if (Mathf.Abs(lastRollRateSet) > 0)
                    {
                        //decaying
                        decaying = true;
                        decayTimer = this.decayTime;
                        newRate = Mathf.SmoothStep(0, lastRollRateSet, decayTimer / this.decayTime);
                    }
                }

                // Recorded on every still frame, including 0 once the decay ends.
                lastDecayRateSet = newRate;
            }
            else
            {
                if (decaying)
                {
                    // Resuming mid-decay continues from the decayed value rather than the value
                    // from before the decay.
                    lastRollRateSet = lastDecayRateSet;
                }
                decaying = false;

                // Eases toward the raw step in degrees. Example: last 0, step 2, dt 0.02 and rate
                // 1 give 0.04. Lerp clamps its t, so a dt * animationRate of 1 or more jumps
                // straight to the step before the -1..1 clamp.
                newRate = Mathf.Lerp(lastRollRateSet, relative, (Time.deltaTime * this.animationRate));
                newRate = Mathf.Clamp(newRate, -1, 1);
                lastRollRateSet = newRate;
            }

            // Sent every frame, including 0 when idle.
            theAnimator.SetFloat(this.animAttributeID, newRate);
        }
    }
}
