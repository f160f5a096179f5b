/*
 * A central MonoBehaviour that owns every settings category and exposes them through static
 * accessors backed by one static instance. Each accessor checks that instance first and returns a
 * fixed fallback when none exists, so callers still get a value before the scene's Settings is set
 * up. Saving and loading go through a nested snapshot: ProduceSnapshot gathers the debug fields
 * and each category's own snapshot for XmlSerializer, and ConsumeSnapshot pushes loaded values
 * back into the categories. Lock-on sounds follow per-bar-fraction accent counters, which callers
 * advance with the Next methods and PlayLockonSound reads; a missing accent set falls back to the
 * locked sound.
 */
using UnityEngine;
using System;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using MIDITools;


[AddComponentMenu("Scripts/ZenraVik/Settings/Settings")]
public class Settings : MonoBehaviour 
{
    /// <summary>
    /// Tree of plain values for XML. Most categories contribute their own snapshot type, but ribbon
    /// and playfield settings are stored as the live objects themselves.
    /// </summary>
    [Serializable]
    public class SettingsSerializableSnapshot
    {
        public float visibilityRange;
        
        public bool debugMusicTiming;
        public Vector2 timingScreenPos;
        public bool debugPlatformDetails;
        public Vector2 platformScreenPos;
        public bool debugLogVisible;
        public Vector2 debugLogScreenPos;
		public bool debugTrackStatistics;
		public Vector2 trackStatisticsScreenPos;

        public TargetSettings.TargetSettingsSerializableSnapshot targetSettingsSnapshot;
        public ScoreSettings.ScoreSettingsSerializableSnapshot scoreSettingsSnapshot;
		public EnemySettings.EnemySettingsSerializableSnapshot enemySettingsSnapshot;
		/// <summary>
		/// Assigned the live RibbonSettings by reference, so its public fields are serialized
		/// directly. On load, the deserialized object replaces the component's.
		/// </summary>
		public RibbonSettings ribbonSettings;
        public PlayfieldSettings[] playFieldSettings;
        public HazardSettings.HazardSettingsSerializableSnapshot hazardSettingsSnapshot;
        
        public ZenraVik.PlayerSettings.PlayerSettingsSerializableSnapshot playerOneSettingsSnapshot;
        public ZenraVik.PlayerSettings.PlayerSettingsSerializableSnapshot playerTwoSettingsSnapshot;
    }

    public float visibilityRange = 200.0f;
    
	/// <summary>
	/// When assigned, GetRenderWidth and GetRenderHeight report this texture's size instead of the
	/// screen's.
	/// </summary>
	public RenderTexture sceneRenderTexture;
	public Camera [] alternativeCameras;

    public bool debugMusicTiming = false;
    public Vector2 timingScreenPos = new Vector2(0.03f, 0.85f);
    public bool debugPlatformDetails = false;
    public Vector2 platformScreenPos = new Vector2(0.83f, 0.85f);

    public bool debugLogVisible = false;
    public Vector2 debugLogScreenPos = new Vector2(0.6566f, 0.01f);

    public bool debugTrackStatistics = false;
    public Vector2 trackStatisticsScreenPos = new Vector2(0.45f, 0.85f);

    /// <summary>
    /// debugPerformance and performanceScreenPos aren't part of the snapshot, so their values only
    /// ever come from the Inspector.
    /// </summary>
    public bool debugPerformance = false;
    public Vector2 performanceScreenPos = new Vector2(0.45f, 0.78f);

	/// <summary>
	/// Set to this component in both Awake and Start, so with several Settings in a scene the last
	/// one to run wins. The accessors test it with Unity's object truth check, which is also false
	/// once the component has been destroyed.
	/// </summary>
	private static Settings singleton;

    // settings categories
    public TargetSettings targetSettings;
    public ScoreSettings scoreSettings;
	public EnemySettings enemySettings;
    // The "settings" for the accent sounds
	[Tooltip ("The musical accent settings for lockons to enemies.")]
	public Accents accents;
	public RibbonSettings ribbonSettings;
    public MenuSettings menuSettings;
	public PlayfieldSettings[] playFieldSettings;
	public HazardSettings hazardSettings;
    public ZenraVik.PlayerSettings playerOne;
    public ZenraVik.PlayerSettings playerTwo;
    public ControllerIconSettings controllerIconSettings;
	public MaterialSettings materialSettings;
	
	//
	// Render texture settings
	//
	
	public static int GetRenderWidth()
	{
		// Falls back to the Screen width when there is no instance or no render texture.
		if(singleton && singleton.sceneRenderTexture != null)
			return singleton.sceneRenderTexture.width;
			
		return Screen.width;
	}
	
	public static int GetRenderHeight()
	{
		if(singleton && singleton.sceneRenderTexture != null)
			return singleton.sceneRenderTexture.height;
			
		return Screen.height;
	}
	
	/// <summary>
	/// Calls each category's own ProduceSnapshot, so those category objects must be assigned before
	/// saving.
	/// </summary>
	private SettingsSerializableSnapshot ProduceSnapshot()
    {
        SettingsSerializableSnapshot settingsSnapshot = new SettingsSerializableSnapshot();

        settingsSnapshot.visibilityRange = visibilityRange;

        settingsSnapshot.debugMusicTiming = debugMusicTiming;
        settingsSnapshot.timingScreenPos = timingScreenPos;
        settingsSnapshot.debugPlatformDetails = debugPlatformDetails;
        settingsSnapshot.platformScreenPos = platformScreenPos;
        settingsSnapshot.debugLogVisible = debugLogVisible;
        settingsSnapshot.debugLogScreenPos = debugLogScreenPos;
		settingsSnapshot.debugTrackStatistics = debugTrackStatistics;
		settingsSnapshot.trackStatisticsScreenPos = trackStatisticsScreenPos;

        settingsSnapshot.targetSettingsSnapshot = targetSettings.ProduceSnapshot();
        settingsSnapshot.scoreSettingsSnapshot = scoreSettings.ProduceSnapshot();
		settingsSnapshot.enemySettingsSnapshot = enemySettings.ProduceSnapshot();
		settingsSnapshot.ribbonSettings = ribbonSettings;
        settingsSnapshot.playFieldSettings = playFieldSettings;
        settingsSnapshot.hazardSettingsSnapshot = hazardSettings.ProduceSnapshot();
        
        settingsSnapshot.playerOneSettingsSnapshot = playerOne.ProduceSnapshot();
        settingsSnapshot.playerTwoSettingsSnapshot = playerTwo.ProduceSnapshot();

        return settingsSnapshot;
    }

    /// <summary>
    /// Categories with their own snapshot keep their object and copy the values in. ribbonSettings
    /// and playFieldSettings are swapped for the deserialized instances, so anything still holding
    /// the old references keeps the old values.
    /// </summary>
    private void ConsumeSnapshot(SettingsSerializableSnapshot snapshot)
    {
        visibilityRange = snapshot.visibilityRange;
        
        debugMusicTiming = snapshot.debugMusicTiming;
        timingScreenPos = snapshot.timingScreenPos;
        debugPlatformDetails = snapshot.debugPlatformDetails;
        platformScreenPos = snapshot.platformScreenPos;
        debugLogVisible = snapshot.debugLogVisible;
        debugLogScreenPos = snapshot.debugLogScreenPos;
        debugTrackStatistics = snapshot.debugTrackStatistics;
        trackStatisticsScreenPos = snapshot.trackStatisticsScreenPos;

        targetSettings.ConsumeSnapshot(snapshot.targetSettingsSnapshot);
        scoreSettings.ConsumeSnapshot(snapshot.scoreSettingsSnapshot);
        enemySettings.ConsumeSnapshot(snapshot.enemySettingsSnapshot);
        ribbonSettings = snapshot.ribbonSettings;
        playFieldSettings = snapshot.playFieldSettings;
        hazardSettings.ConsumeSnapshot(snapshot.hazardSettingsSnapshot);

        playerOne.ConsumeSnapshot(snapshot.playerOneSettingsSnapshot);
        playerTwo.ConsumeSnapshot(snapshot.playerTwoSettingsSnapshot);
    }

    /// <summary>
    /// Only reports; invalid menu settings neither stop Awake nor change any value.
    /// </summary>
    private void ValidateSettings()
    {
        if (!menuSettings.IsValid())
        {
            menuSettings.ValidationReport();
        }
    }

	// Use this for initialization
	void Awake()
	{
		// Set before validating, so static accessors see this instance from here on.
		singleton = this;
        ValidateSettings();
    }

	public static Settings Get()
	{
		return singleton;
	}
	
	// Serialization (XML)
	// Serialise and write out the data to the passed in file
	public void Serialise(FileStream file)
	{
		// The serializer is built for the snapshot type only; a null file skips writing without
		// any log.
		XmlSerializer serialiser = new XmlSerializer(typeof(SettingsSerializableSnapshot));
			// write the data to the file
		if(file != null)
        {
            SettingsSerializableSnapshot snapshot = ProduceSnapshot();
            serialiser.Serialize(file, snapshot);
        }
	}
	
	// read in the data from the passed in file and apply the settings
	public void Deserialise(FileStream file)
	{
		XmlSerializer serialiser = new XmlSerializer(typeof(SettingsSerializableSnapshot));
		if(file != null)
		{
			XmlReaderSettings readerSettings = new XmlReaderSettings();
			// With no resolver, external resources referenced by the XML are not fetched while
			// reading.
			readerSettings.XmlResolver = null;
			XmlReader reader = XmlReader.Create(file, readerSettings);
            // A malformed document makes Deserialize throw InvalidOperationException before
            // ConsumeSnapshot runs, so no setting changes.
            SettingsSerializableSnapshot snapshot = serialiser.Deserialize(reader) as SettingsSerializableSnapshot;
            ConsumeSnapshot(snapshot);
        }
	}
	
	void Start ()
	{		
		// Reassigned here as well, so this component becomes the instance again even if another
		// Settings took it after this one's Awake.
		singleton = this;
	}

	// Update is called once per frame
	void Update ()
	{
	}
	
	// ------------------------------------------------------
	// The following Get...() members belong to the new (2013) code. Before this, all of the data returned came from the track itself.
	// As we've decided to move all of that data out to settings, we had to remodel this class a little to suit. Most of these members are
	// used in the new automatically scored system - the targets no longer present this information. It's done here as simple integers and bools to
	// strictly control the 'type' of information returned.
	public static Material GetTrackMaterial(string name)
	{
		// Null when no instance exists; otherwise whatever materialSettings.GetByName returns for
		// the name.
		Material mat = null;
		if(singleton)
		{
			mat = singleton.materialSettings.GetByName(name);
		}
		
		return mat;
	}
	
	/// <summary>
	/// Advances the quarter accent counter and wraps 3 back to 0. The other Next methods do the
	/// same with 8, 12, 16, 24 and 32 steps.
	/// </summary>
	public void NextQuarterAccent()
	{
		accents.active1_4++;
		accents.active1_4 %= 4;
	}
	
	public void NextEightAccent()
	{
		accents.active1_8++;
		accents.active1_8 %= 8;
	}
	
	public void NextTwelfthAccent()
	{
		accents.active1_12++;
		accents.active1_12 %= 12;
	}
	
	public void NextSixteenthAccent()
	{
		accents.active1_16++;
		accents.active1_16 %= 16;
	}
	
	public void NextTwenthfourthAccent()
	{
		accents.active1_24++;
		accents.active1_24 %= 24;
	}
	
	public void NextThirtysecondAccent()
	{
		accents.active1_32++;
		accents.active1_32 %= 32;
	}
	
	/// <summary>
	/// Final fallback for every accent path; plays nothing when no locked sound is assigned.
	/// </summary>
	private void PlayLockon()
	{
        if(targetSettings.lockedSound)
            targetSettings.lockedSound.Play();
	}
	
	/// <summary>
	/// Picks a clip from accents_1_4 by the counter modulo the array length, so a short array
	/// repeats: active1_4 = 3 with two clips plays index 1. A null or empty array falls back to the
	/// lock sound.
	/// </summary>
	private void PlayQuarterAccent()
	{
		if(accents.accents_1_4 == null)
		{
			PlayLockon();
			return;
		}
			
		int LEN = accents.accents_1_4.Length;
		if(LEN <= 0)
		{
			PlayLockon();
		}
		else
		{
			accents.accents_1_4[accents.active1_4 % LEN].Play();
		}
	}
	
	/// <summary>
	/// Even eighth positions play the quarter accent, chosen by active1_4 rather than active1_8.
	/// Odd positions index accents_1_8 by active1_8 halved: with active1_8 = 5 and three clips,
	/// 5&gt;&gt;1 = 2 gives index 2. Both arrays must exist, or the lock sound plays instead.
	/// </summary>
	private void PlayEighthAccent()
	{
		if(accents.accents_1_4 == null || accents.accents_1_8 == null)
		{
			PlayLockon();
			return;
		}
		
		if((accents.active1_8 & 0x001) == 0)
		{
			PlayQuarterAccent();
		}
		else
		{
			int LEN = accents.accents_1_8.Length;
			if(LEN <= 0)
			{
				PlayLockon();
			}
			else
			{
				accents.accents_1_8[(accents.active1_8>>1) % LEN].Play();
			}
		}
	}
	
	/// <summary>
	/// There is no twelfth accent set, so the lock sound always plays.
	/// </summary>
	private void PlayTwelfthAccent()
	{		
		PlayLockon();
	}	
	
	/// <summary>
	/// Same nesting one level down: even sixteenth positions defer to PlayEighthAccent, and odd
	/// ones index accents_1_16 by active1_16 &gt;&gt; 1, so 7 gives 3. All three arrays must be
	/// non-null because the deferred calls need the coarser sets.
	/// </summary>
	private void PlaySixteenthAccent()
	{
		if(accents.accents_1_4 == null 
		|| accents.accents_1_8 == null 
		|| accents.accents_1_16 == null)
		{
			PlayLockon();
			return;
		}
		
		if((accents.active1_16 & 0x001) == 0)
		{
			PlayEighthAccent();
		}
		else
		{
			int LEN = accents.accents_1_16.Length;
			if(LEN <= 0)
			{
				PlayLockon();
			}
			else
			{
				accents.accents_1_16[(accents.active1_16>>1) % LEN].Play();
			}
		}
	}
	
	/// <summary>
	/// As with twelfths, only the lock sound is used.
	/// </summary>
	private void PlayTwentyfourthAccent()
	{		
		PlayLockon();
	}	
	
	/// <summary>
	/// Top of the nesting: even positions go to PlaySixteenthAccent, which may reach the eighth and
	/// quarter levels in turn. Odd positions play accents_1_32[(active1_32 &gt;&gt; 1) % LEN]. Only
	/// this level checks the chosen clip for null before playing it.
	/// </summary>
	private void PlayThirtysecondAccent()
	{
		if(accents.accents_1_4 == null 
		|| accents.accents_1_8 == null 
		|| accents.accents_1_16 == null
		|| accents.accents_1_32 == null)
		{
			PlayLockon();
			return;
		}
		
		if((accents.active1_32 & 0x001) == 0)
		{
			PlaySixteenthAccent();
		}
		else
		{
			int LEN = accents.accents_1_32.Length;
			if(LEN <= 0)
			{
				PlayLockon();
			}
			else
			{
				AudioSource source = accents.accents_1_32[(accents.active1_32>>1) % LEN];
				if(source)
				{
					source.Play();
				}
			}
		}
	}	
	
	/// <summary>
	/// Does nothing when no instance exists, and any fraction outside the six cases plays the plain
	/// lock sound. The counters are only read here, so callers must call the matching Next method
	/// to move through the accents.
	/// </summary>
	public static void PlayLockonSound(EBarFraction fraction)
	{
		if(Settings.singleton)
		{
			switch(fraction)
			{
				case EBarFraction.quarter:
				{
					singleton.PlayQuarterAccent();
					break;
				}
				case EBarFraction.eighth:
				{
					singleton.PlayEighthAccent();
					break;
				}
				case EBarFraction.twelfth:
				{
					singleton.PlayTwelfthAccent();
					break;
				}
				case EBarFraction.sixteenth:
				{
					singleton.PlaySixteenthAccent();
					break;
				}
				case EBarFraction.twentyfourth:
				{
					singleton.PlayTwentyfourthAccent();
					break;
				}
				case EBarFraction.thirtysecond:
				{
					singleton.PlayThirtysecondAccent();
					break;
				}
				default:
				{
					singleton.PlayLockon();
					break;
				}
			}
		}
	}


	// 1x for the pauses of the anim + 'duration*0.5f' for each of the two sounds....
	public static float GetScoreAddedAnimDelayDuration() 
    {
        float value = 1.0f;

        if (singleton)
        {
            value = singleton.scoreSettings.scoreAddAnimDelayDuration;
        }
        return value;		
	}
	// ...same here!
	public static float GetScoreAddedAnimDuration()
    {
        // Halved because the animation plays two sounds, so a scoreAddAnimDuration of 1.0 gives
        // 0.5. Without an instance, 1.0 is returned unhalved.
        float value = 1.0f;

        if (singleton)
        {
            value = singleton.scoreSettings.scoreAddAnimDuration * 0.5f;
        }
        return value;		
	}
	
	/// <summary>
	/// These base scores come from enemySettings. Each accessor returns 0 when no instance exists,
	/// so scoring adds nothing before Settings is set up.
	/// </summary>
	public static int GetBaseScorePerfect()
	{
		int value = 0;

		if(singleton)
		{
			value = singleton.enemySettings.baseHitScorePerfect;
		}
		return value;
	}
	public static int GetBaseScoreImperfect()
	{
		int value = 0;

		if(singleton)
		{
			value = singleton.enemySettings.baseHitScoreImperfect;
		}
		return value;
	}
	public static int GetBaseScoreBase()
	{
		int value = 0;

		if(singleton)
		{
			value = singleton.enemySettings.baseHitScoreBase;
		}
		return value;
	}
	public static int GetBaseScoreCollectable()
	{
		int value = 0;

		if(singleton)
		{
			value = singleton.enemySettings.baseScoreCollectble;
		}
		return value;
	}
	
	/// <summary>
	/// Returns zero without an instance, like the other score properties below.
	/// </summary>
	public static float ScoreSettings_LowAccuracyBonus
	{
		get
		{
			float value = 0.0f;
			if(singleton)
			{
				value = singleton.scoreSettings.lowAccuracyBonus;
			}
			return value;
		}
	}
	
	public static float ScoreSettings_HighAccuracyBonus
	{
		get
		{
			float value = 0.0f;
			if(singleton)
			{
				value = singleton.scoreSettings.highAccuracyBonus;
			}
			return value;
		}
	}
		
	public static float ScoreSettings_RibbonBaseScorePerSecond
	{
		get
		{
			float value = 0.0f;
			if(singleton)
			{
				value = singleton.scoreSettings.ribbonBaseScorePerSecond;
			}
			return value;
		}
	}

	public static float ScoreSettings_RibbonBaseAccuracy
	{
		get
		{
			float value = 0.0f;
			if(singleton)
			{
				value = singleton.scoreSettings.ribbonBaseAccuracy;
			}
			return value;
		}
	}
	
	/// <summary>
	/// Picks the current difficulty's timing set. Any other difficulty value, or no instance,
	/// yields 1.0. The next three methods follow the same pattern.
	/// </summary>
	public static float ScoreSettings_GetRibbonShieldLossTime()
	{
		float value = 1.0f;
		if(singleton)
		{	
    		GameDifficulty difficulty = ZenraVik.Platform.GetCurrentDifficulty();
    		switch(difficulty)
    		{
    			case GameDifficulty.chilloutDifficulty:
    			{
    				value = singleton.ribbonSettings.chilloutTimings.offRibbonShieldLossTime;
    				break;
    			}
    			case GameDifficulty.normalDifficulty:
    			{
    				value = singleton.ribbonSettings.normalTimings.offRibbonShieldLossTime;
    				break;
    			}
    			case GameDifficulty.advancedDifficulty:
    			{
    				value = singleton.ribbonSettings.advancedTimings.offRibbonShieldLossTime;
    				break;
    			}
    			case GameDifficulty.masterDifficulty:
    			{
    				value = singleton.ribbonSettings.masterTimings.offRibbonShieldLossTime;
    				break;
    			}
    		}
    	}
		return value;
	}
	
	public static float ScoreSettings_GetRibbonShieldRecoveryTime()
	{
		float value = 1.0f;
		if(singleton)
		{	
    		GameDifficulty difficulty = ZenraVik.Platform.GetCurrentDifficulty();
    		switch(difficulty)
    		{
    			case GameDifficulty.chilloutDifficulty:
    			{
    				value = singleton.ribbonSettings.chilloutTimings.offRibbonShieldRecoveryTime;
    				break;
    			}
    			case GameDifficulty.normalDifficulty:
    			{
    				value = singleton.ribbonSettings.normalTimings.offRibbonShieldRecoveryTime;
    				break;
    			}
    			case GameDifficulty.advancedDifficulty:
    			{
    				value = singleton.ribbonSettings.advancedTimings.offRibbonShieldRecoveryTime;
    				break;
    			}
    			case GameDifficulty.masterDifficulty:
    			{
    				value = singleton.ribbonSettings.masterTimings.offRibbonShieldRecoveryTime;
    				break;
    			}
    		}
    	}
		return value;
	}

	public static float ScoreSettings_GetRibbonShieldLossInvulnerabiliyyDuration()
	{
		float value = 1.0f;
		if(singleton)
		{	
    		GameDifficulty difficulty = ZenraVik.Platform.GetCurrentDifficulty();
    		switch(difficulty)
    		{
    			case GameDifficulty.chilloutDifficulty:
    			{
    				value = singleton.ribbonSettings.chilloutTimings.offRibbonShieldLossInvulnerableTime;
    				break;
    			}
    			case GameDifficulty.normalDifficulty:
    			{
    				value = singleton.ribbonSettings.normalTimings.offRibbonShieldLossInvulnerableTime;
    				break;
    			}
    			case GameDifficulty.advancedDifficulty:
    			{
    				value = singleton.ribbonSettings.advancedTimings.offRibbonShieldLossInvulnerableTime;
    				break;
    			}
    			case GameDifficulty.masterDifficulty:
    			{
    				value = singleton.ribbonSettings.masterTimings.offRibbonShieldLossInvulnerableTime;
    				break;
    			}
    		}
    	}
		return value;
	}
	
	/// <summary>
	/// The fallback here is 1.0, not the 0.2 that a fresh timings set starts with.
	/// </summary>
	public static float RibbonSettings_OffRibbonToleranceTime()
	{
		float value = 1.0f;
		if(singleton)
		{	
    		GameDifficulty difficulty = ZenraVik.Platform.GetCurrentDifficulty();
    		switch(difficulty)
    		{
    			case GameDifficulty.chilloutDifficulty:
    			{
    				value = singleton.ribbonSettings.chilloutTimings.offRibbonToleranceTime;
    				break;
    			}
    			case GameDifficulty.normalDifficulty:
    			{
    				value = singleton.ribbonSettings.normalTimings.offRibbonToleranceTime;
    				break;
    			}
    			case GameDifficulty.advancedDifficulty:
    			{
    				value = singleton.ribbonSettings.advancedTimings.offRibbonToleranceTime;
    				break;
    			}
    			case GameDifficulty.masterDifficulty:
    			{
    				value = singleton.ribbonSettings.masterTimings.offRibbonToleranceTime;
    				break;
    			}
    		}
    	}
		return value;
	}

	/// <summary>
	/// Returns the score multiplier for 3, 4 or 5 stars; any other count gives 1.0. On advanced or
	/// master difficulty, an advanced value above 0.1 is used, otherwise the normal one. For
	/// example, advancedFiveStarThreshold 6.0 on master gives 6.0, while 0 gives fiveStarThreshold
	/// 5.0.
	/// </summary>
	public static float GetStarThresholdCoefficient(int numStars)
	{
		float returnVal = 1.0f;
		if(singleton)
		{
			ScoreSettings SS = singleton.scoreSettings;
			bool useAdvancedMode = false;
			
			if(ZenraVik.Platform.GetCurrentDifficulty() == GameDifficulty.advancedDifficulty ||
				ZenraVik.Platform.GetCurrentDifficulty() == GameDifficulty.masterDifficulty)
			{
				useAdvancedMode = true;
			}
			
			switch(numStars)
			{
				case 3:
				{
					if(useAdvancedMode && SS.advancedThreeStarThreshold > 0.1f)
						returnVal = singleton.scoreSettings.advancedThreeStarThreshold;
					else
						returnVal = singleton.scoreSettings.threeStarThreshold;
					break;
				}
				case 4:
				{
					if(useAdvancedMode && SS.advancedFourStarThreshold > 0.1f)
						returnVal = singleton.scoreSettings.advancedFourStarThreshold;
					else	
						returnVal = singleton.scoreSettings.fourStarThreshold;
					break;
				}
				case 5:
				{
					if(useAdvancedMode && SS.advancedFiveStarThreshold > 0.1f)
						returnVal = singleton.scoreSettings.advancedFiveStarThreshold;
					else
						returnVal = singleton.scoreSettings.fiveStarThreshold;
					break;
				}
			}
		}
		return returnVal;
	}
}
