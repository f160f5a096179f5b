using UnityEngine;

/// <summary>
/// A script to trigger dynamic glowing effects on a boss object
/// </summary>
public class GlowControl : MonoBehaviour
{

    /// <summary>
    /// A micro timer script to allow easy addition of triggered timing events
    /// </summary>
    public class MFTimer
    {
        private float currentTimer = 0.0f;
        private bool active = false;
        private bool hasStarted = false;
        private float initialDuration = 1.0f;

        /// <summary>
        /// Returns the fraction of time left in the current timer, defaults to 0 if no duration set
        /// </summary>
        public float RemainingFraction
        {
            get
            {
                // Assumes the duration is non-zero. With a zero duration the division yields NaN
                // or infinity before the clamp.
                return Mathf.Clamp01(currentTimer / initialDuration);
            }
        }

        /// <summary>
        /// Returns the fraction of time elapsed in the current timer, defaults to 1 if no duration set
        /// </summary>
        public float ElapsedFraction
        {
            get
            {
                return 1.0f - RemainingFraction;
            }
        }

        /// <summary>
        /// Returns the time left in the current timer, defaults to 0 if no duration set
        /// </summary>
        public float RemainingTime
        {
            get
            {
                return currentTimer;
            }
        }

        /// <summary>
        /// Returns the time elapsed in the current timer, defaults to 1 if no duration set
        /// </summary>
        public float ElapsedTime
        {
            get
            {
                return initialDuration - currentTimer;
            }
        }

        /// <summary>
        /// Is this timer active? (it has been started and is still counting time)
        /// </summary>
        public bool IsActive
        {
            get
            {
                return active;
            }
        }

        /// <summary>
        /// has the timer EVER been started?
        /// </summary>
        public bool HasStarted
        {
            get
            {
                return hasStarted;
            }
        }

        /// <summary>
        /// Resets the timer, stops it from running but does not disable it, this can then be started again with a new duration
        /// </summary>
        public void Reset()
        {
            currentTimer = 0.0f;
            hasStarted = false;
            active = false;
        }

        /// <summary>
        /// Sets the timer to active
        /// </summary>
        /// <param name="duration"></param>
        public void Start(float duration)
        {
            initialDuration = duration;
            active = true;
            currentTimer = initialDuration;
            hasStarted = true;
        }

        /// <summary>
        /// Sets the timer into start mode and uses its existing duration to start timing
        /// </summary>
        public void Start()
        {
            Start(initialDuration);
        }

        /// <summary>
        /// Pauses the current timing, but does not continue until Resume is called
        /// </summary>
        public void Pause()
        {
            active = false;
        }

        /// <summary>
        /// Restarts a timer that has been paused
        /// </summary>
        public void Resume()
        {
            active = true;
        }

        /// <summary>
        /// Stops the timer, this can then be restarted with a new duration if required
        /// </summary>
        public void Stop()
        {
            active = false;
            currentTimer = 0.0f;
        }

        /// <summary>
        /// returns true if the timer is running (active) and has elapsed the timer (so it has timed out)
        /// </summary>
        /// <returns></returns>
        public bool UpdateHasElapsed()
        {
            bool ret = false;

            if (active)
            {
                // dont run assume one loop per intended duration
                active = false;

                // A paused or stopped timer never reaches here. A timer at zero or below never
                // reports elapsed again.
                if (currentTimer > 0)
                {
                    currentTimer -= Time.deltaTime;
                    if (currentTimer > 0)
                    {
                        active = true;
                    }
                    else
                    {
                        ret = true;
                    }
                }
            }

            return ret;
        }
    }

    [Tooltip("Material used for glowing parts that will be faded on death")]
    public Material glowMaterialToFade;        // the glowing part material that we can fade to black over time
    [Tooltip("Threshold glow, below which, hides the renderers")]
    public float glowThreshold = 0.5f;
    [Tooltip("Renderers to disable when glow reduces below threshold")]
    public Renderer[] renderersToHide;         // optional array of renderers to hide too
    [Tooltip("Minimum glow dipping amount")]
    public float minGlow = 0.1f;

    private bool renderersHidden = false;     // state flag

    private const string EmissiveColour = "_EmissionColor";
    private const string DiffuseColour = "_Color";

    private MFTimer flickerTimer;   // timer for random flickering (micro flicker)
    private MFTimer fadeTimer;      // timer for fading out the emissive glow
    private MFTimer dipTimer;       // timer for temporarily dipping the glow level

    private bool initialised = false;

    private float randomFlicker = 0.0f;
    private float randomFlickerTarget = 0.0f;

    /// <summary>
    /// Initialises the timing class elements..
    /// </summary>
    /// <returns></returns>
    bool Initialise()
    {
        flickerTimer = new MFTimer();
        fadeTimer = new MFTimer();
        dipTimer = new MFTimer();
        initialised = true;
        return initialised;
    }

    /// <summary>
    /// Triggers a micro flicker effect
    /// </summary>
    /// <param name="duration"></param>
    public void FlickerGlow(float duration)
    {
        flickerTimer.Start(duration);
    }

    /// <summary>
    /// Triggers a fade effect
    /// </summary>
    /// <param name="duration"></param>
    public void FadeOffGlow(float duration)
    {
        fadeTimer.Start(duration);
    }

    /// <summary>
    /// Triggers a dip effect
    /// </summary>
    /// <param name="duration"></param>
    public void DipGlow(float duration)
    {
        dipTimer.Start(duration);
    }

    void Start()
    {
        Initialise();
    }

    /// <summary>
    /// Per frame updates 
    /// </summary>
    void Update()
    {
        // get set
        if (!initialised && !Initialise())
            return;

        float flicker = 1.0f;
        float fader = 1.0f;
        float dipper = 1.0f;

        // update glow effect states..
        flickerTimer.UpdateHasElapsed();
        fadeTimer.UpdateHasElapsed();
        dipTimer.UpdateHasElapsed();

        // apply glow flicker
        if (flickerTimer.IsActive)
        {

            // A new target is picked about one frame in ten, and it is eased toward by 20% each
            // frame, which smooths out the jitter. A negative flicker makes the lerp below
            // extrapolate under minGlow.
            if (Random.Range(0, 10) == 0)
            {
                randomFlickerTarget = Random.Range(-1.0f, 1.0f);
            }

            randomFlicker = Mathf.Lerp(randomFlicker, randomFlickerTarget, 0.2f);

            flicker = randomFlicker;
        }

        // apply glow fade
        if (fadeTimer.HasStarted)
        {
            // The fade keeps applying after it ends, because HasStarted stays true.
            // RemainingFraction 0 then holds the glow at minGlow until Reset.
            fader = Mathf.SmoothStep(0.0f, 1.0f, fadeTimer.RemainingFraction);
        }

        // dip bright spot
        if (dipTimer.IsActive)
        {
            // mirrored and reset start-end state
            dipper = 1.0f + Mathf.Sin(Mathf.PI + (Mathf.PI * dipTimer.RemainingFraction));
        }

        // calculate glow level using flicker, fade and dip
        SetGlow(Mathf.Lerp(minGlow, 1.0f, flicker * fader * dipper));




    }

    /// <summary>
    /// sets the glow level of all renderes that contain the global glow material we are looking for
    /// </summary>
    /// <param name="amount"></param>
    /// <param name="fadeToColour"></param>
    /// <param name="useColour"></param>
    void SetGlow(float amount, Color fadeToColour = new Color(), bool useColour = false)
    {
        if (renderersToHide != null && renderersToHide.Length > 0)
        {
            // Renderers are only toggled when they cross the threshold. At exactly the threshold
            // "<" and "<=" disagree, so an amount equal to glowThreshold can toggle the renderers
            // back to hidden.
            if ((renderersHidden && amount >= glowThreshold) || (!renderersHidden && amount < glowThreshold))
            {
                renderersHidden = amount <= glowThreshold;
                foreach (Renderer r in renderersToHide)
                {
                    if (r)
                    {
                        r.enabled = (!renderersHidden);
                    }
                }
            }
        }

        if (glowMaterialToFade != null)
        {
            // find frank renderers
            Renderer[] rends = GetComponentsInChildren<Renderer>();

            // set up new glow color
            Color col = glowMaterialToFade.GetColor(EmissiveColour);
            if (useColour)
            {
                col = Color.Lerp(fadeToColour, col, amount);
            }
            else
            {
                col *= amount;
            }
            // apply to other renderers too as a batch process
            foreach (Renderer r in rends)
            {
                // get the material names and compare with incoming glowing material to find replaceable material string
                Material[] mats = r.materials;
                bool updateMaterial = false;
                for (int i = 0; i < mats.Length; i++)
                {
                    if (mats[i].name == glowMaterialToFade.name + " (Instance)")
                    {
                        mats[i].SetColor(EmissiveColour, col);
                        mats[i].SetColor(DiffuseColour, col);
                        updateMaterial = true;
                    }
                }
                if (updateMaterial)
                {
                    // Materials are assigned back only when one of them changed, which avoids
                    // reassigning arrays for unrelated renderers.
                    r.materials = mats;
                }
            }
        }
    }
}
