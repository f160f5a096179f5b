/*
 * Tracks one player's score and score multiplier and draws the matching IMGUI HUD: a score panel
 * in the top-left corner and a progress bar that follows the player on screen. Points arrive
 * through AddToCurrentScore, either from ribbon accuracy scaled by music time or from enemy, boss
 * and collectable event handlers that Update subscribes once initialisation has succeeded. Each
 * addition raises the score by the points times the current multiplier, and raises the multiplier
 * progress by the raw points; each full threshold of progress steps the multiplier up, to at most
 * 8, while LostBonus halves it. Update advances the pulse, popup and HUD fade timers, and OnGUI
 * reads that shared state to lay out and draw every element. Nothing scores or draws until
 * Initialise finds the platform's track database, an assigned PlayerMovement, an initialised
 * GameTrack and Settings.
 */
using System;
using UnityEngine;
using System.Xml.Serialization;

[AddComponentMenu("Scripts/ZenraVik/Scoring/PlayerScore")]
public class PlayerScore : MonoBehaviour
{
    #region Constants
    private const int bossNodeScore = 250;
    private const int bossNodeGroupScore = 500;
    private const int bossScore = 5000;
    #endregion

    /// <summary>
    /// Supplies the player number, screen position, accuracy, destroyed state and shield capacitor
    /// state; it must be assigned through the PlayerMovement property before Initialise can finish.
    /// </summary>
    private PlayerMovement playerMovement;

    #region HUD Progress Bar Members

    [Header("HUD Progress Settings")]
    [Tooltip("Colour used for background of progress bar")]
    public Color backgroundColour = new Color(0.0f, 0.0f, 0.0f, 0.25f);
	[Tooltip("Colour used for foreground of progress bar")]
    public Color foregroundColour = new Color(1.0f, 1.0f, 1.0f, 0.75f);

    [Tooltip("Width of the progress bar in pixels")]
    public float progressBarWidth = 220.0f;
	[Tooltip("Height of the progress bar in pixels")]
    public float progressBarHeight = 14.0f;
	[Tooltip("Offset from player centre in pixels (+ve is downwards)")]
    public float progressBarOffset = 90.0f;

    private GUIStyle multiplierTextStyle;
    /**
     * occasionally we need to animate the multiplier, so a custom style is kept for that use case
     */
    private GUIStyle multiplierAnimTextStyle;

    [Tooltip("Multiplier box width")]
    public float multipierBoxWidth = 32.0f;
	[Tooltip("Multiplier box height")]
    public float multipierBoxHeight = 26.0f;
	[Tooltip("Font for score display")]
    public Font scoreFont;
	[Tooltip("Font for main multiplier display (defaults to Arial TTF)")]
    public Font multiplierFont;
	[Tooltip("Size of font")]
    public int multiplierFontSize = 23;

    [Tooltip("Death icon for draining ribbon multiplier mechanic")]
    public Texture2D skullTexture;
    [Tooltip("Death icon for draining ribbon multiplier mechanic (Chinese version can't use a skull for cultural reasons.)")]
    public Texture2D skullTexture_CH;

	[Tooltip("Length of time after display before the HUD starts to fade out..")]
    public float hudVisibilityTime = 1.0f;
	[Tooltip("Length of time it takes for the HUD to fade out...")]
    public float hudFadeoutTime = 1.0f;

    /// <summary>
    /// Re-armed by every AddToCurrentScore call; while it is positive, Update holds the added-score
    /// popup at its full value and keeps resetting the countdown below.
    /// </summary>
    private float scoreUpdatedDelayTimer = 0.0f;
    /// <summary>
    /// Starts counting down once the delay has run out; Update scales the popup value by the
    /// fraction of it that remains, so the shown number counts down to zero.
    /// </summary>
    private float scoreUpdatedTimer = 0.0f;
    /// <summary>
    /// Running total of raw, unmultiplied additions since the popup last cleared; Update zeroes it
    /// once both popup timers have reached zero.
    /// </summary>
    private int addingScore = 0;
    private int addingScoreAdjusted = 0;

    /// <summary>
    /// Set to multiplierAnimDuration on each step up and decremented inside DrawMultipierEnds, so
    /// it only runs down while the progress bar ends are being drawn.
    /// </summary>
    private float multiplierIncreaseAnimTimer;
    /// <summary>
    /// Multiplier value before the most recent change, which the decrease animation draws as the
    /// number being lost.
    /// </summary>
    private int lastMultiplier;
    /// <summary>
    /// Set by LostBonus and decremented in OnGUI; while it is positive the lost multiplier flies
    /// off and the backgrounds tint toward colorLoss.
    /// </summary>
    private float multiplierDecreaseAnimTimer;
    /// <summary>
    /// Stays between 1 and 8: AddToCurrentScore stops incrementing at 8 and LostBonus never lets it
    /// go below 1.
    /// </summary>
    private int currentMultiplier = 1;

    /// <summary>
    /// Greys the score background after a gain that did not step the multiplier; OnGUI decrements
    /// it.
    /// </summary>
    private float scoreIncreaseAnimTimer;

    #endregion

    #region HUD Score Members

    [Header("HUD Score Settings (top left)")]
    [Tooltip("Score width in pixels")]
    public float scoreWidth = 200.0f;
	[Tooltip("Score height in pixels")]
    public float scoreHeight = 25.0f;

    private GUIStyle scoreLabelTextStyle;
    private GUIStyle scoreValueTextStyle;
    private GUIStyle scoreMultiplierTextStyle;

	[Tooltip("Size of font")]
    public int scoreFontSize = 20;
	[Tooltip("Size of score's multiplier font")]
    public int scoreMultiplierFontSize = 34;

	[Tooltip("Alignment of labels")]
    public TextAnchor labelAlignment = TextAnchor.MiddleRight;
    public float scoreOffsetCompensation = 8.0f;

	[Tooltip("Alignment of values")]
    public TextAnchor valueAlignment = TextAnchor.MiddleLeft;

	[Tooltip("Alignment of multiplier")]
    public TextAnchor multiplierAlignment = TextAnchor.MiddleCenter;
    public float scoreMultiplierOffsetCompensation = 13.0f;

    public float scoreSpacing = 4.0f;
	[Tooltip("Proportion of score bar to use for label")]
    public float scoreLabelProportion = 0.4f;

    #endregion

    #region HUD State


    /// <summary>
    /// Seconds left at full opacity for the player-following bar; when it drops below zero, Update
    /// starts the fade-out timer.
    /// </summary>
    private float hudVisibleTimer;
    private float hudFadeoutTimer;

    #endregion

    #region Score related members

    /**
     * Current score
     */
    private float currentScore = 0.0f;
    /// <summary>
    /// Raw points gathered toward the next multiplier step; each step subtracts the threshold, and
    /// LostBonus sets it back to zero.
    /// </summary>
    private float multiplierScoreProgress;
    /// <summary>
    /// Copied from the score settings during Initialise; it is the divisor in Progress and in the
    /// HUD notification check.
    /// </summary>
    private float multiplierBonusThreshold;
    private GameTrack gameTrack;
    private Settings settings;
    private bool initialised = false;
    /// <summary>
    /// Reset by OnEnable so that the next Update subscribes the event handlers again.
    /// </summary>
    private bool callbacksInstalled;
    #endregion

    #region Accuracy
    /**
     * Accuracy of this player's 
     */
    private float accuracy = 0.0f;
    #endregion

    #region style options
	[Tooltip("How long should the fading numbers be on screen")]
    public float multiplierAnimDuration = 1;
	[Tooltip("Colour for animated 'multiplier loss' values")]
    public Color colorLoss = Color.red;
	[Tooltip("Colour for animated 'multiplier gain' values")]
    public Color colorGain = Color.white;
	[Tooltip("How large should the animated gain/loss numbers get")]
    public float multiplierAnimScale = 30;
	[Tooltip("How far in pixels should the animated multipliers travel away-from or to the base")]
    public float multiplierAnimOffset = 100;
    #endregion

    #region image and gui mechanics optimisations
    /// <summary>
    /// One-pixel textures, one per HUD element kind; DrawBox recolours a texture immediately before
    /// each draw, so the same texture can be drawn in different colours within a frame.
    /// </summary>
    Texture2D progressBarBackgroundTex;
    Texture2D progressBarForegroundTex;
    Texture2D frameTexture;
    Texture2D multiplierBackgroundTexture;
    Texture2D scoreBackgroundTex;
    Texture2D currentMultiplierBackgroundTexture;

    /// <summary>
    /// The cached values and strings below are rebuilt only when the value they show changes, so
    /// unchanged numbers allocate no new strings each GUI pass.
    /// </summary>
    GUIContent scoreLabelTextContent;
    string scoreLabelText = "score";
    string percentageString = "ACC: 100%";
    string scoreString = "0";
    int avgPercentageCached = 0;
    int scoreValueCached = 0;

    int multiplierValueCached = 1;
    string multiplierString = "x1";

    int addedScoreValueCached = 1;
    string addedScoreString = "0";

    /// <summary>
    /// Progress value recorded by the last ShowHUD call; AddToCurrentScore measures the change
    /// since then to decide whether to show the HUD again.
    /// </summary>
    float lastNotifiedMultiplierProgress;
    /// <summary>
    /// Reused on every OnGUI pass and repositioned each time.
    /// </summary>
    Rect progressBarBG_A = new Rect();
    Rect scoreBG_A = new Rect();
    Rect bonusBG_A = new Rect();
    /// <summary>
    /// Pulse phase in radians; it advances only at multiplier 8, and Update keeps it within 0 to
    /// 2π.
    /// </summary>
    float maxPulseTimer = 0;
    #endregion
    public PlayerMovement PlayerMovement
    {
        get { return playerMovement; }
        set { playerMovement = value; }
    }

    #region Get Properties
    public int Multiplier
    {
        get { return currentMultiplier; }
    }

    public int NextMultiplier
    {
        // Capped at 8, so 7 gives 8 and 8 also gives 8.
        get { return Mathf.Min(8, currentMultiplier + 1); }
    }

    public float GetScore() { return currentScore; }

    public float GetMultiplierScoreProgress() { return multiplierScoreProgress; }

    /// <summary>
    /// Returns at least 2; the thresholds for 3, 4 and 5 stars are TotalBaseScore times the
    /// per-star coefficient, and they are checked from highest to lowest. For example, with
    /// TotalBaseScore 100000 and a 4-star coefficient of 0.6, any score from 60000 up to the 5-star
    /// threshold gives 4.
    /// </summary>
    public int GetStars()
    {
        int result = 2;
        int threhold_2 = (int)(ZenraVik.Platform.TotalBaseScore * Settings.GetStarThresholdCoefficient(3));
        int threhold_3 = (int)(ZenraVik.Platform.TotalBaseScore * Settings.GetStarThresholdCoefficient(4));
        int threhold_4 = (int)(ZenraVik.Platform.TotalBaseScore * Settings.GetStarThresholdCoefficient(5));

        if (currentScore >= threhold_4)
            result = 5;
        else if (currentScore >= threhold_3)
            result = 4;
        else if (currentScore >= threhold_2)
            result = 3;

        return result;
    }

    /// <summary>
    /// Its setter clamps to 0..1, so 1.3 is stored as 1 and -0.2 as 0.
    /// </summary>
    public float Accuracy
    {
        get
        {
            return accuracy;
        }
        set
        {
            accuracy = Mathf.Clamp01(value);
        }
    }

    /// <summary>
    /// Interpolates from the low to the high accuracy bonus by the PlayerMovement accuracy and
    /// divides by the high bonus, so full accuracy gives 1. With a low bonus of 0.5 and a high of
    /// 2, zero accuracy gives 0.25. Returns 0 before initialisation.
    /// </summary>
    public float AccuracyForBar
    {
        get
        {
            if (initialised)
                return Mathf.Lerp(settings.scoreSettings.lowAccuracyBonus, settings.scoreSettings.highAccuracyBonus, playerMovement.Accuracy) / settings.scoreSettings.highAccuracyBonus;
            else
                return 0.0f;
        }
    }

    /// <summary>
    /// Fraction of the threshold gathered so far; at multiplier 8 it is pinned to 1. With a
    /// threshold of 1000 and a progress of 250 it returns 0.25.
    /// </summary>
    public float Progress
    {
        get
        {

            if (initialised)
                return currentMultiplier != 8 ? Mathf.Clamp01(multiplierScoreProgress / multiplierBonusThreshold) : 1.0f;
            return 0.0f;


        }
    }
    #endregion
    /// <summary>
    /// Moves the rect down by a fixed 47 pixels, changing the caller's value in place through ref.
    /// </summary>
    private void FixRect(ref Rect r)
    {
        r.y += 47.0f;
    }
    /// <summary>
    /// Apply uploads the single pixel so the texture can be drawn with that colour.
    /// </summary>
    public static Texture2D CreateColourTexture(Color colour)
    {
        Texture2D result = new Texture2D(1, 1);
        result.SetPixel(0, 0, colour);
        result.Apply();
        return result;
    }
    /// <summary>
    /// Rewrites the only pixel and uploads it again; DrawBox calls this before every box it draws.
    /// </summary>
    public static void AdjustTextureColour(Texture2D texture, Color colour)
    {
        texture.SetPixel(0, 0, colour);
        texture.Apply();
    }
    #region MonoBehaviour functions

    /// <summary>
    /// Returns false early when the platform or its track database is missing. initialised then
    /// stays false and Update retries on the next frame, rebuilding the label and text styles each
    /// time. Scores and the threshold are reset only on full success.
    /// </summary>
    private bool Initialise()
    {
        if (!initialised)
        {
            progressBarBG_A = new Rect();
            scoreBG_A = new Rect();
            bonusBG_A = new Rect();
            scoreLabelText = ZenraVik.Platform.GetTranslation("IDS_SCORE");
            scoreLabelTextContent = new GUIContent(scoreLabelText);
            useGUILayout = false;
            if (!ZenraVik.Platform.Get() || null == ZenraVik.Platform.Get().trackDatabase)
                return false;
			
			if(multiplierFont == null)
				multiplierFont = Resources.GetBuiltinResource<Font>("Arial.ttf");

            hudVisibleTimer = 0.0f;
            hudFadeoutTimer = 0.0f;

            // setup progress bar & multiplier texture
            scoreUpdatedDelayTimer = 0.0f;
            scoreUpdatedTimer = 0.0f;
            addingScore = 0;
            addingScoreAdjusted = 0;
            progressBarBackgroundTex = CreateColourTexture(Color.white);
            progressBarForegroundTex = CreateColourTexture(Color.white);
            frameTexture = CreateColourTexture(Color.white);
            multiplierBackgroundTexture = CreateColourTexture(Color.white);

            // setup score texture
            scoreBackgroundTex = CreateColourTexture(Color.white);

            // setup current multiplier texture
            currentMultiplierBackgroundTexture = CreateColourTexture(Color.white);

            Shader plainColourShader = ZenraVik.Platform.Get().trackDatabase.plainColourShader;

            // progress settings
            multiplierTextStyle = new GUIStyle();
            scoreLabelTextStyle = new GUIStyle();
            scoreValueTextStyle = new GUIStyle();
            // Integer arithmetic scales against a 1080-pixel reference, so 23 on a 720-pixel
            // screen gives 16560 / 1080 = 15.
            multiplierTextStyle.fontSize = (int)(multiplierFontSize * Screen.height / 1080);
            multiplierTextStyle.normal.textColor = Color.white;
            multiplierTextStyle.fontStyle = FontStyle.Normal;
            multiplierTextStyle.alignment = TextAnchor.MiddleCenter;
            multiplierTextStyle.clipping = TextClipping.Overflow;

            // Copied from the finished multiplier style so that the animated text starts with the
            // same settings and can be recoloured and resized without touching the original.
            multiplierAnimTextStyle = new GUIStyle(multiplierTextStyle);

            // score settings
            scoreLabelTextStyle.font = this.scoreFont;
            scoreLabelTextStyle.fontSize = this.scoreFontSize;
            scoreLabelTextStyle.normal.textColor = Color.white;
            scoreLabelTextStyle.fontStyle = FontStyle.Normal;
            scoreLabelTextStyle.alignment = this.labelAlignment;
            scoreLabelTextStyle.clipping = TextClipping.Overflow;

            scoreValueTextStyle.font = scoreFont;
            scoreValueTextStyle.fontSize = scoreFontSize;
            scoreValueTextStyle.normal.textColor = Color.white;
            scoreValueTextStyle.fontStyle = FontStyle.Normal;
            scoreValueTextStyle.alignment = this.valueAlignment;
            scoreValueTextStyle.clipping = TextClipping.Overflow;

            // Built from the value style so it keeps the font and colour, then given its own size,
            // alignment and bold weight.
            scoreMultiplierTextStyle = new GUIStyle(scoreValueTextStyle);
            scoreMultiplierTextStyle.fontSize = scoreMultiplierFontSize;
            scoreMultiplierTextStyle.alignment = multiplierAlignment;
            scoreMultiplierTextStyle.fontStyle = FontStyle.Bold;

            // Awake isn't always called soon enough to bind the player movement beforehand
            if (playerMovement)
            {
                if (null == gameTrack)
                    gameTrack = GameTrack.Get();

                // game track is not found or is ready for use, we can continue with settings acquisition, and reset our numbers
                if (gameTrack && gameTrack.IsInitialised)
                {
                    if (null == settings)
                        settings = Settings.Get();

                    if (null != settings)
                    {
                        // A successful initialisation starts the player at zero score and progress
                        // with multiplier 1.
                        currentScore = 0.0f;
                        multiplierScoreProgress = 0.0f;
                        currentMultiplier = 1;
                        multiplierBonusThreshold = settings.scoreSettings.multiplierBonusThreshold;

                        initialised = true;
                    }
                }
            }


        }
        return initialised;
    }

    /// <summary>
    /// Calls Enemy.BaseUnit.ClearCallbacks before this component subscribes anything; subscribing
    /// happens later, in Update.
    /// </summary>
    private void Awake()
    {
        Enemy.BaseUnit.ClearCallbacks();
    }

    private void Start()
    {
        Initialise();
    }
   
    private void OnEnable()
    {
        callbacksInstalled = false;
    }

    /// <summary>
    /// Removes the same handlers that Update added, using the same player-one check, and does so
    /// only if they were installed.
    /// </summary>
    private void OnDisable()
    {
        if(callbacksInstalled)
        {
            Collectable.CollectedByPlayerEvents -= PlayerCollectedItem;
            if (playerMovement.playerNumber == PlayerNumber.playerOne)
            {
                Enemy.BaseUnit.EnemyUnitHitByP1Events -= PlayerHitEnemyUnit;
                Enemy.BaseUnit.EnemyUnitDestroyedByP1Events_ -= PlayerDestroyedEnemyUnit;
                Enemy.StaticEnemy.EnemyUnitHitByP1Events -= PlayerHitEnemyUnit;
                Enemy.StaticEnemy.EnemyUnitDestroyedByP1Events_ -= PlayerDestroyedEnemyUnit;
                PaintableBoss.BossHitByP1Events -= PlayerHitBoss;
                PaintableBoss.BossDestroyedByP1Events_ -= PlayerDestroyedBoss;
            }
        }
    }

    /**
     * Update score variable
     */
    private void Update()
    {
        // Keeps retrying Initialise every frame; the rest of Update assumes playerMovement,
        // settings and the threshold are ready.
        if(!initialised)
        {
            if (!Initialise())
                return;
        }

        // A destroyed player cancels every multiplier and score animation immediately.
        if (playerMovement.IsDestroyed)
        {
            multiplierIncreaseAnimTimer = 0.0f;
            multiplierDecreaseAnimTimer = 0.0f;
            scoreIncreaseAnimTimer = 0.0f;
        }

        if (this.currentMultiplier == 8)
        {
            // Advances the phase at 5 radians per second and wraps it, so 6.5 becomes 6.5 - 2π ≈
            // 0.22; both pulse formulas take the absolute value of its sine.
            maxPulseTimer += Time.deltaTime * 5.0f;

            while (maxPulseTimer > Mathf.PI * 2.0f)
            {
                maxPulseTimer -= Mathf.PI * 2.0f;
            }
        }
        
        // The popup runs in three phases: a hold during the delay, a countdown, then a reset. For
        // example, with addingScore 100, a duration of 1 s and 0.25 s left, it shows 25.
        if (scoreUpdatedDelayTimer > 0.0f)
        {
            scoreUpdatedTimer = Settings.GetScoreAddedAnimDuration();
            scoreUpdatedDelayTimer = Mathf.Max(0.0f, scoreUpdatedDelayTimer - Time.deltaTime);
            addingScoreAdjusted = addingScore;
        }
        else if (scoreUpdatedTimer > 0.0f)
        {
            scoreUpdatedTimer = Mathf.Max(0.0f, scoreUpdatedTimer - Time.deltaTime);
            addingScoreAdjusted = (int)(addingScore * scoreUpdatedTimer / Settings.GetScoreAddedAnimDuration());
        }
        else
        {
            addingScore = 0;
            addingScoreAdjusted = 0;
        }

        // The bar stays fully visible until its timer goes negative, then fades out over
        // hudFadeoutTime; OnGUI turns the fade timer into an alpha value.
        if (hudVisibleTimer > 0.0f)
        {
            hudVisibleTimer -= Time.deltaTime;

            if (hudVisibleTimer < 0.0f)
            {
                hudFadeoutTimer = hudFadeoutTime;
            }
        }
        else if (hudFadeoutTimer > 0.0f)
        {
            hudFadeoutTimer -= Time.deltaTime;

            if (hudFadeoutTimer < 0.0f)
            {
                hudFadeoutTimer = 0.0f;
            }
        }

        // Enemy and boss events are bound only for player one, while collectables are bound for
        // every player, and PlayerCollectedItem filters them by player number.
        if (!callbacksInstalled)
        {
            if (playerMovement.playerNumber == PlayerNumber.playerOne)
            {
                Enemy.BaseUnit.EnemyUnitDestroyedByP1Events_ += PlayerDestroyedEnemyUnit;
                Enemy.BaseUnit.EnemyUnitHitByP1Events += PlayerHitEnemyUnit;
                Enemy.StaticEnemy.EnemyUnitDestroyedByP1Events_ += PlayerDestroyedEnemyUnit;
                Enemy.StaticEnemy.EnemyUnitHitByP1Events += PlayerHitEnemyUnit;
                PaintableBoss.BossHitByP1Events += PlayerHitBoss;
                PaintableBoss.BossDestroyedByP1Events_ += PlayerDestroyedBoss;
            }
            Collectable.CollectedByPlayerEvents += PlayerCollectedItem;
            callbacksInstalled = true;
        }
    }

    #endregion

    #region Scoring related functions
    /// <summary>
    /// Interpolates between the low and high accuracy bonus (Lerp clamps the accuracy to 0..1) and
    /// multiplies by the base rate. With bonuses of 0.5 and 2 and an accuracy of 0.5, the rate is
    /// 1.25 times the base per second.
    /// </summary>
    public static float RibbonPerSecondScore(float ribbonAccuracy)
    {
        float ribbonPerSecondScoreModified = Mathf.Lerp(
            Settings.ScoreSettings_LowAccuracyBonus,
            Settings.ScoreSettings_HighAccuracyBonus,
            ribbonAccuracy);

        return ribbonPerSecondScoreModified * Settings.ScoreSettings_RibbonBaseScorePerSecond;
    }

    /// <summary>
    /// Multiplying by the music time delta turns the per-second rate into this frame's share;
    /// passing true makes each call bring the HUD back.
    /// </summary>
    public void ScoreRibbonAccuracy(float ribbonAccuracy)
    {
        if (initialised)
        {
            float modified = RibbonPerSecondScore(ribbonAccuracy);
            AddToCurrentScore(modified * gameTrack.musicTimeDelta, true);   // non intensive, lauch almost all  the time
        }
    }
    /**
     * Draws the progress bar to the HUD
     */
    private void DrawProgressBar(Rect progressBarBG, float fade, Color fadeColour, Color bgCol, bool justTheBar)
    {
        // Used only for the frame thickness; the small embedded bar passes justTheBar, which
        // clamps the scale between 1 and 1.5 so it does not shrink below its 1080p size.
        Vector2 scale;

        if (justTheBar)
        {
            // just the bar, so limit the down scaling (We want the progress bar to be the same size as the score background)
            scale = new Vector2(Mathf.Clamp((float)Screen.width / 1920.0f, 1.0f, 1.5f),
                                           Mathf.Clamp((float)Screen.height / 1080.0f, 1.0f, 1.5f));
        }
        else
        {
            scale = new Vector2((float)Screen.width / 1920.0f, (float)Screen.height / 1080.0f);
        }

        float barflash = currentMultiplier != 8 ? 1 : 0.5f + 0.5f * Mathf.Abs(Mathf.Sin(maxPulseTimer));

        Vector2 scoreNumberCentre = playerMovement.GetScreenPosition();
        Vector2 progressBarBGCenter = progressBarBG.center;

        // ts.y is offset, low position will be below the player 
        if (progressBarBGCenter.y > Screen.height - progressBarBG.height)
        {
            progressBarBG.center = new Vector2(scoreNumberCentre.x , Screen.height - progressBarBG.height);
        }

        // A multiplier gain overrides the passed background colour, fading from colorGain back to
        // the base colour as the timer drains.
        if (multiplierIncreaseAnimTimer > 0.0f)
        {
            float timerCurve = Mathf.SmoothStep(0.0f, 1.0f, multiplierIncreaseAnimTimer / multiplierAnimDuration);

            bgCol = Color.Lerp(backgroundColour, colorGain, timerCurve);
        }

        if(!justTheBar)
        {
            DrawBox(progressBarBG, bgCol, progressBarBackgroundTex);
        }

        // draw the bar itself, resize it according to the progress - quick hack!
        Rect progressBarFG = progressBarBG;

        Color jspFgColor = foregroundColour;

        // There are three fill modes: under ribbon invulnerability a faint white bar sized by the
        // capacitor charge; while the capacitor is not overcharged a loss-coloured bar sized by
        // that charge; otherwise the multiplier progress, pulsing at 8.
        if (playerMovement.RibbonInvunerability)
        {
            jspFgColor = new Color(1.0f, 1.0f, 1.0f, 0.25f * fade);
            progressBarFG.width = playerMovement.ShieldLossCapacitorChargeEx * progressBarBG.width;
        }
        else
        {
            if (!playerMovement.ShieldLossCapacitorIsOvercharged())
            {
                jspFgColor = colorLoss * fade;
                progressBarFG.width = playerMovement.ShieldLossCapacitorChargeEx * progressBarBG.width;
            }
            else
            {
                progressBarFG.width = Progress * progressBarBG.width;
                if (justTheBar)
                {
                    jspFgColor = fadeColour * barflash;
                }
                else
                {
                    jspFgColor = foregroundColour * fadeColour * barflash;  // need to bind it to the alpha slider
                }
            }
        }

        // Pins the fill to the background's left edge so the fill grows rightward from there.
        progressBarFG.xMin = progressBarBG.xMin;
        DrawBox(progressBarFG, jspFgColor, progressBarForegroundTex);


        if (!justTheBar)
        {
            // top line of frame
            Rect frame_top = progressBarBG;
            Rect frame_lef = progressBarBG;
            Rect frame_bot = progressBarBG;
            Rect frame_rig = progressBarBG;


            // Border strips 2 pixels thick at 1080p, scaled by screen height.
            float frameWidth = 2.0f * scale.y;
            float frameHeight = 2.0f * scale.y;

            // frame - top
            frame_top.yMin = progressBarBG.yMin - frameHeight;
            frame_top.height = frameHeight;

            // Growing the width and then moving xMin left (which keeps xMax) extends the strip by
            // one frame width on each side, so the top and bottom lines cover the corners.
            frame_top.width += frameWidth;
            frame_top.xMin -= frameWidth;

            DrawBox(frame_top, fadeColour, frameTexture);

            // bot line of frame
            frame_bot.yMin = progressBarBG.yMax;
            frame_bot.height = frameHeight;

            frame_bot.width += frameWidth;
            frame_bot.xMin -= frameWidth;

            DrawBox(frame_bot, fadeColour, frameTexture);

            // lef line of frame
            frame_lef.xMin = progressBarBG.xMin - frameWidth;
            frame_lef.width = frameWidth;
            DrawBox(frame_lef, fadeColour, frameTexture);

            // rig line of frame
            frame_rig.xMin = progressBarBG.xMax;
            frame_rig.width = frameWidth;
            DrawBox(frame_rig, fadeColour, frameTexture);
        }
    }

    /// <summary>
    /// Draws a box on each side of the bar: the right edge of the left box sits 2 scaled pixels
    /// left of the bar, and both boxes end 2 scaled pixels below it. It returns the left box.
    /// </summary>
    private Rect DrawMultipierEnds(Rect progressBarBG)
    {
        Vector2 scale = new Vector2((float)Screen.width / 1920.0f, (float)Screen.height / 1080.0f);

        Rect progressBarLeft = progressBarBG;
        Rect progressBarRight = progressBarBG;

        // multiplierTextStyle already holds a size scaled by screen height from Initialise; this
        // scales it again for the animated numbers.
        int fontSizeAdj = (int)(multiplierTextStyle.fontSize * scale.y);

        progressBarLeft.xMin = progressBarBG.xMin - (multipierBoxWidth + 2.0f) * scale.x;
        progressBarLeft.width = multipierBoxWidth * scale.x;

        progressBarRight.xMin = progressBarBG.xMax + 2.0f * scale.x;
        progressBarRight.width = multipierBoxWidth * scale.x;

        progressBarLeft.yMin  = progressBarBG.yMax - (multipierBoxHeight - 2.0f) * scale.y;
        progressBarLeft.height = multipierBoxHeight * scale.y;

        progressBarRight.yMin = progressBarBG.yMax - (multipierBoxHeight - 2.0f) * scale.y;
        progressBarRight.height = multipierBoxHeight * scale.y;

        Color multColBack = new Color(1.0f, 1.0f, 1.0f, 0.25f);

        // ribbon drain mechanic
        if (playerMovement.RibbonInvunerability)
        {
            DrawBox(progressBarLeft, multColBack, multiplierBackgroundTexture);
            DrawBox(progressBarRight, multColBack, multiplierBackgroundTexture);
            GUI.DrawTexture(progressBarLeft, skullTexture);
            GUI.TextArea(progressBarRight, "x" + Multiplier, multiplierTextStyle);
        }
        else if (playerMovement.ShieldLossCapacitorIsCharging())
        {
            DrawBox(progressBarLeft, colorLoss, multiplierBackgroundTexture);
            DrawBox(progressBarRight, colorLoss, multiplierBackgroundTexture);
            GUI.DrawTexture(progressBarLeft, skullTexture);
            GUI.TextArea(progressBarRight, "x" + Multiplier, multiplierTextStyle);
        }
        // otherwise do normal mechanics
        else if (currentMultiplier < 8)
        {
            DrawBox(progressBarLeft, multColBack, multiplierBackgroundTexture);
            GUI.TextArea(progressBarLeft, "x" + Multiplier, multiplierTextStyle);

            DrawBox(progressBarRight, multColBack, multiplierBackgroundTexture);
            GUI.TextArea(progressBarRight, "x" + NextMultiplier, multiplierTextStyle);
        }
        else
        {
            float barflash = currentMultiplier != 8 ? 1 : 0.5f + 0.5f * Mathf.Abs(Mathf.Sin(maxPulseTimer));

            multiplierAnimTextStyle.normal.textColor = Color.white * barflash;
            multiplierAnimTextStyle.fontSize = multiplierTextStyle.fontSize;

            DrawBox(progressBarLeft, multColBack, multiplierBackgroundTexture);
            GUI.TextArea(progressBarLeft, "x" + Multiplier, multiplierAnimTextStyle);

            DrawBox(progressBarRight, multColBack, multiplierBackgroundTexture);
        }

        // The loss animation starts at normal size and, as the timer drains, grows by up to
        // multiplierAnimScale while sliding 50 pixels down and fading out; when the previous
        // multiplier was 1, no number is drawn.
        if (multiplierDecreaseAnimTimer > 0.0f)
        {
            float timerCurve = Mathf.SmoothStep(0.0f, 1.0f, 1.0f - multiplierDecreaseAnimTimer / multiplierAnimDuration);
            float scaleCurve = 1.0f + multiplierAnimScale * timerCurve;

            multiplierAnimTextStyle.normal.textColor = Color.Lerp(colorLoss, new Color(colorLoss.r, colorLoss.g, colorLoss.b, 0.0f), timerCurve);
            multiplierAnimTextStyle.fontSize = (int)(fontSizeAdj * scaleCurve);

            if (lastMultiplier != 1)
            {
                Rect progressBarLeftAdjusted = progressBarLeft;
                progressBarLeftAdjusted.width *= scaleCurve;
                progressBarLeftAdjusted.height *= scaleCurve;
                progressBarLeftAdjusted.center = new Vector2(progressBarLeft.center.x, progressBarLeft.center.y + 50.0f * timerCurve);
                GUI.TextArea(progressBarLeftAdjusted, "x" + lastMultiplier, multiplierAnimTextStyle);
            }
        }
        else if (multiplierIncreaseAnimTimer > 0.0f)
        {
            // The gain curve runs from 1 down to 0, so the new number starts enlarged (by 31 times
            // with the default scale of 30) and multiplierAnimOffset pixels lower, then shrinks
            // back into the left box.
            float timerCurve = Mathf.SmoothStep(0.0f, 1.0f, multiplierIncreaseAnimTimer / multiplierAnimDuration);
            float scaleCurve = 1.0f + multiplierAnimScale * timerCurve;

            multiplierIncreaseAnimTimer -= Time.deltaTime;

            multiplierAnimTextStyle.normal.textColor = Color.Lerp(colorGain, new Color(colorGain.r, colorGain.g, colorGain.b, 0.0f), timerCurve);
            multiplierAnimTextStyle.fontSize = (int)(fontSizeAdj * scaleCurve);

            Rect progressBarLeftAdjusted = progressBarLeft;
            progressBarLeftAdjusted.width *= scaleCurve;
            progressBarLeftAdjusted.height *= scaleCurve;
            progressBarLeftAdjusted.center = new Vector2(progressBarLeft.center.x, progressBarLeft.center.y + multiplierAnimOffset * timerCurve);
            GUI.TextArea(progressBarLeftAdjusted, "x" + Multiplier, multiplierAnimTextStyle);
        }

        return progressBarLeft;
    }
    /**
    * @brief Setup the text styles for the HUD elements.
    */
    private void SetupTextStyles()
    {
        // Runs on every GUI pass. It rescales from the base sizes by the clamped screen ratio, so
        // 1440p gives 20 × 1.333 = 26, 4K is capped at 30, and screens below 1080p keep 20. It
        // also undoes any shrinking or realignment done during the previous pass.
        Vector2 scale = new Vector2(Mathf.Clamp((float)Screen.width / 1920.0f, 1.0f, 1.5f),
                               Mathf.Clamp((float)Screen.height / 1080.0f, 1.0f, 1.5f));

        // score settings
        scoreLabelTextStyle.font = this.scoreFont;
        scoreLabelTextStyle.fontSize = (int)(this.scoreFontSize * scale.y);
        scoreLabelTextStyle.alignment = this.labelAlignment;

        scoreValueTextStyle.font = scoreFont;
        scoreValueTextStyle.fontSize = (int)(scoreFontSize * scale.y);
        scoreValueTextStyle.alignment = this.valueAlignment;

        // multiplier settings
        scoreMultiplierTextStyle.font = multiplierFont;
        scoreMultiplierTextStyle.fontSize = (int)(this.scoreMultiplierFontSize * scale.y);
        scoreMultiplierTextStyle.alignment = multiplierAlignment;
    }

    /**
     * background colour of progress bar to use, including any animations
     */
    private Color GetBackgroundColour()
    {
        // A gain takes precedence over a loss; either tint is strongest when the timer is full and
        // blends back to backgroundColour as it reaches zero.
        Color backgroundCol = backgroundColour;

        if (multiplierIncreaseAnimTimer > 0.0f)
        {
            float timerCurve = Mathf.SmoothStep(0.0f, 1.0f, multiplierIncreaseAnimTimer / multiplierAnimDuration);

            backgroundCol = Color.Lerp(backgroundColour, colorGain, timerCurve);
        }
        else if (multiplierDecreaseAnimTimer > 0.0f)
        {
            float timerCurve = Mathf.SmoothStep(0.0f, 1.0f, multiplierDecreaseAnimTimer / multiplierAnimDuration);

            backgroundCol = Color.Lerp(backgroundColour, colorLoss, timerCurve);
        }

        return backgroundCol;
    }

    private void DrawBox(Rect rect, Color colour, Texture2D myTexture)
    {
        // The texture is shared between draws, so its colour must be set just before each
        // GUI.DrawTexture call.
        AdjustTextureColour(myTexture, colour);

        GUI.DrawTexture(rect, myTexture);
    }
    
 
    /**
	 * Draw the score
	 */
	void OnGUI()
    {
        Vector2 scale = new Vector2(Mathf.Clamp((float)Screen.width / 1920.0f, 1.0f, 1.5f),
                                       Mathf.Clamp((float)Screen.height / 1080.0f, 1.0f, 1.5f));

        // Small downward nudge for text inside the boxes, 3 pixels at 1080p scaled by screen
        // height without clamping.
        float additionalOffset = 3.0f * ((float)Screen.height / 1080.0f);

        GameTrack gameTrack = GameTrack.Get ();
		// Nothing is drawn before initialisation or while the game track reports itself paused.
		if (initialised && (!gameTrack || !gameTrack.IsPaused ())) {

			if (playerMovement != null) {
				SetupTextStyles ();

				Color backgroundCol = GetBackgroundColour ();

                // offsets
				float scoreLeft = 25 * scale.x;
				float scoreTop = 25 * scale.y;

                // update the status of the progress bar
				if (playerMovement.IsDestroyed) {
					hudVisibleTimer = 0.0f;
					hudFadeoutTimer = 0.0f;
				}

				// draw the decay timer for the player
				if (multiplierDecreaseAnimTimer > 0.0f) {
					multiplierDecreaseAnimTimer -= Time.deltaTime;
				}

				// The bar stays at full visibility for as long as the capacitor is active or a
				// ribbon is present.
				if (playerMovement.ShieldLossCapacitorIsActive () || playerMovement.IsRibbonPresent()) {
					hudVisibleTimer = hudVisibilityTime;
				}

				if (hudVisibleTimer > 0.0f || hudFadeoutTimer > 0.0f) {
					float fade = 1.0f;

					if (hudFadeoutTimer > 0.0f) {
						// SmoothStep on the remaining fraction of the fade, so alpha eases from 1
						// to 0.
						fade = Mathf.SmoothStep (0.0f, 1.0f, hudFadeoutTimer / hudFadeoutTime);
					}

					// meter hack opacity
					if (playerMovement.ShieldLossCapacitorIsActive()) {
						fade = 1.0f;
					}

					Color fadeColour = Color.white;

					fadeColour.a = fade;

					// draw meter!
					backgroundCol *= fadeColour;
					multiplierTextStyle.normal.textColor = fadeColour;

					progressBarBG_A.width = progressBarWidth * scale.x;
					progressBarBG_A.height = progressBarHeight * scale.y;

                    Vector2 scoreCenter = playerMovement.GetScreenPosition ();
					// Flips y from a bottom-origin screen position to the top-origin coordinates
					// GUI uses; the offset below then moves the bar downward under the player.
					scoreCenter.y = Screen.height - scoreCenter.y;

                    Vector2 ts = scoreCenter;
					ts.y += progressBarOffset * scale.y;
					progressBarBG_A.center = ts;

					DrawProgressBar (progressBarBG_A, fade, fadeColour, backgroundCol, false);
					DrawMultipierEnds(progressBarBG_A);
				}

				backgroundCol = GetBackgroundColour ();
				// The grey tint applies to all the score panel boxes drawn below, because they
				// share this background colour.
				if (scoreIncreaseAnimTimer > 0.0f) {
					scoreIncreaseAnimTimer -= Time.deltaTime;
					float shrinkCurve = Mathf.SmoothStep (0.0f, 1.0f, scoreIncreaseAnimTimer / multiplierAnimDuration);

					backgroundCol = Color.Lerp (backgroundColour, Color.grey, shrinkCurve);
				}

                // The score panel starts 25 scaled pixels from the top-left corner.
                scoreBG_A.xMin = scoreLeft;
                scoreBG_A.yMin = scoreTop;

				scoreBG_A.width = scoreWidth * scale.x;
				scoreBG_A.height = scoreHeight * scale.y;

				DrawBox (scoreBG_A, backgroundCol, scoreBackgroundTex);

				// draw label text
				Rect r = scoreBG_A;
				r.width *= scoreLabelProportion;
				r.yMin += additionalOffset;

				// scale for score length
				Vector2 dimensions = scoreLabelTextStyle.CalcSize (scoreLabelTextContent);

				// Shrinks the label font one point at a time until the translated text fits its
				// share of the box, stopping at 8.
				while (dimensions.x > r.width && scoreLabelTextStyle.fontSize > 8) {
					scoreLabelTextStyle.fontSize -= 1;
					dimensions = scoreLabelTextStyle.CalcSize (scoreLabelTextContent);
				}

                GUI.TextArea(r, scoreLabelText, scoreLabelTextStyle);

				// draw score
				float pad = 0.05f * scale.x;
				Rect r2 = scoreBG_A;
				r2.width *= (1.0f - (this.scoreLabelProportion + pad));
				r2.xMin = r.xMax + (scoreBG_A.width * pad);
				r2.yMin += additionalOffset;

				// draw changed values only
				int newScore = (int)GetScore();
				if (scoreValueCached != newScore) {
					scoreString = newScore.ToString ();
					scoreValueCached = newScore;
				}

                GUI.TextArea(r2, scoreString, scoreValueTextStyle);

				float score_row_spacing = scoreSpacing * scale.y;

				// draw breakdown boxes
				bonusBG_A.xMin = scoreLeft;
				// Second row: a half-width box holding the added-score popup, one row spacing
				// below the score.
				bonusBG_A.yMin = scoreBG_A.yMax + score_row_spacing;
				bonusBG_A.width = (scoreWidth * 0.5f - 5.0f) * scale.x;
				bonusBG_A.height = scoreHeight * scale.y;

				DrawBox (bonusBG_A, backgroundCol , scoreBackgroundTex);

				// draw breakdown boxes
				float newShield = Mathf.Clamp01 (this.scoreUpdatedTimer / Settings.GetScoreAddedAnimDuration ());

				Rect r3 = bonusBG_A;
				r3.yMin += additionalOffset;
				Vector2 finalPos = Vector2.Lerp (r2.position, r3.position, newShield);
				Vector2 finalSize = new Vector2 (
					Mathf.Lerp (r2.width * 1.0f, r3.width, newShield),
					Mathf.Lerp (r2.height, r3.height, newShield)
				);

				Rect final = new Rect (finalPos, finalSize);

				// calc score text - needed for new shield animations
				scoreValueTextStyle.alignment = TextAnchor.MiddleCenter;

				// update draw colour
				Color col = scoreValueTextStyle.normal.textColor;
				scoreValueTextStyle.normal.textColor = col * new Color (1.0f, 1.0f, 1.0f, (Mathf.Pow (newShield, 2.0f)));
				if (addedScoreValueCached != addingScoreAdjusted) {
					addedScoreString = addingScoreAdjusted.ToString ();
					addedScoreValueCached = addingScoreAdjusted;
				}

                GUI.TextArea(final, addedScoreString, scoreValueTextStyle);

				// restore text colour
				scoreValueTextStyle.normal.textColor = col; 

				// The accuracy box fills the rest of the second row, from one spacing after the
				// bonus box to the score box's right edge.
				float ribbon_column_gap = bonusBG_A.xMax + score_row_spacing;
				Vector2 ribOldPos = bonusBG_A.position;
				finalPos = new Vector2 (ribbon_column_gap, ribOldPos.y);
				finalSize = new Vector2 (scoreBG_A.xMax - finalPos.x, bonusBG_A.height);

				Rect ribbonScoreFinalRect = new Rect (finalPos, finalSize);
				DrawBox (ribbonScoreFinalRect, backgroundCol, scoreBackgroundTex);

                
                //  final score box
                Rect r5 = ribbonScoreFinalRect;
				r5.yMin += additionalOffset;

				int newAccuracy = ZenraVik.Platform.RibbonAverageAccuracyPercentage;
				if (avgPercentageCached != newAccuracy) {
					percentageString = "ACC: " + newAccuracy + "%";
					avgPercentageCached = newAccuracy;
				}

                GUI.TextArea(r5, percentageString, scoreValueTextStyle);

                //Score boost 
                Vector2 scrBgPos = scoreBG_A.position;
				finalPos = new Vector2 (scrBgPos.x, (bonusBG_A.yMax + score_row_spacing));
				finalSize = new Vector2 (scoreBG_A.width, scoreBG_A.height * 0.5f);

				Rect scoreOffsetRect = new Rect (finalPos, finalSize);
                 //Porgress Slider
				DrawBox (scoreOffsetRect, backgroundCol, scoreBackgroundTex);

				finalPos = new Vector2 (scoreOffsetRect.xMax, scoreOffsetRect.position.y + scoreOffsetRect.height * 0.5f);
				finalSize = new Vector2 (score_row_spacing, scoreOffsetRect.height * 0.5f);

				Rect multiplierOffsetRect = new Rect (finalPos, finalSize);

				DrawBox (multiplierOffsetRect, backgroundCol, scoreBackgroundTex);


				// draw multiplier
				scoreLabelTextStyle.fontSize = scoreFontSize;

				// Square-ish box to the right of the panel, spanning from the score row's top to
				// the strip's bottom; its width equals the height of the first two rows.
				Rect r4 = new Rect();
				r4.xMin = scoreBG_A.xMax + score_row_spacing;
				r4.yMin = scoreBG_A.yMin;
				r4.height = scoreOffsetRect.yMax - scoreBG_A.yMin;
				r4.width = (bonusBG_A.yMax - scoreBG_A.yMin);

				DrawBox (r4, backgroundCol, currentMultiplierBackgroundTexture);

				Rect r4b = r4;
				r4b.yMin += scoreMultiplierOffsetCompensation;

				// Pulses at multiplier 8, but is held steady under ribbon invulnerability or while
				// the capacitor is not overcharged.
				float pulse = currentMultiplier >= 8 ? 0.5f + 0.5f * Mathf.Abs (Mathf.Sin (maxPulseTimer)) : 1.0f;

				// multiplier is shut down with ribbon invincibility
				if (playerMovement.RibbonInvunerability || !playerMovement.ShieldLossCapacitorIsOvercharged ()) {
					pulse = 1.0f;
				}

				scoreMultiplierTextStyle.normal.textColor = currentMultiplier >= 8 ? Color.white * pulse : Color.white;

				int newMultiplier = Multiplier;
				if (multiplierValueCached != newMultiplier) {
					multiplierString = "x" + newMultiplier.ToString ();
					multiplierValueCached = newMultiplier;
				}


                GUI.TextArea(r4b, multiplierString, scoreMultiplierTextStyle);


                // multiplier progress bar
                multiplierOffsetRect.width -= score_row_spacing;
                multiplierOffsetRect.height -= score_row_spacing;

                multiplierOffsetRect.position += Vector2.one * score_row_spacing * 0.5f;

                DrawProgressBar(multiplierOffsetRect, 1.0f, Color.white, backgroundCol, true);

				// Shield icons are centred under the multiplier box.
				Vector2 ltc = new Vector2 (r4.center.x, r4.yMax);
				playerMovement.DrawShields (ltc, true); //true shows the correct shields on scorebar.
			}
		}
    }

    /// <summary>
    /// Restarts full visibility, cancels any fade in progress, and records the current progress as
    /// the baseline for later notification checks.
    /// </summary>
    void ShowHUD()
    {
        this.hudFadeoutTimer = 0.0f;
        this.hudVisibleTimer = hudVisibilityTime;
        this.lastNotifiedMultiplierProgress = this.multiplierScoreProgress;
    }
    
    /**
     * Decrements multiplier by some proportion */
    public void LostBonus()
    {
        if (this.settings != null && this.settings.scoreSettings.multiplierDroppedSound != null)
        {
            // At multiplier 1 the volume is twice the progress (0.3 gives 0.6); at any higher
            // multiplier it clamps to 1.
            float volume = Mathf.Clamp01((Progress * 2.0f) + ((currentMultiplier - 1)));
            this.settings.scoreSettings.multiplierDroppedSound.volume = volume;
            this.settings.scoreSettings.multiplierDroppedSound.Play();
        }
        // Cleared before ShowHUD so that the notification baseline also becomes zero.
        this.multiplierScoreProgress = 0.0f;

        multiplierDecreaseAnimTimer = multiplierAnimDuration;
        scoreIncreaseAnimTimer = 0.0f;

        ShowHUD();

        // round up for lower level multipliers
        lastMultiplier = currentMultiplier;
        // Integer halving: 8 becomes 4, 5 becomes 3, 3 becomes 2, 2 becomes 1, and 1 stays 1.
        int adjust = (currentMultiplier / 2);
        currentMultiplier = Mathf.Max(1, currentMultiplier - adjust);
    }

    /**
     * Adds some value to the current score
     */
    public void AddToCurrentScore(float scoreChange)
    {
        this.AddToCurrentScore(scoreChange, false);
    }

    /// <summary>
    /// The change is multiplied by the current multiplier before any step-up, so the points that
    /// complete a threshold still count at the old rate. The popup total adds a truncated integer,
    /// while the score and the progress keep fractions.
    /// </summary>
    public void AddToCurrentScore(float scoreChange, bool immediateNotification)
    {
        scoreUpdatedDelayTimer = Settings.GetScoreAddedAnimDelayDuration();
        addingScore += (int)scoreChange;

        currentScore += scoreChange * currentMultiplier;
        multiplierScoreProgress += scoreChange;

        // ask for a notification if we are changing by more than 0.5% of the possible meter range
        float notification = Mathf.Abs(multiplierScoreProgress - this.lastNotifiedMultiplierProgress) / this.multiplierBonusThreshold;
        if (notification > 0.005f)
        {
            immediateNotification = true;
        }
        
        // increment multiplier - lol, that was easy!
        if (multiplierScoreProgress >= multiplierBonusThreshold)
        {
            // Leftover progress carries over: with a threshold of 1000, 900 plus 2300 makes three
            // steps and leaves 200. At 8, progress keeps wrapping but the multiplier stays the
            // same.
            while (multiplierScoreProgress >= multiplierBonusThreshold)
            {
                multiplierScoreProgress -= multiplierBonusThreshold;
                if (currentMultiplier < 8)
                {
                    lastMultiplier = currentMultiplier;
                    multiplierIncreaseAnimTimer = multiplierAnimDuration;
                    scoreIncreaseAnimTimer = 0.0f;
                    currentMultiplier++;
                }
                else
                {
                    // only show the score rising indicator if the multiplier is not animating
                    if (multiplierIncreaseAnimTimer <= 0.0f && multiplierDecreaseAnimTimer <= 0.0f)
                        scoreIncreaseAnimTimer = multiplierAnimDuration;
                }
            }
        }
        // only show the score rising indicator if the multiplier is not animating
        else if (multiplierIncreaseAnimTimer <= 0.0f && multiplierDecreaseAnimTimer <= 0.0f)
        {
            scoreIncreaseAnimTimer = multiplierAnimDuration;
        }

        if (immediateNotification)
        {
            ShowHUD();
        }
    }

    private void PlayCoinSound()
    {
        // The sound plays only when Settings exists and the coin sound has a clip.
        Settings s = Settings.Get ();

        if (s && s.scoreSettings.coinSound != null && s.scoreSettings.coinSound.clip != null)
            s.scoreSettings.coinSound.Play();
    }
    #endregion
    #region Handle Score Callbacks
    /// <summary>
    /// Collectable events fire for every player, so the player number check keeps another player's
    /// pickups out of this score.
    /// </summary>
    private void PlayerCollectedItem(PlayerNumber plr, int baseScore)
    {
        if (initialised && plr == playerMovement.playerNumber)
        {
            AddToCurrentScore((float)baseScore, false);
            PlayCoinSound();
        }
    }
    /// <summary>
    /// The enemy and boss handlers take no player argument because Update binds them only to player
    /// one's events; none of them forces the HUD to show.
    /// </summary>
    public void PlayerDestroyedEnemyUnit(int bonusScore)
    {
        if (initialised)
            AddToCurrentScore((float)bonusScore, false);
    }
    private void PlayerHitEnemyUnit(int baseScore)
    {
        if (initialised)
            AddToCurrentScore((float)baseScore, false);
    }
    private void PlayerDestroyedBoss(int bonusScore)
    {
        if (initialised)
            AddToCurrentScore((float)bonusScore, false);
    }
    private void PlayerHitBoss(int baseScore)
    {
        if (initialised)
            AddToCurrentScore((float)baseScore, false);
    }
    #endregion
}
