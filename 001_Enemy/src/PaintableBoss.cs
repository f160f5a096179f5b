/*
 * Runs a boss encounter timed to the music and draws its health bar. Each Update retries
 * Initialise until the game track, a MIDITrigger and the player are all found; Initialise then
 * turns the trigger's bar time, and that time plus duration, into a millisecond window on the
 * track's tempo map. While music time is inside that window, player accuracy above one half drains
 * health, and OnGUI draws the bar, a fading flash over the latest damage, a skull once dead and an
 * optional icon. Past the window, the defeat or survival objects are toggled on every frame and
 * the matching events fire once.
 */
using MIDITools;
using UnityEngine;

// controls the display and initialisation of a boss-style (or other!) dynamic health bar

public class PaintableBoss : MonoBehaviour
{
    // An enum indicating the side of the health bar the boss icon is drawn on
    public enum BossImageAlignment { onLeft, onRight }

    /// <summary>
    /// Added to the trigger's bar time through the tempo map in Initialise to give the end of the
    /// active window, so its length in milliseconds depends on the tempo at that point.
    /// </summary>
    [TooltipAttribute("Length of time the health bar and boss are considered active, after which, either the death or survives actions get triggered")]
    public BarTime duration = new BarTime(2, 0, 0);

    /// <summary>
    /// Besides seeding currentHealth in Initialise, this is the divisor for the bar fraction in
    /// OnGUI and GetHealthFraction and the multiplier in GetTotalScoreBase.
    /// </summary>
    [TooltipAttribute("How many health points this boss has, health is reduced on player hits and ribbon following")]
    public float healthAmount = 100.0f;

    /// <summary>
    /// Scaled by player accuracy and frame time in Update, so at accuracy 0.8 and a rate of 1.0 the
    /// boss loses 0.8 points per second of play.
    /// </summary>
    [TooltipAttribute("How much damage to the boss does ribbon following do per-second.")]
    public float ribbonDamagePerSecond = 1.0f;

    [TooltipAttribute("How much damage does each player shot on the boss inflict")]
    public float perShotDamage = 1.0f;

    /// <summary>
    /// Looked up with GetComponent on this object in Initialise when not assigned; its
    /// eventTriggerTime is the start of the active window.
    /// </summary>
    [HideInInspector]
    public MIDITrigger triggerTime;

    /// <summary>
    /// Reset to healthAmount by Initialise; ReduceHealth keeps it at or above zero.
    /// </summary>
    float currentHealth;

    GameTrack gameTrack;
    /// <summary>
    /// Millisecond bounds compared with gameTrack.musicTime; the window includes activateTimeMS and
    /// excludes deactivateTimeMS.
    /// </summary>
    int activateTimeMS;
    int deactivateTimeMS;

    /// <summary>
    /// Found for player one in Initialise when not assigned; supplies the accuracy used for damage
    /// and the skull texture drawn on death.
    /// </summary>
    [HideInInspector]
    public PlayerMovement thePlayer;

    // health-bar fade data
    float flashEnd;
    /// <summary>
    /// Created once as a white texture, then recoloured on each GUI pass with the flash alpha.
    /// </summary>
    Texture2D flashTex;
    /// <summary>
    /// Set to 1 by each hit and counted down in OnGUI, where it is also the flash alpha, so the
    /// flash fades out over about one second.
    /// </summary>
    float flashTimer;

    [TooltipAttribute("The texture used to render the background of the health bar")]
    public Texture healthBackgroundTexture;
    [TooltipAttribute("The texture used to render the health bar itself")]
    public Texture healthBarTexture;
    [TooltipAttribute("An optional icon image of the boss to draw next to the health bar")]
    public Texture bossIconImage;

    /// <summary>
    /// Given as fractions of the screen: OnGUI multiplies x and width by Screen.width and y and
    /// height by Screen.height, so x 0.25 lands at 480 on a 1920-wide screen.
    /// </summary>
    [TooltipAttribute("The rectangle defining the background 'frame' of the health bar")]
    public Rect rectBossHealthBackground;
    [TooltipAttribute("The rectangle encompassing the full health bar")]
    public Rect rectBossHealthBar;

    [TooltipAttribute("Draw the icon image on the left or right of the health bar")]
    public BossImageAlignment bossIconImageAlignment = BossImageAlignment.onRight;
    /// <summary>
    /// Measured in pixels of a 1920 by 1080 layout and scaled per axis to the current screen; a
    /// positive y moves the icon up.
    /// </summary>
    [TooltipAttribute("Location to draw the optional icon, relative to the anchor point")]
    public Vector2 bossIconImageOffset = Vector2.zero;

    [HeaderAttribute("Defeating boss means these are triggered.")]

    [TooltipAttribute("The game object that is enabled if the worm is defeated, or disabled if he survives, this should then drive the death anim at the correct time.")]
    public GameObject[] defeatedHierarchyArray;

    [TooltipAttribute("Event list triggered on the defeat of the boss")]
    public UnityEngine.Events.UnityEvent defeatActions;

    [HeaderAttribute("Boss survives, these occur.")]

    [TooltipAttribute("The game object that is enabled if the boss survives, or disabled if he's defeated, this should then drive the 'kills player' anim.")]
    public GameObject[] survivedHierarchyArray;

    [TooltipAttribute("Event list triggered on failure to defeat the boss")]
    public UnityEngine.Events.UnityEvent survivesActions;

    /// <summary>
    /// The delegate-typed events below are static, so every PaintableBoss shares the same
    /// subscriber lists.
    /// </summary>
    [HideInInspector]
    public delegate void BossDestroyedByPlayerOne(int bonusScoreForKill);
    [HideInInspector]
    public delegate void BossHitByPlayerOne(int scoreForHit);

    [HideInInspector]
    public static event BossDestroyedByPlayerOne BossDestroyedByP1Events_;
    [HideInInspector]
    public static event BossHitByPlayerOne BossHitByP1Events;

    /// <summary>
    /// Records the pre-hit health in flashEnd and restarts the flash so OnGUI can highlight the
    /// lost span; for example, health 40 hit for 15 becomes 25 with flashEnd 40. Overkill stops at
    /// zero.
    /// </summary>
    public void ReduceHealth(float amount)
    {
        flashTimer = 1.0f;
        flashEnd = currentHealth;
        currentHealth = Mathf.Max(0.0f, currentHealth - amount);
    }

    [HideInInspector]
    public bool fadeTrigger;
    public void TriggerFade()
    {
        fadeTrigger = true;
    }

    private bool encountered = false;
    int currentBonusScore;

    void Awake()
    {
        // Clears the static events shared by every instance, so a handler subscribed before this
        // Awake runs is dropped.
        BossDestroyedByP1Events_ = null;
        BossHitByP1Events = null;
        currentBonusScore = 0;
    }

    public bool IsDead()
    {
        // Compares against Epsilon rather than testing equality; ReduceHealth floors health at
        // exactly zero, which this catches.
        return currentHealth < Mathf.Epsilon;
    }

    /// <summary>
    /// The running total is passed to BossDestroyedByP1Events_ when the boss ends the window dead.
    /// </summary>
    public void AddToCurrentBonusScore( int baseScore )
    {
        currentBonusScore += baseScore;
    }

    /// <summary>
    /// Notifies hit listeners, then adds the same amount to the bonus total.
    /// </summary>
    public void TriggerHitEvent(int baseScore)
    {
        if (BossHitByP1Events != null)
            BossHitByP1Events(baseScore);

        AddToCurrentBonusScore( baseScore );
    }

    /// <summary>
    /// Truncates healthAmount times the settings base to an int and doubles it: with health 100 and
    /// a base of 5 that is 500, giving 1000. Update reports this to the platform on each encounter.
    /// </summary>
    public int GetTotalScoreBase()
    {
        int baseScoreFull = (int)(healthAmount * Settings.GetBaseScoreBase());
        return 2 * baseScoreFull;
    }


    public bool InActiveWindow()
    {
        return gameTrack.musicTime >= activateTimeMS && gameTrack.musicTime < deactivateTimeMS;
    }

    public bool PastActiveWindow()
    {
        return gameTrack.musicTime >= deactivateTimeMS;
    }

    public float GetHealthFraction()
    {
        return Mathf.Clamp01(currentHealth / healthAmount);
    }

    /// <summary>
    /// Update resets this to false while inside the window, so if music time goes back into the
    /// window, the ending can fire again once it leaves.
    /// </summary>
    bool endingTriggered = false;

    public void Update()
    {
        // Until Initialise succeeds nothing else runs, and it is retried every frame.
        if (!initialised && !Initialise())
            return;     // don't continue until ok

        // Ribbon damage applies only above 0.5 accuracy: at 60 frames per second with accuracy 0.8
        // and a rate of 1.0, each frame removes about 0.013.
        if (InActiveWindow() && thePlayer != null)
        {
            // Makes the score and encounter report happen once per pass through the window; the
            // flag is cleared only while music time is before the window.
            if (!encountered)
            {
                ZenraVik.Platform.AddToBaseScore(GetTotalScoreBase());
                ZenraVik.Platform.BossEncounter();
                encountered = true;
            }
            endingTriggered = false;

            // ribbon-following into health bar
            if (thePlayer.Accuracy > 0.5f)
                ReduceHealth(thePlayer.Accuracy * ribbonDamagePerSecond * Time.deltaTime);
        }
        else if (PastActiveWindow())
        {
            // The hierarchies are set on every frame past the window, not once, so they keep
            // matching the final health result.
            bool dead = IsDead();

            if (survivedHierarchyArray != null && survivedHierarchyArray.Length > 0)
            {
                foreach (GameObject go in survivedHierarchyArray)
                {
                    go.SetActive(!dead);
                }
            }
            if (defeatedHierarchyArray != null && defeatedHierarchyArray.Length > 0)
            {
                foreach (GameObject go in defeatedHierarchyArray)
                {
                    go.SetActive(dead);
                }
            }

            // trigger only once
            if (!endingTriggered)
            {
                // Runs once per exit from the window; on defeat it reports to the platform, passes
                // the accumulated bonus to destroyed listeners, then invokes defeatActions.
                if (dead)
                {
                    ZenraVik.Platform.BossDestroyed();
                    if (BossDestroyedByP1Events_ != null)
                        BossDestroyedByP1Events_(currentBonusScore);

                    if (defeatActions != null)
                        defeatActions.Invoke();
                }
                else
                {
                    if (survivesActions != null)
                        survivesActions.Invoke();
                }
                endingTriggered = true;
            }
        }
        else
        {
            encountered = false;
        }
    }

    bool initialised;
    public bool IsInitialised { get { return initialised; } }

    // This should be a one-time initialisation.
    bool Initialise ()
    {
        // Health is reset as well, so every retry before success restarts the boss at full health.
        endingTriggered = false;

        currentHealth = healthAmount;

        // Possibly initialised, once-only when missing, so might have been lost between scenes
        if(flashTex == null)
            flashTex = PlayerScore.CreateColourTexture(Color.white);

        if (gameTrack == null)
            gameTrack = GameTrack.Get();

        // The trigger and player lookups wait until the game track reports initialised, because
        // the window needs its tempo map.
        if (gameTrack && gameTrack.IsInitialised)
        {
            if (!triggerTime)
                triggerTime = GetComponent<MIDITrigger>();

            if (triggerTime)
            {
                // calculates the start and end times _according to the tempoMap_ which is important when using the MIDI Tools...
                activateTimeMS = gameTrack.tempoMap.GetMillisecondTimeFromBarTime(triggerTime.eventTriggerTime);
                // Adds duration in bar time first, then converts to milliseconds, so any tempo
                // changes inside the window are counted.
                deactivateTimeMS = gameTrack.tempoMap.GetMillisecondTimeFromBarTime(gameTrack.tempoMap.AddBarTimeToBarTime(triggerTime.eventTriggerTime, duration));
            }
            else
                Debug.Log("There's no MIDI Trigger specifying the trigger time! (" + name + ")");


            if (thePlayer == null )
                thePlayer = PlayerMovement.FindPlayerMovement(PlayerNumber.playerOne);
        }

        // Success needs all three; otherwise this returns false and Update calls it again next
        // frame.
        if (gameTrack && gameTrack.IsInitialised && triggerTime && thePlayer)
        {
            initialised = true;
        }

        return initialised;
    }

    void Start ()
    {
        // If this early attempt succeeds, the initialised check in Update skips all later calls.
        Initialise();
    }

    void OnGUI() 
    {
        if( gameTrack != null && InActiveWindow() && !gameTrack.IsPaused() )     // it's one-pass between deactivation and the gameTrack being paused, so don't update in the paused state
        {
            // Same clamped fraction as GetHealthFraction; it sets how much of the full bar width
            // is drawn.
            float fraction = currentHealth / healthAmount;
            fraction = Mathf.Clamp01(fraction);
            // Local copies for positioning, these are adjusted for the different resolutions
            Rect rectBossHealth = rectBossHealthBackground;
            Rect rectBossHealthFull = rectBossHealthBar;

            // Fractional rects become pixels here; only these local copies change, so the
            // inspector values stay fractional.
            rectBossHealth.x *= Screen.width;
            rectBossHealth.y *= Screen.height;
            rectBossHealth.width *= Screen.width;
            rectBossHealth.height *= Screen.height;

            rectBossHealthFull.x *= Screen.width;
            rectBossHealthFull.y *= Screen.height;
            rectBossHealthFull.width *= Screen.width;
            rectBossHealthFull.height *= Screen.height;

            // Local copy of the 'full' rect, so we can change the width without effecting the true object, also adjusted for screen-size
            // This is the full length of the health bar
            float fullRectWidth = rectBossHealthFull.width;

            // the amount of paintable to render, according to the health fraction
            rectBossHealthFull.width = fullRectWidth * fraction;

            // The health bar background
            GUI.DrawTexture(rectBossHealth, healthBackgroundTexture);

            // Flash tick-down
            if (flashTimer > 0.0f)
            {
                // The countdown happens inside the GUI pass rather than in Update.
                flashTimer -= Time.deltaTime;

                // Flash is white with varying alpha
                float flashWidth = ((fullRectWidth * (flashEnd / healthAmount)) - rectBossHealthFull.width );
                // The flash runs from the current end of the bar to where the bar ended before the
                // last hit: with a 600-pixel bar, healthAmount 100, flashEnd 40 and health 25, the
                // bar is 150 wide and the flash is 240 − 150 = 90 wide.
                Rect flashRect = new Rect(rectBossHealthFull.x + rectBossHealthFull.width, rectBossHealthFull.y, flashWidth, rectBossHealthFull.height);

                // flashTimer is used as the alpha, so the flash goes from opaque to clear as the
                // timer falls to zero.
                PlayerScore.AdjustTextureColour( flashTex, new Color(1.0f, 1.0f, 1.0f, flashTimer) );

                // we're dead? Let's draw the entire background in the flash-texture
                if (IsDead() )
                {
                    GUI.DrawTexture(rectBossHealth, flashTex);
                }
                else
                {
                    GUI.DrawTexture(flashRect, flashTex);
                }
            }

            // _if_ dead, then draw a skull between the flash and the actual bar
            if (IsDead() )
            {
                Rect skullRect;
                skullRect = new Rect();
                // The skull is drawn three times as layered shadows: a dark copy at 6% of screen
                // height and 0.3 alpha, a 5% copy at 0.5 alpha shifted 2 pixels right and down,
                // then a 5% copy at the centre.
                skullRect.width = Screen.height * 0.06f;
                skullRect.height = Screen.height * 0.06f;
                skullRect.center = rectBossHealth.center;

                Color oldColour = GUI.color;
                GUI.color = new Color(0.0f, 0.0f, 0.0f, 0.3f);
                GUI.DrawTexture(skullRect, thePlayer.GetSkullTexture());

                GUI.color = new Color(0.0f, 0.0f, 0.0f, 0.5f);

                skullRect.width = Screen.height * 0.05f;
                skullRect.height = Screen.height * 0.05f;
                skullRect.center = rectBossHealth.center + new Vector2(2.0f, 2.0f);
                GUI.DrawTexture(skullRect, thePlayer.GetSkullTexture());

                // Restores the saved GUI colour so the last skull and the bar are not tinted by
                // the dark shadow colour.
                GUI.color = oldColour;
                skullRect.width = Screen.height * 0.05f;
                skullRect.height = Screen.height * 0.05f;
                skullRect.center = rectBossHealth.center;
                GUI.DrawTexture(skullRect, thePlayer.GetSkullTexture());
            }

            // The clamped, forced health-bar within the background
            GUI.DrawTexture(rectBossHealthFull, healthBarTexture);

            if (bossIconImage)
            { 
                // Ratios against a 1920 by 1080 layout; the icon's size and offset scale
                // separately on each axis.
                float widthScaleRatio = Screen.width / 1920.0f;
                float heightScaleRatio = Screen.height / 1080.0f;

                float iconOffsetX = bossIconImageOffset.x * widthScaleRatio;
                float iconOffsetY = bossIconImageOffset.y * heightScaleRatio;

                // The icon's top sits above the background by the offset plus half the bar height;
                // on the right it starts at the background's right edge, and on the left its right
                // side meets the background's left edge plus the offset.
                Vector2 iconPos = new Vector2( rectBossHealth.x + iconOffsetX, rectBossHealth.y - iconOffsetY - rectBossHealth.height * 0.5f);
                if (bossIconImageAlignment == BossImageAlignment.onRight)
                    iconPos.x += rectBossHealth.width;
                else
                    iconPos.x -= bossIconImage.width * widthScaleRatio;

                Vector2 iconSize = new Vector2(bossIconImage.width * widthScaleRatio, bossIconImage.height * heightScaleRatio);

                Rect iconRect = new Rect(iconPos, iconSize);
                // White so the icon is drawn with its own colours, not the tint left by earlier
                // draws.
                GUI.color = Color.white;
                GUI.DrawTexture(iconRect, bossIconImage);
            }
        }
    }
}
