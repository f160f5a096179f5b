/*
 * Central singleton MonoBehaviour that stays alive across scene loads and fronts the game's
 * platform services: the default player and its save, the track database, leaderboards, language,
 * volume and screen fades, graphics quality, per-track statistics and Steam achievements. Most
 * members are static methods that reach the one live instance through globalPlatform, and most of
 * them return a fixed default when the instance or its save is missing. Awake must run first,
 * because it registers the instance, loads the track database and applies volume and language.
 * Start then adds render sizing and, only when Steam is up, the DLC manager. Each frame Update
 * advances the fades, builds leaderboards once the database exists and pumps Steam callbacks,
 * while the save arrives later through the OnLoadComplete callback once a user is found.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SmartLocalization;
using Steamworks;

namespace ZenraVik
{
//	[Serializable]
    public class Platform : MonoBehaviour
    {
	#region Static Singleton
	
	/// <summary>
	/// The single live instance, set in Awake and read by nearly every static member; while it is
	/// null, most of them fall back to defaults.
	/// </summary>
	static private Platform globalPlatform=null;
		
		static public string ConfirmString {
			get{ return confirmString; }
			set{confirmString=value; }
		}
		static private string confirmString="do it now!";
		
		static bool confirmedResponse=false;
		
		static public bool ConfirmResponse {
			get{
				return(confirmedResponse);
			}
			set	{
			confirmedResponse=value;
			}
		}
		
	/// <summary>
	/// Created in Start rather than Awake, so DLC secret queries made before the first Start see
	/// null and return zero.
	/// </summary>
	public DLCSecretsFound dlcSecrets;
        
		// Returns the current render target resolution on screen
		static int renderWidth = -1;
		static int renderHeight = -1;

		/// <summary>
		/// Both render dimensions stay at -1 until UpdateScalingParams runs from Awake. After that
		/// they hold the render size from Settings, or the size of the main camera's target
		/// texture.
		/// </summary>
		static public int RenderWidth {
			get {
				return(renderWidth);
			}
		}
		
		static public int RenderHeight {
			get {
				return(renderHeight);
			}
		}
		
		
		// Convert coordinates to the entire screen (on the above 1600x900 basis)
		static public Vector2 ConvertRendererToScreen( Vector2 input )
		{
			// Scales each axis by screen size over render size; with a 1600x900 render on a
			// 1920x1080 screen, (800, 450) becomes (960, 540). It divides by the render size, so
			// Awake must have set it first.
			return new Vector2( input.x * Screen.width/(float)renderWidth, input.y * Screen.height/(float)renderHeight );	
		}

		/// <summary>
		/// Camera found by name in UpdateScalingParams; SceneCamera falls back to Camera.main when
		/// this is unset or destroyed.
		/// </summary>
		static Camera mainCam = null;
		public static Vector2 WorldToScreenForGUI(Vector3 worldRenderPosition)
		{
			// The screen point has its origin at the bottom left, and is in render pixels as long
			// as the camera renders at the render size.
			var worldScreenPos = SceneCamera.WorldToScreenPoint (worldRenderPosition);
			// Render space gui coordinates
			var renderGUIPos = new Vector2(worldScreenPos.x, RenderHeight-worldScreenPos.y);
			// The y value was flipped against RenderHeight because GUI space counts down from the
			// top; the result is then stretched to the real screen.
			return( ConvertRendererToScreen(renderGUIPos));
		}

		static public Camera SceneCamera {
			get{
				// Unity's implicit bool check also treats a destroyed camera as missing, so a
				// stale cache falls through to Camera.main.
				if(mainCam)
				{
					return(mainCam);
				}
				return(Camera.main);
			}
		}

		// since you should only ever reload a track after a death or retry,
		// not after a victory, we should not content with checking lifecycle
		// status on loading, but set a flag and check it in track initialisation
		static bool returnToMainMenuRequested=false;
		/// <summary>
		/// Set by ReturnToMainMenu and cleared by every call to SetCurrentPhase.
		/// </summary>
		static public bool ReturnToMainMenuRequested {
			get {
				return returnToMainMenuRequested;
			}
		}
		
		static public bool IsTrackInstalled(int trackID)
		{
		    // Demo builds treat every track as installed; otherwise Platform_IsTrackInstalled
		    // decides, and on this platform it always answers true.
		    if (IsDemoMode()) {
		        return(true);
		    }
			return(Platform_IsTrackInstalled(trackID));
		}
		
		[HideInInspector]
		public Player defaultPlayer;
		
		/// <summary>
		/// Built lazily in Update on the first frame that trackDatabase is set, holding one
		/// Leaderboard per base track followed by one per DLC track.
		/// </summary>
		private List<Leaderboard> leaderboardsList;
		/// <summary>
		/// Created on the first Update call and updated on every frame after that.
		/// </summary>
		private LeaderboardFeed leaderboardFeed;
		
		/// <summary>
		/// Difficulty chosen for play; GetCurrentDifficulty hides it during the tutorial phases.
		/// </summary>
		public GameDifficulty currentDifficulty;
		
		// Not serialized: the save stays null until it is loaded (see DetermineUser).
		[System.NonSerialized]
		public SaveGameInfo saveGameInfo;
		/// <summary>
		/// Either assigned in the Inspector or, when empty, instantiated from the TrackDatabase
		/// prefab in Resources during Awake.
		/// </summary>
		public TrackDatabase trackDatabase;
		public Lifecycle appLifecycle;
		
		/// <summary>
		/// Awake overrides both initialisers: currentPhase becomes loadingScreen and menuPhase
		/// becomes mainMenu.
		/// </summary>
		public GamePhase currentPhase=GamePhase.loadingScreen;
		public GamePhase menuPhase=GamePhase.trackSelect;
		
		/// <summary>
		/// Kept within 0..1 by the MasterRumbleIntensity setter.
		/// </summary>
		private float masterRumbleIntensity=1.0f;
		
		/// <summary>
		/// Lets Get create a fallback instance only once per run.
		/// </summary>
		static private bool bDisplayLackOfPlatform=true;
		
		static public void ResetPauseEvents()
		{
		}
		
		public void Awake()
		{
            // The order of these steps matters: the singleton is registered before anything that
            // reads globalPlatform, such as SetLanguage at the end.
            appLifecycle = Lifecycle.Create();
			
			currentPhase=GamePhase.loadingScreen;
			
			menuPhase=GamePhase.mainMenu;
			
			// The shadow volume starts as a copy of the desired level and counts as unset until
			// SetShadowVolume is called.
			shadowVolume=desiredVolumeLevel;
			shadowVolumeSet=false;
			// A second Platform only logs an error; it still replaces the first as the singleton.
			if (globalPlatform != null)
			{
                Debug.LogError("Previous platform allocated.. memory leak?");
			}

            // create the singleton							
			globalPlatform=this;
			
			// Keeps the object alive across scene loads, so saveGameInfo, the leaderboards and the
			// other instance fields persist between scenes.
			DontDestroyOnLoad(this);
		
            defaultPlayer = Player.Create();
            
            // make sure we have params for render sized gui scaling
			UpdateScalingParams();
            
            // Load the track database
			if(trackDatabase==null)
			{
				// Used only when no database was assigned. The instantiated copy is also kept
				// across scenes and is renamed so it stands out in the hierarchy.
				var tdbObj = Instantiate(Resources.Load("TrackDatabase",typeof(GameObject))) as GameObject;
				if(tdbObj!=null)
				{
					DontDestroyOnLoad(tdbObj);
					tdbObj.name="TrackDatabase (Loaded from Resources)";
					
					trackDatabase=tdbObj.GetComponent<TrackDatabase>();
	                
					if(trackDatabase!=null)
					{
						// success!		
					}
					else
					{
						Debug.LogError("Failed to get the TrackDatabase component");
					}
				}
				else
				{
					// Either failure leaves trackDatabase null, so database-backed queries return
					// their defaults and Update never builds leaderboards.
					Debug.LogError("Failed to load and/or instantiate TrackDatabase object");
				}
			}
			
			// Controller cleanup callbacks
			Controller.InstallCallbacks();

			User.InstallCallbacks();
            
			// The two Log overloads do nothing until this has run.
			onScreenLog=OnScreenLog.Create(32);
			
			// Sets the platform name and adds a SteamManager component when Steam is not yet
			// initialised.
			Platform_Awake();

			Menu.BaseMenu.Create();
			
			// Applies the starting desired level of 8, which puts AudioListener.volume at 0.8.
			SetCurrentMasterVolumeLevel(desiredVolumeLevel);
            
			// Picks the language from the operating system; this needs globalPlatform, which was
			// set above.
			SetLanguage("default");
		}
		
		static public Platform Get()
		{
			// When no instance exists, the first call builds one on a new GameObject; AddComponent
			// runs Awake at once, which already registers it. Once that fallback has been used,
			// later calls made while no instance exists return null instead of building another.
			if(globalPlatform==null && bDisplayLackOfPlatform)
			{
				var platformObj=new GameObject();
				platformObj.name="Platform";
				globalPlatform=platformObj.AddComponent<Platform>();
				bDisplayLackOfPlatform=false;
			}
			return(globalPlatform);
		}
		
		/// <summary>
		/// Public and compared with lastLanguageCode in every Update, so writing a new value here,
		/// for example in the Inspector, reapplies the language on the next frame.
		/// </summary>
		public string languageCode="not_set";
		string lastLanguageCode="not_set";
		/// <summary>
		/// The index order is the language id used by GetLanguageIDFromCode and
		/// GetLanguageCodeFromID; index 0 is the automatic choice.
		/// </summary>
		static public readonly string[] languageLookupArray={ "default","en","fr","it","de","es","zh-CHS","ja","ko","ru"};
		
		static public void SetLanguage(string langID)
		{
			if(globalPlatform!=null)
			{
				// "default" resolves through the system language, with English for any language
				// not listed below.
				if(langID=="default")
				{
					string lng="en";
					//
					// In reality, this should check GetUserDefaultUILanguage to make sure that this is the USER'S preference (fixes the issue of modded OS's showing wrong default language)
					//
					switch(Application.systemLanguage)
					{
					case SystemLanguage.Russian:
						lng="ru";
						break;
					case SystemLanguage.ChineseSimplified:
					case SystemLanguage.ChineseTraditional:
					case SystemLanguage.Chinese:
						lng="zh-CHS";
						// Simplified Chinese (might require inverting chinese locale program)
						break;
					case SystemLanguage.Korean:
						lng="ko";
						break;
					case SystemLanguage.Japanese:
						lng="ja";
						break;
					case SystemLanguage.Italian:
						lng="it";
						break;
					case SystemLanguage.Spanish:
						lng="es";
						break;
					case SystemLanguage.French:
						lng="fr";
						break;
					case SystemLanguage.German:
						lng="de";
						break;
					case SystemLanguage.English:
						lng="en";
						break;
					default:
						lng="en";
						break;
					}
					
					LanguageManager.Instance.ChangeLanguage(lng);
				}
				else
				{
					LanguageManager.Instance.ChangeLanguage(langID);
				}
				
				// The requested id is stored, not the resolved code, so after
				// SetLanguage("default") GetCurrentLanguage returns "default".
				globalPlatform.languageCode=langID;
				globalPlatform.lastLanguageCode=langID;
			}
		}
		
		static public string GetCurrentLanguage()
		{
			// Falls back to "en" only when there is no platform.
			string clang="en";
			if(globalPlatform!=null)
			{
				return(globalPlatform.languageCode);
			}
			return(clang);
		}

		static public int GetLanguageIDFromCode(string code)
		{
			int id=0;
            // Scans the whole array, so a code listed twice yields its last index, and an unknown
            // code yields 0, the "default" entry. For example "de" gives 4.
            for (int i = 0; i < languageLookupArray.Length; i++) {
                if (languageLookupArray[i] == code) {
			    id = i;
                }
            }
    		return(id);
		}
		static public string GetLanguageCodeFromID(int id)
		{
			string code="default";
		    // Ids past the end of the table fall back to "default"; for example 12 gives "default"
		    // and 6 gives "zh-CHS".
		    if (id < languageLookupArray.Length) {
			code=languageLookupArray[id];
			}
			return(code);
		}
		
		static public string GetTranslation(string key)
		{
			// Returns "---" when no platform exists, and the key itself when the language manager
			// has no text for it, so untranslated strings show up as their keys.
			var trans="---";
			if(globalPlatform!=null)
			{
				trans=LanguageManager.Instance.GetTextValue(key);
				if(trans==null || trans.Length==0)
				{
					trans=key;
				}
			}
			return(trans);
		}

		static public void UpdateLanguage()
		{
			// This wrapper and the next few read globalPlatform directly, so they need the
			// instance to exist; with no save loaded they do nothing.
			if(globalPlatform.saveGameInfo!=null)
			{
				globalPlatform.saveGameInfo.UpdateLanguage();
			}
		}
		static public void TutorialPlayed()
		{
			if(globalPlatform.saveGameInfo!=null)
			{
				globalPlatform.saveGameInfo.TutorialPlayed();
			}
		}
		static public bool HasTutorialPlayed()
		{
			// Defaults to true while no save is loaded, the opposite of HaveCreditsBeenShownAtEnd,
			// which defaults to false.
			var res=true;
			if(globalPlatform.saveGameInfo!=null)
			{
				res=globalPlatform.saveGameInfo.HasTutorialBeenPlayed();
			}
			return(res);
		}
		
		static public void CreditsShownAtEnd()
		{
			if(globalPlatform.saveGameInfo!=null)
			{
				globalPlatform.saveGameInfo.CreditsShownAtEnd();
			}
		}
		static public bool HaveCreditsBeenShownAtEnd()
		{
			var res=false;
			if(globalPlatform.saveGameInfo!=null)
			{
				res=globalPlatform.saveGameInfo.HaveCreditsBeenShownAtEnd();
			}
			return(res);
		}
		
		#endregion
		
		#region "Purchase store Events"
		// Add support for purchases done through the ingame store
		public delegate void OnStorePurchase();
		
		/// <summary>
		/// Private event; handlers are added and removed only through the two static methods below.
		/// </summary>
		event OnStorePurchase StorePurchaseDetected;

		// point delegate at your methods to deal with store purchase events
		static public void InstallStorePurchaseHandler (OnStorePurchase handler)
		{
			// Removing first means that installing the same handler twice still leaves a single
			// subscription. Without a platform both calls do nothing.
			UninstallStorePurchaseHandler(handler);
			if(globalPlatform!=null)
			{
				globalPlatform.StorePurchaseDetected+=handler;
			}
		}

		// stop receiving events
		static public void UninstallStorePurchaseHandler (OnStorePurchase handler)
		{
			if(globalPlatform!=null)
			{
				globalPlatform.StorePurchaseDetected-=handler;
			}
		}
		
		static public bool IsNetworkDisconnected {
			get {
				return networkDisconnected;
			}
		}
		
		[HideInInspector]
		static public bool networkDisconnected=false;
		
		[HideInInspector]
		static public bool networkMaintenance=false;
		static public bool IsNetworkMaintenance {
			get {
				return networkMaintenance;
			}
		}
        static public float MasterRumbleIntensity
        {
            get
            {
                // Full strength is reported when there is no platform, and the setter does nothing
                // in that case.
                var effectiveMasterRumbleIntensity = 1.0f;
                if (globalPlatform != null)
                {
                   effectiveMasterRumbleIntensity = globalPlatform.masterRumbleIntensity;
                }
                return effectiveMasterRumbleIntensity;
            }
            set
            {
                if (globalPlatform != null)
                {
                    globalPlatform.masterRumbleIntensity = Mathf.Clamp01(value);
                }
            }
        }
        
		static public void SetNetworkDisconnected(bool disconnected)
		{
			networkDisconnected=disconnected;
		}
		static public void SetNetworkMaintenance(bool maintenance)
		{
			networkMaintenance=maintenance;
		}
		
		public void RetestAgeRestriction()
		{
			Platform_RetestAgeRestriction();
		}
		public void RetestPatchRestriction()
		{
			Platform_RetestPatchRestriction();
		}
		
		#endregion		
		
		#region ControllerMixing
		
		static public void RumbleOff()
		{
			// GetPlayer1Controller may hand back a freshly built default controller when none is
			// assigned, so this can act on that one.
			var ctrl=GetPlayer1Controller();
			if(ctrl!=null)
			{
				// disable on all platforms
				ctrl.Vibrate(0, 0, 0, 0);
			}
		}
		
		/// <summary>
		/// Stops gameplay time and rumble; by default it also silences the listener at once,
		/// without a fade.
		/// </summary>
		static public void FreezeGame(bool mute=true)
		{
			if(mute)
			{
				AudioListener.volume=0;
			}
			Time.timeScale=0;
			RumbleOff();
		}
		
		static public void UnfreezeGame()
		{
			// Restores normal time. The volume only fades back in when it is below half, over 0.5
			// seconds toward the desired level, so a game that was frozen without muting keeps its
			// level.
			Time.timeScale=1;
			if(AudioListener.volume<0.5f)
			{
				FadeAudioUp(0.5f);
			}
		}
		
		
		static public void GameTrackStarted()
		{
			if(globalPlatform!=null)
			{
				globalPlatform.Platform_GameTrackStarted();
			}
		}
		
		#endregion ControllerMixing			
		
		#region DesiredVolume
		
		/// <summary>
		/// Level in whole steps from 0 to 10; the volume it stands for is a tenth of it.
		/// </summary>
		static int desiredVolumeLevel=8; // so when we start up, we should have no ambiguousity on that...
		static public void SetDesiredVolumeLevel(int volumeLevel)
		{
			desiredVolumeLevel=Mathf.Clamp(volumeLevel, 0, 10);
		}

		static public int DesiredVolumeLevel {
			get {
				return(desiredVolumeLevel);
			}
		}
		
		static public float GetDesiredVolume()
		{
			// Level 8 gives 0.8; the clamp keeps the result within 0..1.
			var volume=Mathf.Clamp01(desiredVolumeLevel/10.0f);
			return(volume);
		}
		
		#endregion DesiredVolume
				
		#region CurrentMasterVolume
		
		/// <summary>
		/// The level actually applied to AudioListener.volume, kept apart from the desired level
		/// that fades aim at.
		/// </summary>
		static int masterVolumeLevel=8; // so when we start up, we should have no ambiguousity on that...
		
		static public void SetCurrentMasterVolumeLevel(int volumeLevel)
		{
			// Clamping and then writing the listener keeps AudioListener.volume in tenths; for
			// example level 7 gives 0.7.
			masterVolumeLevel=Mathf.Clamp(volumeLevel, 0, 10);
			AudioListener.volume=GetCurrentMasterVolume();
		}

		static public int CurrentMasterVolumeLevel {
			get {
				return(masterVolumeLevel);
			}
		}
		
		static public void SetCurrentMasterVolume(float volume)
		{
			// The cast truncates, so 0.79 becomes level 7 and a volume of 0.7; fades therefore
			// move in whole tenths.
			SetCurrentMasterVolumeLevel((int)(volume*10));
		}
		
		static public float GetCurrentMasterVolume()
		{
			var volume=Mathf.Clamp01(masterVolumeLevel/10.0f);
			return(volume);
		}
		#endregion CurrentMasterVolume
				
		#region "VolumeFade"
		
		// fade the master audio listener over time
		
		static private bool audioFadingUp=false;				// is this a fade from zero to full volume, or vice versa
		static private float audioFadeTimer=0.0f;				// count down time left
		static private float audioFadeDuration=1.0f;			// how long to do this fade over

		/// <summary>
		/// Runs from Update while AudioFading is true. fadeScale is the remaining fraction of the
		/// fade, flipped for fades up: a 1 s fade up with 0.75 s left gives 0.25, and with desired
		/// level 8 the volume becomes 0.2. A duration of 0.01 s or less skips the ramp and uses
		/// scale 1, the desired volume, in either direction.
		/// </summary>
		static private void UpdateVolume()
		{
			if(audioFadeTimer>0)
			{
				// Clamped at zero so that the final step lands exactly on a remaining fraction of
				// 0, which is full desired volume for a fade up and silence for a fade down.
				audioFadeTimer=Mathf.Max(0, audioFadeTimer-Time.deltaTime);
				
				var fadeScale=1.0f;
				if(audioFadeDuration>0.01f)
				{
					fadeScale=Mathf.Clamp01(audioFadeTimer/audioFadeDuration);
					if(audioFadingUp)
					{
						fadeScale=1.0f-fadeScale;
					}
				}
				SetCurrentMasterVolume(GetDesiredVolume()*fadeScale);			
			}
		}
		
		/// <summary>
		/// The first update after this call sets the volume close to zero, whatever it was before,
		/// and then ramps up to the desired level over the duration.
		/// </summary>
		static public void FadeAudioUp(float duration)
		{
			audioFadingUp=true;
			audioFadeTimer=duration*1.0f;
			audioFadeDuration=duration*1.0f;
		}
		/// <summary>
		/// Ramps from the desired level down to silence, starting from the desired level rather
		/// than from the current one.
		/// </summary>
		static public void FadeAudioDown(float duration)
		{
			audioFadingUp=false;
			audioFadeTimer=duration*1.0f;
			audioFadeDuration=duration*1.0f;
		}
		static public bool AudioFading()
		{
			// The timer is only advanced while this is true, so the fade runs until the remaining
			// time reaches zero and the last step applies the full target level.
			return(audioFadeTimer>0);
		}
		
		#endregion
		
		#region "Volume save/load/set"
		
		static public bool HaveUsersChanged()
		{
			return(User.Platform_HaveUsersChanged());
		}
		
		static public void SaveVolume()
		{
			// Saves only when the desired level differs from the level last written to the save.
			if(globalPlatform.saveGameInfo!=null && globalPlatform.saveGameInfo.volumeLevel!=Platform.DesiredVolumeLevel)
			{
				globalPlatform.saveGameInfo.Save();
			}
		}
		/// <summary>
		/// Writes the save whenever one is loaded, unlike SaveVolume, which first checks for a
		/// change.
		/// </summary>
		static public void SaveNow()
		{
			if(globalPlatform.saveGameInfo!=null)
			{
				globalPlatform.saveGameInfo.Save();
			}
		}
		
		#endregion
		
		#region "Flat-to-screen"
		static float screenFadeAlpha=0;		// fade alpha from 0 to 1...
		static bool screenFadingUp=false;				// is this a fade from zero to full white, or vice versa
		static float screenFadeTimer=0.0f;				// count down time left
		static float screenFadeDuration=1.0f;			// how long to do this fade over

		/// <summary>
		/// Mirrors UpdateVolume but produces the overlay alpha that OnGUI draws. Update only calls
		/// it while more than 0.01 s remains, so the alpha can end a little short of its target,
		/// for example at 0.995 for a 1 s fade to white if a frame leaves 0.005 s.
		/// </summary>
		static private void UpdateScreenFade()
		{
			if(screenFadeTimer>0)
			{
				screenFadeTimer=Mathf.Max(0, screenFadeTimer-Time.deltaTime);
				
				var fadeScale=0.0f;
				if(screenFadeDuration>0.01f)
				{
					fadeScale=Mathf.Clamp01(screenFadeTimer/screenFadeDuration);
					if(screenFadingUp)
					{
						fadeScale=1.0f-fadeScale;
					}
				}
				screenFadeAlpha=fadeScale;
			}
		}
		
		/// <summary>
		/// Alpha rises from 0 to 1. A duration of 0.01 s or less never passes ScreenFading, so the
		/// alpha is then left unchanged.
		/// </summary>
		static public void FadeScreenToWhite(float duration)
		{
			screenFadingUp=true;
			screenFadeTimer=duration*1.0f;
			screenFadeDuration=duration*1.0f;
		}
		static public void FadeScreenFromWhite(float duration)
		{
			screenFadingUp=false;
			screenFadeTimer=duration*1.0f;
			screenFadeDuration=duration*1.0f;
		}
		/// <summary>
		/// Uses a 0.01 s margin, unlike AudioFading, which keeps going until its timer reaches
		/// zero.
		/// </summary>
		static public bool ScreenFading()
		{
			return(screenFadeTimer>0.01f);
		}
		#endregion
		
		#region "WorldSave"

		/// <summary>
		/// Live graphics settings; the percentage feeds the preset index in
		/// Platform_UpdateGraphicalQuality, and SaveGraphicsQuality copies all three into the save.
		/// </summary>
		static int graphicsQualityPercentage=80;
		static bool graphicsQualityVSync=false;
		static bool graphicsQualityNativeResolution=false;
		
		static public bool GraphicsVSync {
			get {
				return(graphicsQualityVSync);
			}
			set {
				graphicsQualityVSync=value;
			}
		}
		
		static public bool GraphicsNativeResolution {
			get {
				return(graphicsQualityNativeResolution);
			}
			set {
				graphicsQualityNativeResolution=value;
			}
		}
		
		static public int GraphicsPercentage {
			get {
				return(graphicsQualityPercentage);
			}
			set {
				graphicsQualityPercentage=value;
			}
		}

		/// <summary>
		/// True once the instance exists and its save has been delivered through OnLoadComplete.
		/// </summary>
		static public bool IsReady()
		{
			return(globalPlatform!=null && globalPlatform.saveGameInfo!=null);
		}
		
        static public ShipIDs GetCurrentShip()
        {
            ShipIDs shipID = ShipIDs.Original; // default mesh
            if (globalPlatform != null && globalPlatform.saveGameInfo != null)
            {
               	return (globalPlatform.saveGameInfo.GetCurrentShip());
			}
            return (shipID);
        }
        
        /// <summary>
        /// The selection only changes for ids below 4 that the player owns (Original always, others
        /// through the DLC manager). The save is updated in memory but not written.
        /// </summary>
        static public void SetCurrentShip(ShipIDs shipID)
        {
			// just use save to select ships
            if (globalPlatform != null && (int)shipID < 4 && globalPlatform.saveGameInfo != null && CheckShipOwnership(shipID)) {
        	globalPlatform.saveGameInfo.currentSelectedShipID = (int)shipID;
		    }
        }
		
		static public void SaveGraphicsQuality()
		{
			if(globalPlatform!=null)
			{
				if(globalPlatform.saveGameInfo!=null)
				{
					// Writes only when a value differs, so repeated calls with unchanged settings
					// leave the save untouched.
					if(	globalPlatform.saveGameInfo.GraphicsPercentage!=GraphicsPercentage ||
						globalPlatform.saveGameInfo.GraphicsVSync!=GraphicsVSync ||
						globalPlatform.saveGameInfo.GraphicsNativeResolution!=GraphicsNativeResolution)
					{
						globalPlatform.saveGameInfo.GraphicsPercentage=GraphicsPercentage;
						globalPlatform.saveGameInfo.GraphicsVSync=GraphicsVSync;
						globalPlatform.saveGameInfo.GraphicsNativeResolution=GraphicsNativeResolution;
						globalPlatform.saveGameInfo.Save();
					}
				}
			}
		}
		static public void SaveControlSettings()
		{
			if(globalPlatform!=null)
			{
				if(globalPlatform.saveGameInfo!=null)
				{
						globalPlatform.saveGameInfo.Save();
				}
			}
		}
		
		#endregion
			
		#region Drawing

		static public string GetVersionString()
		{
			return(Platform_GetVersionString());
		}
			
		#endregion	
		
		static public byte[] CombineByteArray(byte[] first, byte[] second)
		{
		    // Concatenates first and then second; for example {1,2} and {3} give {1,2,3}.
		    byte[] ret = new byte[first.Length + second.Length];
		    Buffer.BlockCopy(first, 0, ret, 0, first.Length);
		    Buffer.BlockCopy(second, 0, ret, first.Length, second.Length);
		    return ret;
		}
		
		/// <summary>
		/// Four cascaded running sums modulo 255, each fed by the one before; a range that does not
		/// fit inside the array, or null data, yields 0. For bytes {1, 2}, all four sums are 1
		/// after the first byte and 3, 4, 5 and 6 after the second, packed as 0x06050403.
		/// </summary>
		static public int Checksum(byte[] theData, int startIndex, int length)
		{
			uint checkSum1=0;
			uint checkSum2=0;
			uint checkSum3=0;
			uint checkSum4=0;
			if(theData!=null && startIndex+length<=theData.Length)
			{
				for(int i=startIndex; i<startIndex+length; i++)
				{
					checkSum1=(checkSum1+theData[i]) % 0xff;	// put us in the range 0 to 254
					checkSum2=(checkSum2+checkSum1) % 0xff;	// put us in the range 0 to 254
					checkSum3=(checkSum3+checkSum2) % 0xff;	// put us in the range 0 to 254
					checkSum4=(checkSum4+checkSum3) % 0xff;	// put us in the range 0 to 254
				}
			}
			// Sum 4 goes into the top byte, so a value of 128 or more there makes the result
			// negative.
			int checkSum=(((int)checkSum4)<<24) | (((int)checkSum3)<<16) | (((int)checkSum2)<<8) | ((int)checkSum1);
		
			return(checkSum);
		}
		/// <summary>
		/// Covers the whole list.
		/// </summary>
		static public int Checksum(List<byte> theData)
		{
			return(Checksum(theData.ToArray(), 0, theData.Count));
		}
		
		static public Texture2D MakeTex( int width, int height, Color col )
		{
		    // One colour repeated over width*height pixels; Apply uploads them to the GPU.
		    Color[] pix = new Color[width * height];
		    for( int i = 0; i < pix.Length; ++i )
		    {
		        pix[ i ] = col;
		    }
		    Texture2D result = new Texture2D( width, height );
		    result.SetPixels( pix );
		    result.Apply();
		    return result;
		}

		public string Name {
			get {
				return(platformName);
			}
		}
		/// <summary>
		/// Set to "PC" in Platform_Awake.
		/// </summary>
		private string platformName;

		public void Start()
		{
            // Turns off GUILayout for this component's OnGUI, which only draws at fixed Rects.
            base.useGUILayout = false;
			secretsFoundInLastTrack=false;
			// Keeps the localisation manager alive across scenes along with the platform.
			SmartLocalization.LanguageManager.SetDontDestroyOnLoad();
			// Menus have different camera resolutions, and as such need to react to changes between scenes
			UnityEngine.SceneManagement.SceneManager.activeSceneChanged += OnSceneChanged;
			dlcSecrets=new DLCSecretsFound();
            Platform_Start();
		}
		
		
		/// <summary>
		/// Restores a valid player outside the loading screen. A missing controller is handled
		/// first and also clears the user; only once the controller is valid does it look for a
		/// user. The dialog flags stop it from reopening a dialog that is already showing.
		/// </summary>
		public void HandlePlayerRequirements()
		{
            bool playerValid = defaultPlayer.IsValid();
            GamePhase phase = GetCurrentPhase();
            if ((!playerValid) && phase != GamePhase.loadingScreen)
            {
                if (!defaultPlayer.IsValidController() && (!controllerDialogMenuActive))
                {
                    // A default controller is taken silently when one exists; the controller
                    // dialog opens only when none can be made.
                    Controller ctrl = Controller.GetDefaultController(globalPlatform.gameObject);
					
                    if (ctrl != null)
                    {
                        // Set default controller without needing dialog
                        defaultPlayer.playerController = ctrl;
                    }
                    else
                    {
                        // it has dissapeared.. is invalid now... so lets deal with that...

                        // Start up the dialog to get a controller
                        StartControllerDialog();
                    }

                    // controller check takes priority over user check
                    globalPlatform.defaultPlayer.playerUser = null;
                }
                else if ((!defaultPlayer.IsValidUser()) && (!userDialogMenuActive) && (!userMustLogInMenuActive) && (!controllerDialogMenuActive))
                {
					// Figure out who the default user is
					// If we can't then Start up the dialog to get a user
					DetermineUser();
                }
            }
        }
        
		/// <summary>
		/// When a default user exists, loading its save starts and the result arrives later through
		/// OnLoadComplete; otherwise the account picker opens. The UsersChanged call afterwards
		/// also records the current user for the next comparison.
		/// </summary>
		private void DetermineUser()
		{
			var user=User.GetDefaultUserIfPresent();
			if(user!=null)
			{
				defaultPlayer.playerUser=user;
				SaveGameInfo.OnLoadComplete del=OnLoadComplete;
				SaveGameInfo.Load(trackDatabase, del);
				if (UsersChanged()) {
					ReturnToMainMenu();
				}
			}
			else
			{
				StartAccountPickerDialog();
			}
		}
        
        void OnSceneChanged(UnityEngine.SceneManagement.Scene oldScene, UnityEngine.SceneManagement.Scene newScene)
        {
			// remove any menus hanging about from the last scene (as its now been reset by the scene change),
			// so as to not spam unity "missing object" error in the mosh menus
			Menu.BaseMenu.ClearMissingMenus();
			
			// ensure this is always un-pause across all scene changes
			UnfreezeGame();
        }

		public bool UpdateAccountPickerDialog()
		{
			return(Platform_UpdateAccountPickerDialog());
		}
		
		/// <summary>
		/// Linear search for the first leaderboard with this track id. The object found is shared,
		/// so setting its difficulty and filter here changes it for every holder. Returns null
		/// before Update has built the list.
		/// </summary>
		static public Leaderboard GetLeaderboard(int trackID, GameDifficulty difficulty, Leaderboard.Filter filter)
		{
			Leaderboard leaderboard = null;
			if(globalPlatform!=null)
			{
				if(globalPlatform.leaderboardsList!=null)
				{
					foreach (Leaderboard ldb in globalPlatform.leaderboardsList)
					{
						if(ldb!=null && ldb.trackID==trackID)
						{
							leaderboard=ldb;
							ldb.SetDifficultyAndFilter(difficulty, filter);
							break;
						}
					}
				}
			}
			return(leaderboard);
		}
		
		static public bool AreLeaderboardsReady()
		{
			return(globalPlatform!=null && globalPlatform.leaderboardsList!=null);
		}
		
		/// <summary>
		/// False when the feed has not yet been created by the first Update.
		/// </summary>
		static public bool RequestLeaderboardDataFromRank(Leaderboard leaderboard, int rank, Leaderboard.Filter filter)
		{
			var haveData=false;
			if(globalPlatform!=null && globalPlatform.leaderboardFeed!=null)
			{
				haveData=globalPlatform.leaderboardFeed.RequestLeaderboardDataFromRank(leaderboard, rank, filter);
			}
			return(haveData);
		}
		
		static public void ClearLeaderboardRequests()
		{
			if(globalPlatform!=null && globalPlatform.leaderboardFeed!=null)
			{
				globalPlatform.leaderboardFeed.ClearLeaderboardRequests();
			}
		}
		
		/// <summary>
		/// Used by AddDLCLeaderboards to avoid adding a second leaderboard for the same track.
		/// </summary>
		public bool IsLeaderboardReadyForTrack(int trackID)
		{
			var bReady=false;
			if(leaderboardsList!=null)
			{
				for(int i=0; i<leaderboardsList.Count; i++)
				{
					if(leaderboardsList[i].trackID==trackID)
					{
						bReady=true;
						break;
					}
				}
			}
			return(bReady);
		}

		static public void UpdateDLCLeaderboards()
		{
			if(globalPlatform!=null)
			{
				globalPlatform.AddDLCLeaderboards();
			}
		}
		
		static public void UpdateDLCSavegame()
		{
			if(globalPlatform!=null && globalPlatform.saveGameInfo!=null)
			{
				globalPlatform.saveGameInfo.AddDLCTracksToSavegame();
			}
		}
		
		/// <summary>
		/// Walks the database's DLC entries with its first/next cursor and adds a normal-difficulty
		/// leaderboard for each track not yet listed, so calling it again after new DLC appears
		/// only adds the new tracks. Does nothing before the list exists.
		/// </summary>
		public void AddDLCLeaderboards()
		{
			if(leaderboardsList!=null)
			{
				// add in any secret dlc tracks that are available
				if(trackDatabase!=null)
				{
					TrackDatabase.TrackEntry entry=trackDatabase.GetFirstDLCEntry();
					while(entry!=null)
					{
						if(!IsLeaderboardReadyForTrack(entry.trackID))
						{
							leaderboardsList.Add(Leaderboard.Create(entry.trackID, GameDifficulty.normalDifficulty));
						}
						entry=trackDatabase.GetNextDLCEntry();
					}
				}
			}
		}

        /// <summary>
        /// Fade timers and the ribbon decay use Time.deltaTime, which Unity scales by timeScale, so
        /// they stand still while FreezeGame has stopped time.
        /// </summary>
        public void Update()
        {
			// Do this regardless of playing to smooth out perf partiularly when pausing
			Perf_Update();
			
         	if(AudioFading())
			{
				UpdateVolume();
			}
         	if(ScreenFading())
			{
				UpdateScreenFade();
			}
			
			// Applies a language change made by writing languageCode directly.
			if(globalPlatform.languageCode!=globalPlatform.lastLanguageCode)
			{
				SetLanguage(globalPlatform.languageCode);
			}
			
			// Shrinks the direction toward zero: the length is cut by the frame time and the
			// vector is then multiplied by that shorter length. From length 1 with 0.016 s frames
			// it becomes 0.984 and then 0.984*0.968, about 0.953, reaching zero once its length is
			// below one frame's time.
			var ribmag=currentRibbonDirection.magnitude;
			ribmag=Mathf.Max(0, ribmag-Time.deltaTime);
            currentRibbonDirection*=ribmag;
			
			// Built once, on the first frame the database is available: base tracks in database
			// order, then any DLC tracks.
			if(leaderboardsList==null && trackDatabase!=null)
			{
				leaderboardsList=new List<Leaderboard>();
				TrackDatabase.TrackEntry entry=trackDatabase.GetFirstBaseEntry();
				while(entry!=null)
				{
					leaderboardsList.Add(Leaderboard.Create(entry.trackID, GameDifficulty.normalDifficulty));
					entry=trackDatabase.GetNextBaseEntry();
				}
				
				// add in any secret dlc tracks that are available
				AddDLCLeaderboards();
			}
			
			if(leaderboardFeed!=null)
			{
				leaderboardFeed.Update();
			}
			else
			{
				leaderboardFeed=LeaderboardFeed.Create();
			}
			
            if (appLifecycle != null)
            {
                appLifecycle.Update();
            }

			Platform_Update();
        }
        
		/// <summary>
		/// Both overloads do nothing until Awake has created the log; this one writes in white.
		/// </summary>
		static public void Log(string format, params object[] args)
		{
			if(onScreenLog!=null)
			{
				onScreenLog.AddFormattedString(Color.white, format, args);
			}
		}
		static public void Log(Color c, string format, params object[] args)
		{
			if(onScreenLog!=null)
			{
				onScreenLog.AddFormattedString(c, format, args);
			}
		}
        
        /// <summary>
        /// Scales a size given for a 1080-pixel-high layout to the current screen height; for
        /// example 100 on a 720-pixel screen gives about 66.7.
        /// </summary>
        static public float ScalePixelsToScreen(int pixelDimension)
        {
            return (((float)pixelDimension) * (float)Screen.height / 1080.0f);
        }
		static public float ScalePixelsToScreen(float pixelDimension)
		{
			return (pixelDimension * Screen.height / (float)1080.0f);
		}
		
		/// <summary>
		/// Falls back to 1600x900 without a platform; with one, the render size controller's
		/// dimensions are used once Start has added it.
		/// </summary>
		static public void GetRenderTargetDimensions(out int width, out int height)
		{
			width=1600;
			height=900;
			if(globalPlatform!=null)
			{
				globalPlatform.Platform_GetRenderTargetDimensions(out width, out height);
			}
		}
		
		static public void DisplayAchievements()
		{
			if(globalPlatform!=null)
			{
				globalPlatform.Platform_DisplayAchievements();
			}
		}
		
		static public void ShowUserInfo(LeaderboardEntry entry)
		{
			if(globalPlatform!=null)
			{
				globalPlatform.Platform_ShowUserInfo(entry);
			}
		}
		
		/// <summary>
		/// Applies the stored graphics settings to render size and quality preset through
		/// Platform_UpdateGraphicalQuality.
		/// </summary>
		static public void UpdateGraphicalQuality()
		{
			if(globalPlatform!=null)
			{
				globalPlatform.Platform_UpdateGraphicalQuality();
			}
		}

		#region "Menu ControllerStreaming"
		
		bool controllerDialogMenuActive=false;
		
		/// <summary>
		/// Without Settings nothing happens and the active flag stays false, so
		/// HandlePlayerRequirements tries again on its next call.
		/// </summary>
		public void StartControllerDialog()
		{
            Settings settings = Settings.Get();
			
			if(settings!=null)
			{
                if (settings.menuSettings.aquireControllerMenu != null)
                {
					// If we are in the middle of a game and get this menu, then forcibly run the 
					// pause menu to cover this menu
					var track=GameTrack.Get();
					if(track && settings.menuSettings.pauseMenu && track.IsPlaying() && currentPhase==GamePhase.trackPlaying)
					{
						Menu.BaseMenu.StartNewMenu(settings.menuSettings.pauseMenu);
					}
					
                    Menu.BaseMenu.StartNewMenu(settings.menuSettings.aquireControllerMenu);
                }

				Platform_StartControllerDialog();
				// Stops HandlePlayerRequirements from reopening the dialog until
				// UpdateControllerDialog or an unplug clears this flag.
				controllerDialogMenuActive=true;
			}
			//	else it will be created on the menu load, all after the loading screen completes
			
		}
		
		/// <summary>
		/// Does nothing before Start has created dlcSecrets.
		/// </summary>
		static public void AddDLCSecret(int trackID, int secretID)
		{
			if(globalPlatform!=null)
			{
				if(globalPlatform.dlcSecrets!=null)
				{
					globalPlatform.dlcSecrets.AddSecretEntry(trackID, secretID, false);
				}
			}
		}
		
		
		/// <summary>
		/// Returns true once a controller has been created from input and assigned.
		/// </summary>
		public bool UpdateControllerDialog()
		{
			return(Platform_UpdateControllerDialog());
		}

		#endregion Menu stateless controller mixing

		#region "Pad/Mouse disconnect"
        public void ControllerUnplugged()
        {
            Debug.Log("ControllerUnplugged()");
            Platform_ControllerUnplugged();
        }
		#endregion Pad/Mouse disconnect

		#region "No User Handling"
		bool userDialogMenuActive=false;
		bool userMustLogInMenuActive=false;
		
		/// <summary>
		/// If the player still has no user, the user menu opens and userDialogMenuActive blocks
		/// repeats; otherwise the save for that user starts loading, as in DetermineUser.
		/// </summary>
		public void StartAccountPickerDialog()
		{
			Platform_GetUserFromController();
			if(defaultPlayer.IsValidUser()==false)
			{
				var settings=Settings.Get();
				if(settings!=null)
				{
					if(settings.menuSettings.aquireUserMenu!=null)
					{
						Menu.BaseMenu.StartNewMenu(settings.menuSettings.aquireUserMenu);
					}
					Platform_StartAccountPickerDialog();
					userDialogMenuActive=true;
				}
			}
			else
			{
				SaveGameInfo.OnLoadComplete del=OnLoadComplete;
				SaveGameInfo.Load(trackDatabase, del);
				if (UsersChanged()) {
					ReturnToMainMenu();
				}
			}
		}
		
		/// <summary>
		/// Load callback; storing the save makes IsReady true and enables every save-backed query.
		/// The user id argument is not used.
		/// </summary>
		static private void OnLoadComplete(int UserID, SaveGameInfo saveGame)
		{
			if(globalPlatform!=null)
			{
				globalPlatform.saveGameInfo=saveGame;
			}
		}
		
		/// <summary>
		/// Compares against the recorded user before recording the current one, so the order of
		/// these two calls matters; on this platform Platform_UserChanged always answers false.
		/// </summary>
		static public bool UsersChanged()
		{
			var changed=Platform_UserChanged();
			Platform_RecordLastUser();
			if(changed)
			{
				Debug.LogError("USER CHANGE DETECTED...");
			}
			return(changed);
		}
		
		#endregion User Handling

		#region "Secrets"
		// various secret-detection game overrides...
		
		bool secretsFoundInLastTrack=false;
		/// <summary>
		/// Per-attempt flag that Start also clears; read through HaveSecretsBeenFoundThisAttempt.
		/// </summary>
		static public void ClearSecretsFoundFlag()
		{
			if(globalPlatform!=null)
			{
				globalPlatform.secretsFoundInLastTrack=false;
			}
		}
		static public void SetSecretsFoundFlag()
		{
			if(globalPlatform!=null)
			{
				globalPlatform.secretsFoundInLastTrack=true;
			}
		}
		static public bool HaveSecretsBeenFoundThisAttempt()
		{
			var yay=false;
			if(globalPlatform!=null)
			{
				yay=globalPlatform.secretsFoundInLastTrack;
			}
			return(yay);
		}
		
		/// <summary>
		/// Order matters: the score is stored in the save first, then the completion event starts
		/// the leaderboard upload and track achievement (skipped on chillout), and only then are
		/// the totals read back, so the new stars count toward the star achievements.
		/// </summary>
		static public void UpdateScore(int score, int ribbonAccuracy, int stars)
		{
			if(globalPlatform!=null && globalPlatform.saveGameInfo!=null)
			{
				globalPlatform.saveGameInfo.UpdateScore(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name, globalPlatform.currentDifficulty, score, stars);
			}
			EVENT_TrackCompleted(score, ribbonAccuracy, stars);
			
			// ready to update star and secret totals
			if(globalPlatform != null && globalPlatform.saveGameInfo!=null) {
				var starsNormal=globalPlatform.saveGameInfo.GetTotalStarsForDifficulty(GameDifficulty.normalDifficulty);
				var starsAdvanced=globalPlatform.saveGameInfo.GetTotalStarsForDifficulty(GameDifficulty.advancedDifficulty);
				var starsMaster=globalPlatform.saveGameInfo.GetTotalStarsForDifficulty(GameDifficulty.masterDifficulty);
				// Base secrets are capped at 100 by GetTotalSecretsFound before the DLC count is
				// added.
				int secrets=GetTotalSecretsFound()+GetTotalDLCSecretsFound();
				
				EVENT_UpdateStarAndSecretTotals(starsNormal, starsAdvanced, starsMaster, secrets);
			}
		}
		/// <summary>
		/// Percentage of normal-difficulty tracks that have a score, rounded; 7 of 16 tracks gives
		/// 43.75, reported as 44. With no tracks or no save it stays 0.
		/// </summary>
		static public float GetGameProgress()
		{
			float progress=0f;
			
			if(globalPlatform != null && globalPlatform.saveGameInfo!=null) {
				var baseTracksTotal=globalPlatform.saveGameInfo.normalDifficulty.GetNumTracks();

				var baseTracksWithScore=globalPlatform.saveGameInfo.normalDifficulty.CountTracksWithScores();
				// check the data per track
				if(baseTracksTotal>0)
				{
					progress=Mathf.Round(((float)(baseTracksWithScore*100))/(float)baseTracksTotal);
				}
			}
			return(progress);
		}
		
		static public int GetTrackBestScore(int trackID, GameDifficulty difficulty)
		{
			int bestScore=0;
			if(globalPlatform!=null && globalPlatform.saveGameInfo!=null)
			{
				bestScore=globalPlatform.saveGameInfo.GetTrackBestScore(difficulty, trackID);
			}
			return(bestScore);
		}
		static public int GetTrackBestStars(int trackID, GameDifficulty difficulty)
		{
			int bestStars=0;
			if(globalPlatform!=null && globalPlatform.saveGameInfo!=null)
			{
				bestStars=globalPlatform.saveGameInfo.GetTrackBestStars(difficulty, trackID);
			}
			return(bestStars);
		}
		
		static public int GetTotalStarsForDifficulty(GameDifficulty difficulty)
		{
			int stars=0;
			if(globalPlatform!=null && globalPlatform.saveGameInfo!=null)
			{
				stars=globalPlatform.saveGameInfo.GetTotalStarsForDifficulty(difficulty);
			}
			return(stars);
		}
		
		static public int GetSecretsFound(int trackID)
		{
			int secrets=0;
			if(globalPlatform!=null && globalPlatform.saveGameInfo!=null)
			{
				secrets=globalPlatform.saveGameInfo.GetTotalSecretsFound(trackID);
			}
			return(secrets);
		}		
		
		static public int GetDLCSecretsFound(int trackID)
		{
			int secrets=0;
			if(globalPlatform!=null && globalPlatform.dlcSecrets!=null)
			{
				secrets=globalPlatform.dlcSecrets.NumSecretsDiscovered(trackID);
			}
			return(secrets);
		}
		
		static public void SecretFound(TrackDatabase.TrackSecret theSecret)
		{
			if(globalPlatform!=null && globalPlatform.saveGameInfo!=null)
			{
				globalPlatform.saveGameInfo.SecretFound(theSecret);
			}
		}
		
		static public void DLCSecretFound(int trackID, int secretID)
		{
			if(globalPlatform!=null && globalPlatform.dlcSecrets!=null)
			{
				globalPlatform.dlcSecrets.SecretFound(trackID, secretID);
			}
		}
		
		static public int GetTotalSecrets(int trackID)
		{
			int totalSecrets=0;
			
			if(globalPlatform != null)
			{
				if(globalPlatform.trackDatabase!=null)
				{
					totalSecrets=globalPlatform.trackDatabase.GetTotalSecrets(trackID);
				}
			}
			return(totalSecrets);
		}
		
		static public int GetTotalDLCSecrets(int trackID)
		{
			int totalSecrets=0;
			
			if(globalPlatform!=null && globalPlatform.dlcSecrets!=null)
			{
					totalSecrets=globalPlatform.dlcSecrets.TotalSecrets(trackID);
			}
			return(totalSecrets);
		}
		
		static public int GetTotalSecrets()
		{
			int totalSecrets=0;
			
			if(globalPlatform != null)
			{
				if(globalPlatform.trackDatabase!=null)
				{
					totalSecrets=globalPlatform.trackDatabase.GetTotalSecrets();
				}
			}
			return(totalSecrets);
		}
		
		static public int GetTotalDLCSecrets()
		{
			int totalSecrets=0;
			
			if(globalPlatform!=null && globalPlatform.dlcSecrets!=null)
			{
					totalSecrets=globalPlatform.dlcSecrets.TotalSecrets();
			}
			return(totalSecrets);
		}
		
		static public int GetTotalSecretsFound()
		{
			int numSecrets=0;
			if(globalPlatform != null && globalPlatform.saveGameInfo!=null)
			{
				// Capped at 100 even when the save reports more.
				numSecrets=Mathf.Min(100, globalPlatform.saveGameInfo.GetTotalSecretsFound());
			}
			
			return(numSecrets);
		}
		
		static public int GetTotalDLCSecretsFound()
		{
			int numSecrets=0;
			
			if(globalPlatform!=null && globalPlatform.dlcSecrets!=null)
			{
					numSecrets=globalPlatform.dlcSecrets.NumSecretsDiscovered();
			}
			return(numSecrets);
		}
		
		#endregion Secrets
		
		#region "Demo MOD"
		
        static public string GetDemoUsername()
        {
            var name = "demouser";
			if(globalPlatform!=null)
			{
				if(globalPlatform.trackDatabase!=null)
				{
					name=globalPlatform.trackDatabase.GetDemoUsername();
				}
			}
			return(name);
        }			
		
		// returns the master track list size for current store compiled version
		static public int GetTotalBaseTracks()
		{
			int total=0;
			if(globalPlatform!=null && globalPlatform.trackDatabase!=null)
			{
				total=globalPlatform.trackDatabase.GetTotalBaseTracks();
			}
			return(total);
		}

		// returns the master API DLC track list size for current store compiled version
		static public int GetTotalDLCTracks()
		{
			int total=0;
			if(globalPlatform!=null && globalPlatform.trackDatabase!=null)
			{
				total=globalPlatform.trackDatabase.GetTotalDLCTracks();
			}
			return(total);
		}
		
		static public int GetTotalAllTracks()
		{
			int total=0;
			if(globalPlatform!=null && globalPlatform.trackDatabase!=null)
			{
				total=globalPlatform.trackDatabase.GetTotalAllTracks();
			}
			return(total);
		}
		
		// if we have save game info, what is the difficulty rating of this specific race...
		static public GameDifficulty GetCurrentDifficulty()
		{
			GameDifficulty currentDifficulty=GameDifficulty.normalDifficulty;
			// Tutorial phases always report normal difficulty, whatever is selected.
			if(globalPlatform && globalPlatform.currentPhase != GamePhase.tutorial_inPlay
							&& globalPlatform.currentPhase != GamePhase.tutorial_introVideo
							&& globalPlatform.currentPhase != GamePhase.tutorial_pause
							&& globalPlatform.currentPhase != GamePhase.tutorial_results
							&& globalPlatform.currentPhase != GamePhase.tutorial_waitingToStart)
			{
				currentDifficulty = globalPlatform.currentDifficulty;
			}
			return(currentDifficulty);
		}
		static public void SetCurrentDifficulty(GameDifficulty difficulty)
		{
			if(globalPlatform)
			{
				globalPlatform.currentDifficulty=difficulty;
			}
		}
		
		static public GamePhase GetMenuPhase()
		{
			GamePhase phase=GamePhase.mainMenu;
			if(globalPlatform)
			{
				phase=globalPlatform.menuPhase;
			}
			return(phase);
		}
		static public void SetMenuPhase(GamePhase phase)
		{
			if(globalPlatform)
			{
				globalPlatform.menuPhase=phase;
			}
		}
		static public GamePhase GetCurrentPhase()
		{
			GamePhase phase=GamePhase.loadingScreen;
			if(globalPlatform)
			{
				phase=globalPlatform.currentPhase;
			}
			return(phase);
		}
		/// <summary>
		/// Every phase change clears the return-to-menu request.
		/// </summary>
		static public void SetCurrentPhase(GamePhase phase)
		{
			returnToMainMenuRequested=false;
			if(globalPlatform)
			{
				globalPlatform.currentPhase=phase;
			}
		}
		
		static public string GetLeaderboardFilterString(Leaderboard.Filter filter)
		{
			// Any filter other than the enum's default value is labelled as friends.
			return(string.Format("{0}: {1}", GetTranslation("IDS_FILTER"), filter!=default(Leaderboard.Filter) ? GetTranslation("IDS_FRIENDS") : GetTranslation("IDS_GLOBAL")));
		}
		
		static public string GetCurrentDifficultyName()
		{
			var diffStr=GetTranslation("IDS_NORMAL");
            GameDifficulty diff=GameDifficulty.normalDifficulty;
            if(globalPlatform)
            {
            diff=globalPlatform.currentDifficulty;
            }
            // Advanced maps to the IDS_HARD string and chillout to IDS_EASY; an unlisted value
            // keeps the normal name.
            switch(diff)
            {
            case GameDifficulty.normalDifficulty:
                diffStr=GetTranslation("IDS_NORMAL");
                break;
            case GameDifficulty.advancedDifficulty:
                diffStr=GetTranslation("IDS_HARD");
                break;
            case GameDifficulty.masterDifficulty:
                diffStr=GetTranslation("IDS_MASTER");
                break;
            case GameDifficulty.chilloutDifficulty:
                diffStr=GetTranslation("IDS_EASY");
                break;
            }
            return(diffStr);
		}

		
		static public int GetTrackNumAttempts(int trackID, GameDifficulty difficulty)
		{
			var attempts=0;
            if(globalPlatform!=null && globalPlatform.saveGameInfo!=null)
            {
            	attempts=globalPlatform.saveGameInfo.GetTrackNumAttempts(trackID, difficulty);
            }      
            return(attempts);
		}
		
		static public int GetTrackRequiredStars(int trackID, GameDifficulty difficulty)
		{
			var stars=0;
            if(globalPlatform!=null && globalPlatform.trackDatabase)
            {
            	stars=globalPlatform.trackDatabase.GetStarsRequirement(trackID, difficulty);
            }      
            return(stars);
		}
		
		/// <summary>
		/// Demo builds lock whatever the database marks as not in the demo. Otherwise a track is
		/// locked when the player's star total at that difficulty is below its requirement, for
		/// example 18 stars against 20; with no save loaded nothing is locked.
		/// </summary>
		static public bool IsTrackLocked(int trackID, GameDifficulty difficulty)
		{
			var locked=false;
			
			if(globalPlatform!=null && globalPlatform.trackDatabase!=null)
			{
				if(IsDemoMode())
				{
					// defined by the database
					locked=(globalPlatform.trackDatabase.GetTrackAvailableForDemo(trackID)==false);
				}
				else
				{
				    if (globalPlatform.saveGameInfo != null)
				    {
                		var entryStarsRequirement=globalPlatform.trackDatabase.GetStarsRequirement(trackID, difficulty);
				        var playerTotalStars = globalPlatform.saveGameInfo.GetTotalStarsForDifficulty(difficulty);
    					locked = (playerTotalStars < entryStarsRequirement);
					}
				}
            }      
            return(locked);
		}
		
		static public bool IsTrackOwned(int trackID)
		{
			// only applies to dlc stuff
			var owned=true;
            // Base tracks count as owned and other tracks as not owned; without a platform or
            // database every track counts as owned.
            if(globalPlatform!=null && globalPlatform.trackDatabase!=null)
            {
                owned=globalPlatform.trackDatabase.IsBaseTrack(trackID);
                if(owned==false)
                {
                    if (dlcManager != null)
                    {
                        dlcManager.GetPackFromTrackID(trackID);
                    }
                }
            }
            return(owned);
		}
		
		static public bool IsTrackAvailableForDemo(int trackID)
		{
			// if not we check to see if its master list is included in the game
			var demo=false;
            if(globalPlatform!=null && globalPlatform.trackDatabase!=null)
            {
            	demo=globalPlatform.trackDatabase.GetTrackAvailableForDemo(trackID);
            }      
			return(demo);
		}
		
		static public bool IsTrackDatabaseLoaded()
		{
			return(globalPlatform!=null && globalPlatform.trackDatabase!=null);
		}
		
		static public bool IsDemoMode()
		{
			var isDemo=false;
            if(globalPlatform!=null && globalPlatform.trackDatabase!=null)
            {
            	isDemo=globalPlatform.trackDatabase.IsDemoMode();
            }      
			return(isDemo);
		}
		
		static public bool IsChineseSKU()
		{
			var isChina=false;
            if(globalPlatform!=null && globalPlatform.trackDatabase!=null)
            {
            	isChina=globalPlatform.trackDatabase.IsChineseSKU();
            }      
			return(isChina);
		}
		
		#endregion
		
		#region DebugMenu
		
		// Reset controller impulses
		static public void ResetControllers()
		{
			if (globalPlatform != null && globalPlatform.defaultPlayer != null && globalPlatform.defaultPlayer.playerController != null)
			{
				globalPlatform.defaultPlayer.playerController.Reset();
			}
		}
		
		/// <summary>
		/// Returns the assigned controller when it is valid; otherwise a default controller built
		/// on the platform's GameObject, which is not stored in the player.
		/// </summary>
		static public Controller GetPlayer1Controller()
		{
			Controller ctrl = null;
			if (globalPlatform && globalPlatform.defaultPlayer != null && globalPlatform.defaultPlayer.IsValidController())
			{
				ctrl=globalPlatform.defaultPlayer.playerController;
			}
			else if (globalPlatform != null)
			{
				// create new default controller
				ctrl=Controller.GetDefaultController(globalPlatform.gameObject);
			}
			return (ctrl);
		}
		
		/// <summary>
		/// Fills a missing user from the default one and starts loading its save, so a caller can
		/// get a user back before that save has arrived.
		/// </summary>
		static public User GetPlayer1User()
		{
			User user=null;
			if (globalPlatform && globalPlatform.defaultPlayer != null)
			{
				// inform the platform to re-establish this player if neccessary
				if(globalPlatform.defaultPlayer.IsValidUser()==false)
				{
					globalPlatform.defaultPlayer.playerUser=User.GetDefaultUserIfPresent();
					if (globalPlatform.defaultPlayer.playerUser != null)
					{
						SaveGameInfo.OnLoadComplete del=OnLoadComplete;
						SaveGameInfo.Load(globalPlatform.trackDatabase, del);
						// if this is called not in a phase 0 state (e.g. we're not on the main menu),
						// reset the game scene to the menu, since we must be loading the lowest priority
						// profile on the game platform
						if(UsersChanged())
						{
							ReturnToMainMenu();
						}
					}
				}
				user=globalPlatform.defaultPlayer.playerUser;
			}
			return (user);
		}

		// we can set a static var to say we want to return to the menu, then continue as normal,
		// as part of which the track json is checked, so there is a special case to check for return-to-menu
		static public void ReturnToMainMenu()
        {
			// Does nothing without Settings, or without a LoadingScreen under the controller
			// menu's root. Otherwise it clears all menus, resumes any paused track, shows the
			// loading screen, enters the loading phase, starts loading the front-end scene
			// asynchronously and hands that operation to the loading screen.
			UnityEngine.AsyncOperation loadingOperation = null;

			var set=Settings.Get();
			if(set)
			{
				// the act we're loading the front end, so pause and return flags are dependent on unity getting to grips with it.
				returnToMainMenuRequested=true;
				Menu.BaseMenu.MENU_RemoveAll();

				// ensure this isn't paused between switches...
				var track=GameTrack.Get();
				if(track!=null)
				{
					track.ResumeTrack(true);
				}
					
				// drop down to lowest common controller and menu, as a failsafe (we're switching to a menu first thing,
				// but for all intents and purposes this is a scene reload).
				var menu=set.menuSettings.aquireControllerMenu;
				if(menu)
				{
					var loadMenu=menu.gameObject.transform.root;
					if(loadMenu)
					{
						// Inactive objects are searched too, since the loading screen is switched
						// on just afterwards.
						var loadingScreen=loadMenu.GetComponentsInChildren<LoadingScreen>(true);
						if(loadingScreen!=null && loadingScreen.Length>0)
						{
							loadingScreen[0].gameObject.SetActive(true);
							SetCurrentPhase(GamePhase.loadingScreen);
							loadingOperation=UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(Platform.GetFrontendSceneName());
							// unpause anything paused during the load
							UnfreezeGame();
							// While the async load is happening, this whole thing can be interrupted if the user
							// logs out of the platform. Logging in again will change the profiles,
							// so this should not be an issue.
							loadingScreen[0].Initialise(loadingOperation);
						}
					}
				}
			}
        }
        static public string GetFrontendSceneName()
        {
			// Used when no database is loaded; otherwise the database names the front end.
			var frontend="Aaero_FrontEndMenu";
			if(globalPlatform!=null && globalPlatform.trackDatabase!=
			null)
			{
				frontend = globalPlatform.trackDatabase.GetFrontEndSceneName();
			}
			return(frontend);
        }
        static public bool IsSceneATrack()
        {
        	var yay=false;
			if(globalPlatform!=null && globalPlatform.trackDatabase!=null)
			{
					yay=globalPlatform.trackDatabase.IsSceneATrack(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
			}
            return(yay);
        }
        static public void AddDLCTrack(TrackDatabase.TrackEntry newEntry)
        {
			if(globalPlatform!=null && globalPlatform.trackDatabase!=null)
			{
					globalPlatform.trackDatabase.AddDLCTrack(newEntry);
			}
        }
        static public bool IsSceneTutorial()
        {
        	var yay=false;
        	var sceneName=UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
           	// Takes at most four characters, so names shorter than four are compared whole and
           	// never match.
           	var tutorial = sceneName.Substring(0, Mathf.Min(sceneName.Length, 4));
            
            if (tutorial == "T000")
            {
                yay = true;
            }
            return(yay);
        }
        
        static public string GetCurrentTrackName()
        {
            var trackName="unknown";
			if(globalPlatform!=null && globalPlatform.trackDatabase!=null)
			{
					trackName=globalPlatform.trackDatabase.GetTrackName(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
			}
			return(trackName);
        }
        
        /// <summary>
        /// GetCurrentTrackID returns 0 without a database, so this is then false.
        /// </summary>
        static public bool IsCurrentTrackDLC()
        {
            var curTrackId = 0;
            curTrackId = GetCurrentTrackID();
            return (curTrackId > 15);
        }
        static public int GetCurrentTrackID()
        {
			int trackID=0;
			if(globalPlatform!=null && globalPlatform.trackDatabase!=null)
			{
						trackID=globalPlatform.trackDatabase.GetTrackIDFromSceneName(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
			}
            return (trackID);
        }
        static public string GetCurrentArtistName()
        {
            var artistName="unknown";
			if(globalPlatform!=null && globalPlatform.trackDatabase!=null)
			{
					artistName=globalPlatform.trackDatabase.GetTrackArtist(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
			}
			return(artistName);
        }
        
        static public void EnsureSoundIsPlaying()
        {
			// we don't want to change the audio outside of the valid app run mode...
			// we might be playing a trailer movie in suspend, for example
        	if(Platform.LifeCycleStage!=Lifecycle.LifecycleStage.constrained && Platform.LifeCycleStage!=Lifecycle.LifecycleStage.suspended)
        	{
        		if(Platform.GetCurrentMasterVolume()<Platform.GetDesiredVolume())
        		{
			        Platform.FadeAudioUp(1.0f);
			    }
			}
        }
        /// <summary>
        /// Reports fullscreen when no lifecycle exists yet.
        /// </summary>
        static public Lifecycle.LifecycleStage LifeCycleStage {
        	get{
        		var stage=Lifecycle.LifecycleStage.fullscreen;
        		if(globalPlatform!=null && globalPlatform.appLifecycle!=null)
        		{
        			stage=globalPlatform.appLifecycle.CurrentStage;
        		}
        		return(stage);
        	}
        }
        
        /// <summary>
        /// Settings give the default render size; a camera named Main_Camera with a target texture
        /// overrides it with the texture's size, and that camera is also cached for SceneCamera.
        /// </summary>
        static public void UpdateScalingParams()
        {
            renderWidth = Settings.GetRenderWidth();
            renderHeight = Settings.GetRenderHeight();
            
			var mainCameraObj=GameObject.Find("Main_Camera");
			if(mainCameraObj)
			{
				mainCam=mainCameraObj.GetComponent<Camera>();
				if(mainCam!=null && mainCam.targetTexture!=null)
				{
					renderWidth=mainCam.targetTexture.width;
					renderHeight=mainCam.targetTexture.height;
				}
			}
        }
        
        #endregion DebugMenu
        
        #region Shadow Volume
        
        bool shadowVolumeSet=false;
        static public bool IsShadowVolumeSet()
        {
			bool yay=false;
			if(globalPlatform!=null)
			{
				yay=globalPlatform.shadowVolumeSet;
			}
	    	return(yay);
        }
        
		static public void SetShadowVolume(int vol)
		{
			if(globalPlatform!=null)
			{
				globalPlatform.shadowVolume=vol;
				globalPlatform.shadowVolumeSet=true;
			}
		}
		
		/// <summary>
		/// Returns the desired level until SetShadowVolume has been called on a live instance.
		/// </summary>
		static public int GetShadowVolume()
		{
			int vol=desiredVolumeLevel;
			if(globalPlatform!=null && globalPlatform.shadowVolumeSet)
			{
				vol=globalPlatform.shadowVolume;
			}
			return(vol);
		}
		
        int shadowVolume=8;
        #endregion Shadow Volume

		#region "SteamSpecific"
		
		// store page opened in the overlay
		private const uint kStorePageAppID=0u;
		
		#region "Achievements"
		
		/// <summary>
		/// Member names are sent to Steam as achievement API names through ToString, so renaming a
		/// member changes the achievement it sets.
		/// </summary>
		private enum Achievements
		{
			A_INVALID = 0,
			A_CREDITS = 1,
			A_TRACK_FAILED = 2,
			A_ALL_STARS = 3,

			A_KILL_WORM = 4,
			A_KILL_SPIDER = 5,
			A_KILL_SQUID = 6,

			A_25_SECRETS = 7,
			A_50_SECRETS = 8,
			A_100_SECRETS = 9,

			A_25_NORMAL_STARS=10,
			A_50_NORMAL_STARS=11,
			A_70_NORMAL_STARS=12,
			A_75_NORMAL_STARS=13,
			A_90_NORMAL_STARS=14,
			
			A_25_ADVANCED_STARS=15,
			A_50_ADVANCED_STARS=16,
			A_70_ADVANCED_STARS=17,
			A_75_ADVANCED_STARS=18,
			A_90_ADVANCED_STARS=19,
			
			A_25_MASTER_STARS=20,
			A_50_MASTER_STARS=21,
			A_70_MASTER_STARS=22,
			A_75_MASTER_STARS=23,
			A_90_MASTER_STARS=24,
		}
		
		/// <summary>
		/// Sets the achievement and flags the stats for storing on the next Platform_Update;
		/// nothing happens while Steam is not initialised.
		/// </summary>
		private void SteamAchievement(string achiev)
		{
			if (SteamManager.Initialized) {
				SteamUserStats.SetAchievement(achiev);
				m_bStatsNeedStoring=true;
			}
		}
		private void SteamAchievement(Achievements achiev)
		{
			// A_INVALID is logged and skipped instead of being sent.
			if(achiev!=Achievements.A_INVALID)
			{
				SteamAchievement(achiev.ToString());
			}	
			else
			{
				Debug.Log("INVALID ACHIEVEMENT IGNORED!");
			}
		}
		
		#endregion
		
		private bool m_bStatsNeedStoring;
		
		private void Platform_Awake()
		{
			platformName="PC";
			if (!SteamManager.Initialized) {
				this.gameObject.AddComponent<SteamManager>();
			}
		}
		
		private DynamicRenderSize dynamicRenderSizeController;
		
		/// <summary>
		/// Hides the cursor, adds the render size controller once, and creates the DLC manager and
		/// scans for DLC only when Steam is initialised, so without Steam every DLC wrapper returns
		/// its default.
		/// </summary>
		private void Platform_Start()
		{
			// always hide cursor, never show it.
			Cursor.visible=false;
			
			if(dynamicRenderSizeController==null)
			{
				dynamicRenderSizeController=this.gameObject.AddComponent<DynamicRenderSize>();
			}
			
			if (SteamManager.Initialized)
			{
				dlcManager=new DLCManager();
				ScanForTrackDLC();
				ScanForShipDLC();
			}
		}

		/// <summary>
		/// Stats are stored at most once per frame while flagged; the flag clears when StoreStats
		/// returns true and otherwise stays set, so the store is tried again on the next frame.
		/// </summary>
		private void Platform_Update()
		{
			if (SteamManager.Initialized)
			{
				SteamAPI.RunCallbacks();
				if (m_bStatsNeedStoring)
				{
					bool bNeedsToGoAgain = SteamUserStats.StoreStats();
					m_bStatsNeedStoring=!bNeedsToGoAgain;
				}
			}

			if(defaultPlayer.playerController!=null)
			{
				defaultPlayer.playerController.Platform_Update();
			}
		}

		/// <summary>
		/// Outside the editor the process is killed at once, skipping Unity's normal shutdown; in
		/// the editor nothing happens.
		/// </summary>
		static public void Platform_Quit()
		{
            if (!Application.isEditor)
            {
				System.Diagnostics.Process.GetCurrentProcess().Kill();
			}
		}

		// is this track available
		static public bool Platform_IsTrackInstalled(int trackID)
		{
			return (true);
		}

        public void Platform_RetestAgeRestriction()
        {
        }
        
        public void Platform_RetestPatchRestriction()
        {
        }
		
		/// <summary>
		/// The minor version is padded to two digits: major 1 and minor 5 give "Version: 1.05".
		/// </summary>
		static private string Platform_GetVersionString()
        {
			var str="Version: ???";
			if(globalPlatform!=null && globalPlatform.trackDatabase!=null)
			{
				str=string.Format("Version: {0}.{1}", globalPlatform.trackDatabase.versionMajor, globalPlatform.trackDatabase.versionMinor.ToString("00") );
			}
			return(str);
        }

        private void Platform_GetUserFromController()
        {
        }

        static public bool Platform_UserChanged()
        {
            return (false);
        }

		static public void Platform_RecordLastUser()
        {
        }

		private void Platform_InvalidateControllerIfRequired()
		{
			// The device is cleared before the reference is dropped; the controller reference ends
			// up null in every case.
			if (defaultPlayer != null && defaultPlayer.playerController != null)
			{
				defaultPlayer.playerController.ClearDevice();
			}
			defaultPlayer.playerController = null;
		}

		private void Platform_StartControllerDialog()
		{
		}

		/// <summary>
		/// Only when a controller was assigned is it dropped and the dialog flags reset, which lets
		/// HandlePlayerRequirements start the controller dialog again.
		/// </summary>
		private void Platform_ControllerUnplugged()
        {
			Debug.Log("Platform_ControllerUnplugged()");
			if(defaultPlayer.playerController!=null)
			{
				defaultPlayer.playerController=null;
       			controllerDialogMenuActive=false;
				userDialogMenuActive=false;
			}
        }

		private bool Platform_UpdateControllerDialog()
		{
			bool res=false;

            // Polled while the dialog is up; the first controller made from input is reset,
            // assigned to the player and ends the dialog.
            Controller ctrl=Controller.CreateFromInput();
			if (ctrl != null)
			{
				ctrl.Reset();
      			defaultPlayer.playerController=ctrl;
				controllerDialogMenuActive=false;
				res=true;
			}
			return res;
		}

        private void Platform_StartAccountPickerDialog()
        {
			Debug.Log("PC Account picker starting here...");
        }

        private void Platform_UserLoggedOut()
        {
			Debug.Log("Platform_UserLoggedOut()");
			if(defaultPlayer.playerUser!=null)
			{
				Debug.Log("valid playerUser.. so");
				defaultPlayer.playerUser=null;
				Debug.Log("Now set to null");
				controllerDialogMenuActive=false;
				userDialogMenuActive=false;
			}
        }

        private bool Platform_UpdateAccountPickerDialog()
        {
            var res = false;

            // User.Create decides whether a user is available; any non-null user is taken and ends
            // the dialog.
            User user = User.Create();
            if (user != null)
            {
                defaultPlayer.playerUser = user;
                userDialogMenuActive = false;
                res = true;
            }
            return (res);
        }
        
        /// <summary>
        /// Completion of FindLeaderboard: keeps the leaderboard handle and uploads the score values
        /// stored earlier by Platform_TrackCompleted.
        /// </summary>
        private void OnLeaderboardFindResult(LeaderboardFindResult_t pCallback, bool failure)
		{
			s_currentLeaderboard = pCallback.m_hSteamLeaderboard;
			SetSteamScore(i_score, i_stars, i_accuracy);
		}
		
		static private CallResult<LeaderboardFindResult_t> m_findResult = new CallResult<LeaderboardFindResult_t>();
		
		private bool DEBUG_Trophy_QueueAward(int id)
		{
			return(true);
		}
		
		static private void OnLeaderboardUploadResult(LeaderboardScoreUploaded_t pCallback, bool failure)
		{
		}
		static private CallResult<LeaderboardScoreUploaded_t> m_uploadResult = new CallResult<LeaderboardScoreUploaded_t>();
		
		private int i_score = 0;
		private int i_stars = 0;
		private int i_accuracy = 0;
		
		/// <summary>
		/// Uploads the score with two detail values, stars clamped to 0..5 and accuracy to 0..100;
		/// the KeepBest method keeps the player's better entry.
		/// </summary>
		private void SetSteamScore (int score, int stars, int accuracy)
		{
			int[] details = new int[2];
			details[0]=Mathf.Clamp(stars, 0, 5);
			details[1]=Mathf.Clamp(accuracy, 0, 100);
			SteamAPICall_t hSteamAPICall = SteamUserStats.UploadLeaderboardScore(s_currentLeaderboard, k_leaderboardMethod, score, details, details.Length);
			m_uploadResult.Set(hSteamAPICall, OnLeaderboardUploadResult);
		}

		const ELeaderboardUploadScoreMethod k_leaderboardMethod=ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest;    
		static private SteamLeaderboard_t s_currentLeaderboard;
	    private string s_leaderboardName="LB_BASS_CANNON_N";

		/// <summary>
		/// Chillout runs post nothing. Otherwise the values are kept in fields because the upload
		/// happens later, in the find callback, and the track achievement is named from the id and
		/// difficulty, so track 3 on advanced gives A_TRACK_3_A.
		/// </summary>
		private void Platform_TrackCompleted(int score, int ribbonPercentage, int stars)
		{
			if (GetCurrentDifficulty() != GameDifficulty.chilloutDifficulty)
			{
				s_leaderboardName=Leaderboard.SteamLeaderboardID(GetCurrentTrackID(), GetCurrentDifficulty());
	
				i_score = score;
				i_stars = stars;
				i_accuracy = ribbonPercentage;
				// find the leaderboard
				SteamAPICall_t hSteamAPICall = SteamUserStats.FindLeaderboard(s_leaderboardName);
				m_findResult.Set(hSteamAPICall, OnLeaderboardFindResult);

			    var diff = "";
				
			    // achiev on completion
			    var track="";
			    track=""+GetCurrentTrackID();
			
			    switch(GetCurrentDifficulty())
			    {
			    case GameDifficulty.normalDifficulty:
			        diff="_N";
			        break;
			    case GameDifficulty.advancedDifficulty:
			        diff="_A";
			        break;
			    case GameDifficulty.masterDifficulty:
			        diff="_M";
			        break;
			    default:
			        diff="_INVALID";
			        break;
			    }
			    
				SteamAchievement("A_TRACK_"+track+diff);
			}
		}
		
		private void Platform_TrackFailed()
		{
            SteamAchievement(Achievements.A_TRACK_FAILED);
		}
		
		private void Platform_BossDefeated(string bossName)
		{
			if(bossName=="Worm")
			{
	            SteamAchievement(Achievements.A_KILL_WORM);
			}
			else if(bossName=="Spider")
			{
            	SteamAchievement(Achievements.A_KILL_SPIDER);
			}
			else if(bossName=="Squid")
			{
            	SteamAchievement(Achievements.A_KILL_SQUID);
			}
		}
		
		/// <summary>
		/// Every threshold reached is awarded, not only the highest: 72 normal stars set
		/// A_25_NORMAL_STARS, A_50_NORMAL_STARS and A_70_NORMAL_STARS. The string overload is used,
		/// so thresholds without an enum member are still sent.
		/// </summary>
		void AwardStarsIfRequired(int starTotal, GameDifficulty diff)
		{
			var starRewards=new int[]{25, 50, 70, 75, 90, 105, 120, 135};
			string badge="A_INVALID";
			
			for(int star=0; star<starRewards.Length; star++)
			{
				if(starTotal>=starRewards[star])
				{
					switch(diff)
					{
					case GameDifficulty.normalDifficulty:
			            badge="A_"+starRewards[star]+"_NORMAL_STARS";
						break;
					case GameDifficulty.advancedDifficulty:
			            badge="A_"+starRewards[star]+"_ADVANCED_STARS";
						break;
					case GameDifficulty.masterDifficulty:
			            badge="A_"+starRewards[star]+"_MASTER_STARS";
						break;
					}
	            	SteamAchievement(badge);
				}
			}
		}
		
		/// <summary>
		/// Each difficulty is checked against its own total, the all-stars award uses the sum of
		/// all three, and every secret threshold reached is sent, so 60 secrets set A_50_SECRETS
		/// and A_25_SECRETS.
		/// </summary>
		private void Platform_UpdateStarAndSecretTotals(int normalStars, int advancedStars, int masterStars, int totalSecrets)
		{
			AwardStarsIfRequired(normalStars, GameDifficulty.normalDifficulty);
			AwardStarsIfRequired(advancedStars, GameDifficulty.advancedDifficulty);
			AwardStarsIfRequired(masterStars, GameDifficulty.masterDifficulty);
			
			if(normalStars+advancedStars+masterStars>=225)
			{
	            SteamAchievement(Achievements.A_ALL_STARS);
			}
			var secretRewards=new int[]{145, 130, 115, 100, 50, 25};
			
			for(int secret=0; secret<secretRewards.Length; secret++)
			{
				if(totalSecrets>=secretRewards[secret])
				{
		            SteamAchievement(string.Format("A_{0}_SECRETS", secretRewards[secret]));
				}
			}
		}
		
		private void Platform_CreditsWatched()
		{
            SteamAchievement(Achievements.A_CREDITS);
		}

		private void Platform_TrackStarted(int trackID)
		{
		}
		
		private bool Platform_UpdatePresence(string presenceStringID)
		{
			bool res=false;
			return (res);
		}

		private void Platform_MenusStarted()
		{
		}

		private void Platform_DisplayAchievements()
		{
			Debug.LogError("Platform_Quit.Quit() has been issued");
			// force a save reset
			PlayerPrefs.DeleteAll();
			Platform_Quit();
		}

		private void Platform_ShowUserInfo(LeaderboardEntry entry)
		{
		}
		
		private void Platform_UpdateTrophyInformation()
		{
		}
		
		private bool Platform_IsTrophyInformationReady()
		{
		    // having trophies is not required on development platform
		    // so just assume they're always ready.
		    return (true);
		}
		
		private bool Platform_AreTrophiesBeingDisplayed()
		{
		    // there are no trophies on development platform
		    // so will never be displaying any
		    return (false);
		}
		
		private bool Platform_TrophyQueueWaiting()
		{
		    // not queued as they arent supported on this platform
			return (false);
		}
		
		private bool Platform_AwardNextTrophy()
		{
		    // nothing to do as they arent supported on this platform
			return (true);
		}
		
		private void Platform_UpdateTrophySystem()
		{
		}
		
		/// <summary>
		/// Maps the percentage to a preset index: (80 - 5) / 20 = 3 picks 1600x900 and "Level 4",
		/// 100 picks 1920x1080 and "Level 5", and anything up to 24 picks 800x450 and "Level 1".
		/// Native resolution keeps the screen size but still uses the index for the quality preset.
		/// Does nothing before Start has added the render size controller.
		/// </summary>
		private void Platform_UpdateGraphicalQuality()
		{
			if(dynamicRenderSizeController!=null)
			{
				int width=Screen.width;
				int height=Screen.height;

				int idx=Mathf.Clamp((GraphicsPercentage-5)/20, 0, 4);
				int[] widthLevels={800, 1024, 1280, 1600, 1920};
				int[] heightLevels={450, 576, 720, 900, 1080};
				
				if(GraphicsNativeResolution==false)
				{
					width=widthLevels[idx];
					height=heightLevels[idx];
				}
				dynamicRenderSizeController.SetNewDimensions(width, height);

				// now select the preset
				var oldQuality=QualitySettings.GetQualityLevel();
	            var oldQualityName=QualitySettings.names[oldQuality];
                Log(Color.magenta, "Current quality level is '{0}'", oldQualityName);
                
                var wantedLevelNum=idx+1;
                var wantedLevelStr="Level "+wantedLevelNum;
                if(GraphicsVSync)
                {
                	wantedLevelStr+=" VSync";
                }
                Log(Color.magenta, "Desired quality is {0}", wantedLevelStr);
                
                // loose check for required quality setting
                for(var i=0; i<QualitySettings.names.Length; i++)
                {
                	// Names must match exactly, with " VSync" appended when vsync is on; if no
                	// preset has that name, the quality level stays as it was. Every preset name
                	// is logged.
                	var thisQualityName=QualitySettings.names[i];
                	if(thisQualityName==wantedLevelStr)
                	{
                		if(oldQuality!=i)
                		{
                			QualitySettings.SetQualityLevel(i);
		                	Log("Quality level ({0}) named: '{1}' <-- Set as active", i, QualitySettings.names[i]);
		            	}
		            	else
		            	{
		                	Log("Quality level ({0}) named: '{1}' <-- Already active", i, QualitySettings.names[i]);
		            	}
                	}
                	else
                	{
                		Log("Quality level ({0}) named: '{1}'", i, QualitySettings.names[i]);
                	}
                }
			}
		}

		private void Platform_GetRenderTargetDimensions(out int width, out int height)
		{
			// target "psuedoRenderer", but should be basd on render texture...
			width=1600;
			height=900;
			if(dynamicRenderSizeController!=null)
			{
				width=dynamicRenderSizeController.width;
				height=dynamicRenderSizeController.height;
			}
		}

        static public void Platform_LeaderboardTimeout()
        {

		}
		
		public void Platform_GameTrackStarted()
		{
		}
		#endregion SteamSpecific
		        
		
        public void InvalidateControllerIfRequired()
        {
            Platform_InvalidateControllerIfRequired();
        }
		#region TrackPerf
		static public void StartPerformance()
		{
			if(globalPlatform!=null)
			{
				globalPlatform.Perf_TrackStart();
			}
		}
		#endregion TrackPerf
		
		#region DLC
		
		// dlc scanning goes here, then anything with custom args
		// should override the DLC platform and pass stuff down in there
		
		static DLCManager dlcManager=null;
		
		static public void LaunchStorePageDLC()
		{
			Platform_LaunchStorePageDLC();
		}
		
		/// <summary>
		/// Each DLC wrapper returns early with a default when the manager was never created.
		/// </summary>
		static public void PurgeAllLoadedDLCAssetBundles()
		{
			if(dlcManager==null)
			{
				return;
			}
			dlcManager.PurgeAllLoadedAssetBundles();
		}
		
		static public void LoadDLCTrackAssetBundle_Async(int trackID)
		{
			if(dlcManager==null)
			{
				return;
			}
			dlcManager.LoadTrackAssetBundle_Async(trackID);
		}
		static public int GetTrackAssetLoadedPercentage(int trackID)
		{
			if(dlcManager==null)
			{
				return(0);
			}
			return(dlcManager.GetTrackAssetLoadedPercentage(trackID));
		}
		
		static public bool ScanForTrackDLC()
		{
			if (dlcManager == null)
			{
				return(false);
			}
			return(dlcManager.Platform_ScanForTrackDLC());
		}
		
		static public bool ScanForShipDLC()
		{
			if (dlcManager == null)
			{
				return(false);
			}
			return(dlcManager.Platform_ScanForShipDLC());
		}
		
		static public bool IsDLCAvailableToInstall()
		{
			if (dlcManager == null)
			{
				return(false);
			}
			return(dlcManager.Platform_IsDLCAvailableToInstall());
		}

		#endregion DLC

		#region Awards

		/// <summary>
		/// Reads the star sprite from the track database; null without a platform or for an
		/// unlisted difficulty.
		/// </summary>
		static public Sprite GetStarType(GameDifficulty difficulty)
		{
			Sprite sprite=null;
  		    if(globalPlatform)
 		    {
               	switch(difficulty)
               	{
               	case GameDifficulty.normalDifficulty:
               		sprite=globalPlatform.trackDatabase.normalDifficultyStar;
               		break;
               	case GameDifficulty.advancedDifficulty:
               		sprite=globalPlatform.trackDatabase.advancedDifficultyStar;
               		break;
               	case GameDifficulty.masterDifficulty:
               		sprite=globalPlatform.trackDatabase.masterDifficultyStar;
               		break;
               	case GameDifficulty.chilloutDifficulty:
               		sprite=globalPlatform.trackDatabase.chilloutDifficultyStar;
               		break;
               	}
            }
            return (sprite);
		}
		
        static public Sprite GetCurrentStarType()
        {
            Sprite star = null;
            if (globalPlatform)
            {
                star=GetStarType(globalPlatform.currentDifficulty);
            }
            return (star);
        }

        static public void StartUserSelectMenu()
        {
        	if(globalPlatform)
        	{
    			globalPlatform.Platform_StartAccountPickerDialog();
			}
        }

        static public void UpdateAttempts(string sceneName)
        {
            if (globalPlatform != null && globalPlatform.saveGameInfo != null)
            {
                globalPlatform.saveGameInfo.UpdateAttempts(sceneName, globalPlatform.currentDifficulty);
            }
        }
        
        static public int GetLastTrackSelected()
        {
        	var lastIndex=9;
            if (globalPlatform != null && globalPlatform.saveGameInfo != null)
            {
				lastIndex=globalPlatform.saveGameInfo.lastTrackPlayed;
            }
            return(lastIndex);
        }
        
        static public GameDifficulty GetLastDifficultySelected()
        {
        	var lastDifficulty=GameDifficulty.normalDifficulty;
            if (globalPlatform != null && globalPlatform.saveGameInfo != null)
            {
				// Stored values above 3 fall back to normal difficulty instead of being cast.
				if(globalPlatform.saveGameInfo.lastDifficultySelected<=3)
				{
					lastDifficulty=((GameDifficulty)globalPlatform.saveGameInfo.lastDifficultySelected);
				}
            }
            return (lastDifficulty);
        }
        
        /// <summary>
        /// The Original ship is always owned; other ships need the DLC manager, which exists only
        /// when Steam was initialised at Start.
        /// </summary>
        static public bool CheckShipOwnership(ShipIDs shipID)
        {
            var owned=false;
            if(shipID==ShipIDs.Original)
            {
                owned=true;
            }
            else
            {
				if (globalPlatform != null && dlcManager != null)
				{
					owned=dlcManager.IsShipAvailable(shipID);
				}
			}
            return (owned);
        }
        
        static public void Quit()
        {
        	Platform_Quit();
        }

		#endregion Awards
				
        #region "Trophies"
        
		static private void Platform_LaunchStorePageDLC()
		{
			// Opens the Steam overlay store page only when Steam is up and the overlay is enabled.
			if (SteamManager.Initialized && SteamUtils.IsOverlayEnabled())
            {
				SteamFriends.ActivateGameOverlayToStore(new AppId_t(kStorePageAppID), EOverlayToStoreFlag.k_EOverlayToStoreFlag_None);
			}
		}
		
		static public void DEBUG_QueueTrophyAward(int id)
		{
			if (globalPlatform != null)
			{
				globalPlatform.DEBUG_Trophy_QueueAward(id);
			}
		}
		
		static public void UpdateTrophyInformation()
		{
			if (globalPlatform != null)
			{
				globalPlatform.Platform_UpdateTrophyInformation();
			}
		}
		/// <summary>
		/// Like the other trophy wrappers, this returns its default without a platform; on this
		/// platform the underlying calls give fixed answers.
		/// </summary>
		static public bool IsTrophyInformationReady()
		{
			var res=false;
			if (globalPlatform != null)
			{
				res=globalPlatform.Platform_IsTrophyInformationReady();
			}
			return(res);
		}
		
		static public bool AreTrophiesBeingDisplayed()
		{
			var yay=false;
			if (globalPlatform != null)
			{
				yay=globalPlatform.Platform_AreTrophiesBeingDisplayed();
			}
			return (yay);
		}
        
        static public bool AreTherePendingTrophyAwards()
        {
			var yay=false;
			if (globalPlatform != null)
			{
				yay=globalPlatform.Platform_TrophyQueueWaiting();
			}
			return (yay);
        }

		static public bool AwardNextTrophy()
		{
			// pops the next available award to display, and removes it from the queue
			var awardDidSucceed=false;
			if (globalPlatform != null)
			{
				awardDidSucceed=globalPlatform.Platform_AwardNextTrophy();
			}
			return (awardDidSucceed);
		}
		
        #endregion Trophies
        
        #region Performance
        
		/// <summary>
		/// Per-track performance counters, reset by Perf_TrackStart and advanced by Perf_Update
		/// only while a track is playing.
		/// </summary>
		int startingFrame;
		int endingFrame;
		float startingTime;
		float endingTime;
		int lowestFPS;
		int framesBelow60;
		int averageFPS;
		int currentFPS;
		Queue<float> fpsQueue;
		/// <summary>
		/// Number of recent frame times kept for the rolling FPS.
		/// </summary>
		const int kFPSQueueSize=30;
        
		public void Perf_TrackStart()
		{
			// sync record primative
			startingFrame=Time.frameCount;
			endingFrame=startingFrame;
			// lower precision time
          	startingTime=Time.timeSinceLevelLoad;
			endingTime=startingTime;
			
			// A start value that any real frame rate replaces through Mathf.Min.
			lowestFPS=1000;
			framesBelow60=0;
			// The queue is created on the first start and reused afterwards; Perf_Update skips the
			// window work until then.
			if(fpsQueue!=null)
			{
				fpsQueue.Clear();
			}
			else
			{
				fpsQueue=new Queue<float>(kFPSQueueSize);
			}
		}
		
		/// <summary>
		/// Called every frame from Update, but nothing changes unless a track is playing.
		/// </summary>
		public void Perf_Update()
		{
    		GameTrack gameTrack=GameTrack.Get();
    		
    	    if( gameTrack != null && gameTrack.IsPlaying() )
    	    {
    	    //Update the frame count.
			endingFrame=Time.frameCount;
    	    //Update the end time.
          	endingTime=Time.timeSinceLevelLoad;
			int frameFPS;
    	    
    	    // Track lowest FPS and log		
			if(fpsQueue!=null)
			{
				// Keeps at most 30 frame times, dropping the oldest. Lowest FPS and frames below
				// 60 are only counted once the window is full, so the first 29 frames of a track
				// are ignored; the rate checked is this frame's own, so a 0.025 s frame counts as
				// 40.
				if(fpsQueue.Count>=kFPSQueueSize)
				{
					fpsQueue.Dequeue();
				}
				fpsQueue.Enqueue(Time.deltaTime);
				if(fpsQueue.Count==kFPSQueueSize)
				{
 					frameFPS=Mathf.RoundToInt(1.0f/Time.deltaTime);
					lowestFPS=Mathf.Min(lowestFPS, frameFPS);
					if(frameFPS<60)
					{
						framesBelow60++;
					}
				}
			}
    	    
    	    //Find the duration.
          	float duration=Mathf.Max(0, endingTime-startingTime);
    	    //Find the frame count.
          	int frameCount=Mathf.Max(0, endingFrame-startingFrame);
          	
          	// simplified frame rate
          	if(duration>0)
          	{
	         	// Whole-track average; 1200 frames over 20 s gives 60.
	         	averageFPS=Mathf.RoundToInt(frameCount/duration);
	        }

			if (fpsQueue != null && fpsQueue.Count>0)
			{
				// get average from ring buffer
				var fpsArray=fpsQueue.ToArray();
				
				float sum=0f;
				foreach(var elapsed in fpsArray)
				{
					float fElapsed=(float)elapsed;
					sum+=fElapsed;
				}
				// Rolling FPS comes from the mean frame time of the window, so a mean of 0.02 s
				// gives 50.
				var avg=(sum/fpsArray.Length);
				currentFPS=Mathf.RoundToInt(1.0f/avg);
			}
 	      }
		}
		
		public int AverageFPS {
			get{
				return(averageFPS);
			}
		}
		public int FPS {
			get{
				return(currentFPS);
			}
		}
		public int DroppedFrames()
		{
			return(framesBelow60);
		}
		public int LowestFPS {
			get{
				return(lowestFPS);
			}
		}
		

		/// <summary>
		/// Rows are stacked 18 pixels apart from the top of area, while the large FPS and
		/// lowest-FPS numbers go near the top right, sized from a 1920x1080 layout. FPS turns red
		/// below 60.
		/// </summary>
		public void Perf_Display(Rect area)
		{
            GUI.Box(area, new GUIContent());
		    
		    GUIStyle guiStyle;
            guiStyle = new GUIStyle();
            guiStyle.fontSize = 13;
            guiStyle.normal.textColor = new Color(1, 1, 0.8f);
            guiStyle.alignment = TextAnchor.MiddleCenter;
		    
		    GUIStyle guiStyle2;
            guiStyle2 = new GUIStyle();
            guiStyle2.fontSize = 26*Screen.height/1080;
            guiStyle2.fontStyle = FontStyle.Bold;
            guiStyle2.alignment = TextAnchor.MiddleCenter;
            guiStyle2.normal.textColor = new Color(0.4f, 1, 0.3f);
		    
		    var rsV=18.0f;
		    
		    var arPerf=area;
            arPerf.height=rsV;
		    var arFrameRate=arPerf;
		    arFrameRate.y+=rsV;
		    var arDroppedFrames=arFrameRate;
		    arDroppedFrames.y+=rsV;
		    var arLowestFrameRate=arDroppedFrames;
		    arLowestFrameRate.y+=rsV;
		    // raw perf stats
            GUI.Label(arPerf, "Track performance", guiStyle);
            
            var boxWidth=50f * Screen.width / 1920f;
            var boxHeight=35f * Screen.height / 1080f;
            
            var fpsTag=new Rect( Screen.width - boxWidth * 2, boxHeight, boxWidth, boxHeight);
            var fpsLow=new Rect( Screen.width - boxWidth * 2, 2 * boxHeight, boxWidth, boxHeight);
            
            if(FPS<60)
            {
                guiStyle2.normal.textColor = new Color(1f, 0.3f, 0.3f);
            }
            GUI.Label(fpsTag, String.Format("{0}", FPS), guiStyle2);

            guiStyle2.normal.textColor = new Color(1, 0.7f, 0.3f);
            GUI.Label(fpsLow, String.Format("{0}", LowestFPS), guiStyle2);

		    GUI.Label(arFrameRate, String.Format("average FPS: {0}", AverageFPS), guiStyle);
		    GUI.Label(arDroppedFrames, String.Format("  frameouts: {0} < 60fps", DroppedFrames()), guiStyle);
		}
		#endregion Performance
				
		#region TrackStatsInGame
		
		/// <summary>
		/// Per-track counters, all reset by ResetTrackStatistics.
		/// </summary>
		int enemiesEncounteredEx=0;
		int enemiesDestroyedEx=0;
		int projectilesEncountered=0;
		int projectilesDestroyed=0;
		int secretsEncountered_=0;
		int secretsDestroyed_=0;
		int dlcSecretsEncountered=0;
		int dlcSecretsDestroyed=0;
		int totalBaseScoreSoFar=0;			// this is the only stat that is directly taken from the track, as score output would be complicated to dissasemble
		int bossesEncountered=0;
		int bossesDestroyed=0;
		float ribbonAccuracyCumulativeTotalBar=0f;
		int ribbonAccuracyIterationsBar=0;
		/// <summary>
		/// After a reset both accuracy sums start at 1.0 with one iteration, so the average begins
		/// as a single perfect sample.
		/// </summary>
		float ribbonAccuracyCumulativeTotal=0f;
		int ribbonAccuracyIterations=0;
		bool isOnRibbon=false;
		
		static public int TotalBaseScore {
			get{
				var totalBaseScore=0;
				if(globalPlatform)
				{
					totalBaseScore=globalPlatform.totalBaseScoreSoFar;
				}
				return(totalBaseScore);
			}
		}
		/// <summary>
		/// Average of all samples as a truncated percentage; after a reset and samples of 0.5 and
		/// 0.8 it is (1 + 0.5 + 0.8) / 3, about 0.767, reported as 76.
		/// </summary>
		static public int RibbonAverageAccuracyPercentage {
			get{
				var avgAccPC=0.0f;
				if(globalPlatform && globalPlatform.ribbonAccuracyIterations>0)
				{
					avgAccPC=globalPlatform.ribbonAccuracyCumulativeTotal/(float)globalPlatform.ribbonAccuracyIterations;
				}
				return((int)(100.0f*avgAccPC));
			}
		}
		/// <summary>
		/// Same average over the separate bar totals, which ResetRibbonAccuracyBar can restart
		/// partway through a track.
		/// </summary>
		static public int RibbonAverageAccuracyPercentageBar {
			get{
				var avgAccPC=0.0f;
				if(globalPlatform && globalPlatform.ribbonAccuracyIterationsBar>0)
				{
					avgAccPC=globalPlatform.ribbonAccuracyCumulativeTotalBar/(float)globalPlatform.ribbonAccuracyIterationsBar;
				}
				return((int)(100.0f*avgAccPC));
			}
		}
		static public int EnemiesDestroyed {
			get{
				var enemiesDestroyed=0;
				if(globalPlatform)
				{
					enemiesDestroyed=globalPlatform.enemiesDestroyedEx;
				}
				return(enemiesDestroyed);
			}
		}
		static public int ProjectilesDestroyed {
			get{
				var projectilesDestroyed=0;
				if(globalPlatform)
				{
					projectilesDestroyed=globalPlatform.projectilesDestroyed;
				}
				return(projectilesDestroyed);
			}
		}
		static public int SecretsDestroyed_ {
			get{
				var secretsDestroyed=0;
				if(globalPlatform)
				{
					secretsDestroyed=globalPlatform.secretsDestroyed_;
				}
				return(secretsDestroyed);
			}
		}
		static public int DLCSecretsDestroyed {
			get{
				var secretsDestroyed=0;
				if(globalPlatform)
				{
					secretsDestroyed=globalPlatform.dlcSecretsDestroyed;
				}
				return(secretsDestroyed);
			}
		}
		static public int EnemiesEncountered {
			get{
				var enemiesEncountered=0;
				if(globalPlatform)
				{
					enemiesEncountered=globalPlatform.enemiesEncounteredEx;
				}
				return(enemiesEncountered);
			}
		}
		static public int ProjectilesEncountered {
			get{
				var enemiesEncountered=0;
				if(globalPlatform)
				{
					enemiesEncountered=globalPlatform.projectilesEncountered;
				}
				return(enemiesEncountered);
			}
		}
		static public int SecretsEncountered_ {
			get{
				var enemiesEncountered=0;
				if(globalPlatform)
				{
					enemiesEncountered=globalPlatform.secretsEncountered_;
				}
				return(enemiesEncountered);
			}
		}
        static public int DLCSecretsEncountered {
            get
            {
                var enemiesEncountered = 0;
                if (globalPlatform)
                {
                    enemiesEncountered = globalPlatform.dlcSecretsEncountered;
                }
                return (enemiesEncountered);
            }
        }
        static public int BossesDestroyed {
			get{
				var bossesDestroyed=0;
				if(globalPlatform)
				{
					bossesDestroyed=globalPlatform.bossesDestroyed;
				}
				return(bossesDestroyed);
			}
		}
		static public int BossesEncountered {
			get{
				var bossesEncountered=0;
				if(globalPlatform)
				{
					bossesEncountered=globalPlatform.bossesEncountered;
				}
				return(bossesEncountered);
			}
		}
		
		/// <summary>
		/// Seeds the bar with one perfect sample; it reads globalPlatform directly, so the instance
		/// must exist.
		/// </summary>
		static public void ResetRibbonAccuracyBar()
		{
			globalPlatform.ribbonAccuracyCumulativeTotalBar=1.0f;
			globalPlatform.ribbonAccuracyIterationsBar=1;
		}
		
		static public bool IsOnRibbon {
			get{
				var yay=false;
				if(globalPlatform)
				{
					yay=globalPlatform.isOnRibbon;
				}
				return(yay);
			}
		}
		
		static public void ResetTrackStatistics()
		{
			if(globalPlatform)
			{
				// Restarts the performance counters along with the gameplay statistics.
				globalPlatform.Perf_TrackStart();
				// no assumptions, nothing else in session so far besides 1.0f weight
				globalPlatform.isOnRibbon=false;
				globalPlatform.enemiesEncounteredEx=0;
				globalPlatform.enemiesDestroyedEx=0;
				globalPlatform.projectilesEncountered=0;
				globalPlatform.projectilesDestroyed=0;
				globalPlatform.secretsEncountered_=0;
				globalPlatform.secretsDestroyed_=0;
				globalPlatform.dlcSecretsEncountered=0;
				globalPlatform.dlcSecretsDestroyed=0;
				globalPlatform.bossesEncountered=0;
				globalPlatform.bossesDestroyed=0;
				globalPlatform.totalBaseScoreSoFar=0;
				globalPlatform.ribbonAccuracyCumulativeTotal=1.0f;
				globalPlatform.ribbonAccuracyIterations=1;
				ResetRibbonAccuracyBar();
			}
		}
		
		static public void EnemyEncounterEx()
		{
			if(globalPlatform)
			{
				globalPlatform.enemiesEncounteredEx++;
			}
			else
			{
				Debug.LogError("GlobalPlatform not yet set up!");
			}
		}
		
		static public void ProjectileEncounter()
		{
			if(globalPlatform)
			{
				globalPlatform.projectilesEncountered++;
			}
			else
			{
				Debug.LogError("GlobalPlatform not yet set up!");
			}
		}
		
		static public void SecretEncounter()
		{
			if(globalPlatform)
			{
				globalPlatform.secretsEncountered_++;
			}
			else
			{
				Debug.LogError("GlobalPlatform not yet set up!");
			}
		}

        static public void DLCSecretEncounter()
        {
            if (globalPlatform)
            {
                globalPlatform.dlcSecretsEncountered++;
            }
            else
            {
                Debug.LogError("GlobalPlatform not yet set up!");
            }
        }
        
		
		static public void EnemyDestroyedEx()
		{
			if(globalPlatform)
			{
				globalPlatform.enemiesDestroyedEx++;
			}
			else
			{
				Debug.LogError("GlobalPlatform not yet set up!");
			}
		}

		static public void ProjectileDestroyed()
		{
			if(globalPlatform)
			{
				globalPlatform.projectilesDestroyed++;
			}
			else
			{
				Debug.LogError("GlobalPlatform not yet set up!");
			}
		}

		/// <summary>
		/// Counts the destroyed secret and then records it through SecretFound, even when there was
		/// no instance to count it on.
		/// </summary>
		static public void SecretDestroyed(TrackDatabase.TrackSecret theSecret)
		{
			if(globalPlatform)
			{
				globalPlatform.secretsDestroyed_++;
			}
			else
			{
				Debug.LogError("GlobalPlatform not yet set up!");
			}
			SecretFound(theSecret);
		}

        /// <summary>
        /// Same as SecretDestroyed, but with the DLC counter and the DLC secret record.
        /// </summary>
        static public void DLCSecretDestroyed(int trackID, int secretID)
        {
            if (globalPlatform)
            {
                globalPlatform.dlcSecretsDestroyed++;
            }
            else
            {
                Debug.LogError("GlobalPlatform not yet set up!");
            }
			DLCSecretFound(trackID, secretID);
        }

		static public void BossEncounter()
		{
			if(globalPlatform)
			{
				globalPlatform.bossesEncountered++;
			}
			else
			{
				Debug.LogError("GlobalPlatform not yet set up!");
			}
		}
		
		/// <summary>
		/// The boss achievement event is sent before the counter is updated.
		/// </summary>
		static public void BossDestroyed()
		{
			EVENT_BossDefeated();
			if(globalPlatform)
			{
				globalPlatform.bossesDestroyed++;
			}
			else
			{
				Debug.LogError("GlobalPlatform not yet set up!");
			}
		}
		
		static public void AddToBaseScore(int baseScoreAddition)
		{
			if(globalPlatform)
			{
				globalPlatform.totalBaseScoreSoFar+=baseScoreAddition;
			}
			else
			{
				Debug.LogError("GlobalPlatform not yet set up!");
			}
		}
		
		#region Events
		
		static public void EVENT_TrackCompleted(int score, int ribbonPercentage, int stars)
		{
			if(globalPlatform!=null)
			{
				globalPlatform.Platform_TrackCompleted(score, ribbonPercentage, stars);
			}
		}

		static public void EVENT_TrackFailed()
		{
			if(globalPlatform!=null)
			{
				globalPlatform.Platform_TrackFailed();
			}
		}
		
		/// <summary>
		/// Only three track ids name a boss; on any other track no boss achievement is sent.
		/// </summary>
		static public void EVENT_BossDefeated()
		{
			if(globalPlatform!=null)
			{
				// add in bossnames
				switch(GetCurrentTrackID())
				{
				case  8: globalPlatform.Platform_BossDefeated("Squid"); break;
				case 10: globalPlatform.Platform_BossDefeated("Worm"); break;
				case 11: globalPlatform.Platform_BossDefeated("Spider"); break;
				default: break;
				}
			}
		}
		
		static public void EVENT_UpdateStarAndSecretTotals(int normal, int advanced, int master, int totalSecrets)
		{
			if(globalPlatform!=null)
			{
				globalPlatform.Platform_UpdateStarAndSecretTotals(normal, advanced, master, totalSecrets);
			}
		}
		
		/// <summary>
		/// Platform_UpdatePresence returns false on this platform, so this always reports false.
		/// </summary>
		static public bool PRESENCE_SetString(String presenceString)
		{
			var available=false;
			if(globalPlatform!=null)
			{
				available=globalPlatform.Platform_UpdatePresence(presenceString);
			}
			return(available);
		}
		
		static public void EVENT_CreditsWatched()
		{
			if(globalPlatform!=null)
			{
				globalPlatform.Platform_CreditsWatched();
			}
		}
		
		static public void EVENT_TrackStarted(int trackID)
		{
			if(globalPlatform!=null)
			{
				globalPlatform.Platform_TrackStarted(trackID);
			}
		}
		#endregion Events
				
		#endregion TrackStatsInGame
		
		#region "TrackStats"
		
		static public void DumpStatsToConsole()
		{
			if(globalPlatform)
			{
            	// DLC tracks show the DLC secret counters in place of the base ones.
            	if(IsCurrentTrackDLC()) {
                   Debug.Log("STATS:  enemies "+globalPlatform.enemiesDestroyedEx+"/"+globalPlatform.enemiesEncounteredEx+
                   				"   projectiles "+globalPlatform.projectilesDestroyed+"/"+globalPlatform.projectilesEncountered+
                   				"  secrets "+globalPlatform.dlcSecretsDestroyed+"/"+globalPlatform.dlcSecretsEncountered);     
                } else {
                   Debug.Log("STATS:  enemies "+globalPlatform.enemiesDestroyedEx+"/"+globalPlatform.enemiesEncounteredEx+
                   				"   projectiles "+globalPlatform.projectilesDestroyed+"/"+globalPlatform.projectilesEncountered+
                   				"  secrets "+globalPlatform.secretsDestroyed_+"/"+globalPlatform.secretsEncountered_);     
                }
			}
			else
			{
				Debug.LogError("GlobalPlatform not yet set up!");
			}
		}
		
		static public void DumpPerfToGUI(Rect area)
		{
			if(globalPlatform)
			{
				globalPlatform.Perf_Display(area);
			}
		}

		static public void DumpStatsToGUI(Rect area)
		{
			if(globalPlatform)
			{
            	GUI.Box(area, new GUIContent());
			    
			    GUIStyle guiStyle;
	            guiStyle = new GUIStyle();
	            guiStyle.fontSize = 13;
	            guiStyle.normal.textColor = new Color(1, 1, 0.8f);
	            guiStyle.alignment = TextAnchor.MiddleCenter;
			    
				var rsV=18.0f;
				
				var arPerf=area;
	            arPerf.height=rsV;
				var arStatSummary=arPerf;
				arStatSummary.y+=rsV;
				var arBaseScore=arStatSummary;
				arBaseScore.y+=rsV;
				var arRibbonScore=arBaseScore;
				arRibbonScore.y+=rsV;
			    
			    // raw stats
	            GUI.Label(arPerf, "Track Statistics", guiStyle);
	            var enemies=globalPlatform.enemiesDestroyedEx;
	            var enemiesSeen=globalPlatform.enemiesEncounteredEx;
	            var shot=globalPlatform.projectilesDestroyed;
	            var shotSeen=globalPlatform.projectilesEncountered;
	            var secrets=globalPlatform.secretsDestroyed_;
	            if(IsCurrentTrackDLC()) {
	                secrets=globalPlatform.dlcSecretsDestroyed;
                }
	            var secretsSeen=globalPlatform.secretsEncountered_;
	            if(IsCurrentTrackDLC()) {
	                secretsSeen=globalPlatform.dlcSecretsEncountered;
                }
	            GUI.Label(arStatSummary, "enemies destroyed: "+enemies+"/"+enemiesSeen+"  projectiles: "+shot+"/"+shotSeen+"  secrets: "+secrets+"/"+secretsSeen, guiStyle);
	            GUI.Label(arBaseScore,   "total base score: "+TotalBaseScore, guiStyle);
	            GUI.Label(arRibbonScore, "Ribbon accuracy:"+RibbonAverageAccuracyPercentage+"%", guiStyle);

			}
		}

		#endregion TrackStats
		
		#region Ribbon
		
		static public void UpdateRibbonPresence(bool onRibbon)
		{
			if(globalPlatform)
			{
				globalPlatform.isOnRibbon=onRibbon;
			}
		}

		/// <summary>
		/// Adds the sample to both the whole-track totals and the bar totals.
		/// </summary>
		static public void UpdateRibbonAccuracy(float accuracy)
		{
			if(globalPlatform)
			{
				globalPlatform.ribbonAccuracyCumulativeTotal+=accuracy;
				globalPlatform.ribbonAccuracyIterations++;
				// bar is local
				globalPlatform.ribbonAccuracyCumulativeTotalBar+=accuracy;
				globalPlatform.ribbonAccuracyIterationsBar++;
			}
		}

		static public Vector2 CurrentRibbonDirection {
			get {
				return(currentRibbonDirection);
			}
			set {
				// Stored normalised so that Update's decay starts from length 1; a zero vector
				// stays zero.
				currentRibbonDirection=value.normalized;
			}
		}
		
		static public float CurrentRibbonAccuracy {
			get {
				return(currentRibbonAccuracy);
			}
			set {
				currentRibbonAccuracy=Mathf.Clamp01(value);
			}
		}
			
		static private Vector2 currentRibbonDirection=Vector2.zero;
		
		static private float currentRibbonAccuracy=1.0f;
		
		#endregion Ribbon
		
		#region OnScreenLogging
		static public OnScreenLog GetDefaultLog()
		{
			return(onScreenLog);
		}
		
		
		static private OnScreenLog onScreenLog=null;

		#endregion
	
	    #region Ship Control
	    
	    static public bool AreSticksSwapped()
	    {
	    	var swapped=false;
	    	// With no save loaded, the three queries report false and the three toggles below do
	    	// nothing.
	    	if(globalPlatform!=null && globalPlatform.saveGameInfo!=null)
	    	{
	    		swapped=globalPlatform.saveGameInfo.AreSticksSwapped();
	    	}
	    	return(swapped);
	    }
	    static public bool AreFlightControlsInverted()
	    {
	    	var inverted=false;
	    	if(globalPlatform!=null && globalPlatform.saveGameInfo!=null)
	    	{
	    		inverted=globalPlatform.saveGameInfo.AreFlightControlsInverted();
	    	}
	    	return(inverted);
	    }
	    static public bool AreWeaponControlsInverted()
	    {
	    	var inverted=false;
	    	if(globalPlatform!=null && globalPlatform.saveGameInfo!=null)
	    	{
	    		inverted=globalPlatform.saveGameInfo.AreWeaponControlsInverted();
	    	}
	    	return(inverted);
	    }
	    
	    static public void SwapSticks()
	    {
	    	if(globalPlatform!=null && globalPlatform.saveGameInfo!=null)
	    	{
	    		globalPlatform.saveGameInfo.SwapSticks();
	    	}
	    }
	    static public void InvertFlightControls()
	    {
	    	if(globalPlatform!=null && globalPlatform.saveGameInfo!=null)
	    	{
	    		globalPlatform.saveGameInfo.InvertFlightControls();
	    	}
	    }
	    static public void InvertWeaponControls()
	    {
	    	if(globalPlatform!=null && globalPlatform.saveGameInfo!=null)
	    	{
	    		globalPlatform.saveGameInfo.InvertWeaponControls();
	    	}
	    }
	    
	    #endregion
		
		// white screen fade
		void OnGUI()
		{
			Settings.Get();
			// Draws the white overlay only above alpha 0.01, so the small remainder that a fade
			// from white can leave is not shown. A 2x2 texture of that alpha is stretched over the
			// whole screen.
			if(screenFadeAlpha>0.01f)
			{
				var fadeStyle=new GUIStyle(GUI.skin.box);
				fadeStyle.normal.background=MakeTex(2, 2, new Color(1f, 1f, 1f, screenFadeAlpha));
				var fullScreen=new Rect(0, 0, (float)Screen.width, (float)Screen.height);
				GUI.Box(fullScreen, string.Empty, fadeStyle);
			}
		}

    } // class Platform
} // namespace ZenraVik
