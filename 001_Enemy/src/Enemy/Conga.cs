/*
 * Moves a wave's units in single file along the intro, holding and outro paths, each unit starting
 * one separation after the one before it. Each frame after base.Update it caches the points where
 * the paths join and optionally snaps the wave object to the camera track. For each unit not
 * driven externally, it gets the phase from GetMovementPhase, builds a local position and
 * rotation, and passes them to the unit unless the unit is destroyed but still performing an
 * action. While the wave is inactive, units that had started and are not destroyed are marked
 * missed.
 */
using UnityEngine;
using MIDITools;


 
namespace Enemy
{
    public class Conga : Enemy.BaseMovement
    {

        [Header("Unit rolling characteristics")]
        [Tooltip("Affects how much the direction is used to roll the craft, 1.0f gives a subtle smooth banking effect, 0.0f effectively turns off the rolling.")]
        public float rollVelocityModifier = 0.0f;

        [Tooltip("The maximum angle that the craft will bank to on turns, the closer to 90, the closer to yank and bank the motion will be")]
        public float rollMaximumAngle = 30.0f;
      





        /// <summary>
        /// Set once every path instance reports initialised; until then the endpoints are sampled
        /// again on each active frame.
        /// </summary>
        bool fixedPositionsSetup = false;

        /// <summary>
        /// These endpoints join the paths: the intro is shifted so its end meets the holding start,
        /// and the outro so its start meets the holding end.
        /// </summary>
        Vector3 introEndPosition, holdingStartPosition, holdingEndPosition, outroStartPosition;

        Vector3 GetIntroEndPosition()
        {
            return introPathInstance.GetPositionEx(1.0f);
        }
        Vector3 GetHoldingStartPosition()
        {
            return holdingPathInstance.GetPositionEx(0.0f);
        }
        Vector3 GetHoldingEndPosition()
        {
            return holdingPathInstance.GetPositionEx(1.0f);
        }

        Vector3 GetOutroStartPosition()
        {
            return outroPathInstance.GetPositionEx(0.0f);
        }




        void Update()
        {
       
            base.Update();
            if (IsInitialised == false) return;

            /// Fix the start and end positions in the case that they can be computed...
            if (IsActive)
            {



                if (fixedPositionsSetup == false)
                {
                    introEndPosition = GetIntroEndPosition();
                    holdingStartPosition = GetHoldingStartPosition();
                    holdingEndPosition = GetHoldingEndPosition();
                    outroStartPosition = GetOutroStartPosition();


                    // Spline paths return placeholder positions before they initialise, so the
                    // cached endpoints are only frozen once all three paths are ready.
                    if ((introPathInstance.IsInitialised) && (holdingPathInstance.IsInitialised) && (outroPathInstance.IsInitialised))
                    {
                        fixedPositionsSetup = true;
                    }
                }

                // In this mode the wave object follows the camera track, and because unit
                // positions are set as local they travel with it.
                if (pathMode == SplineType.followCameraPath)
                {
                    transform.rotation = gameTrack.GetCurrentOrientation();
                    transform.position = gameTrack.GetCurrentPosition();
                }


                // Perform the compute step for each unit in the conga...
                foreach (var unit in units)
                {

                    if (unit.IsBeingExternallyDriven == false)
                    {

                        float phaseFraction;
                        MovementPhase phase = GetMovementPhase(unit.UnitIndex, out phaseFraction);


                        Vector3 localPos = Vector3.zero;
                        Quaternion rotation = Quaternion.identity;
                        unit.Phase = phase;


                        switch (phase)
                        {
                            case (MovementPhase.intro):
                                {

                                    introPathInstance.GetPositionAndOrientation(phaseFraction, ref localPos, ref rotation);
                                        // Shifts the intro so its end lands on the holding start.
                                        // For example, if the intro ends at (0,0,10) and holding
                                        // starts at (2,0,5), an intro point at (0,0,8) becomes
                                        // (2,0,3).
                                        localPos = localPos - introEndPosition + holdingStartPosition;
                                        rotation = introPathInstance.GetOrientationEx(phaseFraction);

                                    unit.SetVulnerable();
                                    // Time left before exit is the rest of the intro plus the
                                    // whole holding time; fraction 0.25 of a 2000 ms intro gives
                                    // 1500 + holding.
                                    unit.DurationTillExit = (int)((1.0f - phaseFraction) * introDurationMS) + holdingDurationMS;
                                }
                                break;
                            case (MovementPhase.holding):
                                {
                                   localPos = holdingPathInstance.GetPositionEx(phaseFraction);

                                    if (unit.rotateToFacePlayer)
                                    {
                                        Vector3 dir = unit.GetDirection();

                                        // Example: with rollVelocityModifier 1 and dir.x 0.005,
                                        // the roll is 0.5 after clamping, so with a 30° maximum
                                        // the unit rolls −15° about z.
                                        float bank = 100.0f *  rollVelocityModifier;



                                        float speedBank = rollMaximumAngle;
                                        float zRot = Mathf.Clamp(dir.x * bank, -1.0f, 1.0f);
                                        Quaternion z = Quaternion.Euler(0.0f, 0.0f, -zRot * speedBank);

                                        Vector3 worldUp = z * Vector3.up;

                                        // Applying Inverse(rotation) to the wave's own forward
                                        // gives local +Z, so tempDir is local −Z. The unit eases
                                        // 10% of the way toward facing along it each frame.
                                        Vector3 tempDir = - (Quaternion.Inverse(transform.rotation) * transform.forward);

                                        rotation = (Quaternion.Slerp(unit.gameObject.transform.localRotation, Quaternion.LookRotation(tempDir, worldUp), .1f));
                                    }
                                    else
                                        rotation = holdingPathInstance.GetOrientationEx(phaseFraction);

                                    unit.SetVulnerable();
                                    unit.DurationTillExit = (int)((1.0f - phaseFraction) * holdingDurationMS);
                                }
                                break;
                            case (MovementPhase.outro):
                                {

                                    outroPathInstance.GetPositionAndOrientation(phaseFraction, ref localPos, ref rotation);

                                    // Shifts the outro so its start lands on the holding end.
                                    localPos = holdingEndPosition + localPos - outroStartPosition;

                                    if (unit.rotateToFacePlayer)
                                    {
                                        rotation = (Quaternion.Slerp(unit.gameObject.transform.localRotation, rotation, .1f));

                                    }


                                    unit.DurationTillExit = (0);
                                    unit.SetVulnerable();

                                    // A unit still alive in the last 1% of the outro is reported
                                    // missed.
                                    if ((phaseFraction > 0.99f) && (unit.IsDestroyed() == false))
                                    {
                                        unit.Missed();
                                    }
                                }
                                break;

                            case (MovementPhase.completed):
                                {
                                    // Completed units are parked at the same far −Z point that
                                    // Spline returns before it is ready, and are reported missed
                                    // on every such frame.
                                    localPos = new Vector3(0.0f, 0.0f, - 10000.0f);
                                    unit.Missed();
                                }
                                break;

                            default:
                                {
                                    localPos = new Vector3(0.0f, 0.0f, -10000.0f);
                                }
                                break;

                        }


                        if (unit.IsDestroyedButPerformingAction())
                        {
                            // The unit is being controlled by another script for destroyed movement...
                        }
                        else
                        {
                            unit.SetDesiredLocalPosition(localPos);
                            unit.SetDesiredLocalRotation(rotation);
                        }

                    }
                }
            }
            else
            {
                // Keep track of units which are outside the active range at the end of the song - these could have also been destroyed by the player... 
                foreach (var unit in units)
                {
                    // Units that never started are not counted as missed.
                    if ((unit.IsDestroyed() == false) && (unit.Phase != MovementPhase.not_yet_active))
                    {
                        unit.Missed();
                    }
                }
            }



        }

    }
}
