using System;
using System.Collections.Generic;

using UnityEngine;
using Steamworks;

namespace ZenraVik {
    /// <summary>
    /// The fields between the saved-to-harddrive markers are what the file holds, but their order
    /// on disk is fixed by SerialiseToByteArray and DeserialiseFromByteArray, not by the order of
    /// declaration here.
    /// </summary>
    [System.Serializable]
    public class SaveGameInfo {
	    /// <summary>
	    /// Markers that tag the optional trailing blocks after the secrets data; the loader
	    /// dispatches on them and BlockName turns them into log text.
	    /// </summary>
	    private const int kDLCTrack_Marker = 0x444C435F;     // "DLC_"
	    private const int kDLCSecrets_Marker = 0x5345435F;   // "SEC_"
        /// <summary>
        /// 0x7F allows values up to 127, so any percentage from 10 to 100 fits in bits 0-6 without
        /// reaching the flag bits.
        /// </summary>
        private const int k_PercentageMask = 0x7F;
        private const int k_VSyncMask = 0x80;
        private const int k_NativeResolutionMask = 0x100;

        public const string SAVEGAME_FILENAME_POSTFIX = ".sav";
        /// <summary>
        /// DeserialiseFromByteArray accepts only a file whose first int equals this value; any
        /// other value stops the parse and leaves the CreateDefault contents in place.
        /// </summary>
        public const int SAVEGAME_VERSION_ID = 2;

        // v============= saved to harddrive =============v
        public int     versionID = 0;                       // sizeof(uint32)
        /// <summary>
        /// Set by SerialiseToByteArray to Platform.Checksum of the payload bytes that follow the
        /// 8-byte header, so the version and checksum themselves are not covered; on load it is
        /// filled from the file.
        /// </summary>
        public int     saveChecksum = 0;                    // sizeof(uint32)
        /// <summary>
        /// Refreshed from Platform's current language at every save, so the stored value follows
        /// the live setting rather than whatever was last assigned here.
        /// </summary>
        public int     languageSelected;
        /// <summary>
        /// Reconciled with Platform's shadow volume at both save and load; when the two differ, the
        /// shadow volume wins.
        /// </summary>
        public int     volumeLevel;
        /// <summary>
        /// Holds a track ID as returned by GetTrackIDFromSceneName, not an index into the database
        /// entries.
        /// </summary>
        public int     lastTrackPlayed;
        /// <summary>
        /// The GameDifficulty cast to int; on load it is passed on to Platform only when it is 3 or
        /// less.
        /// </summary>
        public int     lastDifficultySelected;
        /// <summary>
        /// Both flags count as set when greater than zero; their setters write 1 and save
        /// immediately.
        /// </summary>
        public int     tutorialPlayedFlag = 0;
        public int     creditsShownAtEnd = 0;

        // This variable is represented as three fields at the bit level
        //
        // 0-6  : (7 bits) represents GraphicsPercentage 10-100
        // 7    : (1 bit) represents whether GraphicsVSync is true or false
        // 8    : (1 bit) represents whether GraphicsNativeResolution is true or false
        // 9-31 : (23 bits) [unused]
        public int     graphicsQuality_encoded;             // a value of 0 is not valid and will be replaced with 80

	    public int controlSettings = 0;  // bits [0 - 15] Rumble Intensity, stored inverted	0-1000
									//      [16]		Weapon controls normal or inverted	0 = normal, 1 = inverted
									//      [17]		Flight controls normal or inverted 0 = normal, 1 = inverted
									//		[18]		Sticks swapped?  0 = left analogue stick is the flight one, 1 = right analogue stick is the flight one


        public int     currentSelectedShipID;			
        /// <summary>
        /// Base-track records per difficulty, built by CreateDefault with one TrackInfo per
        /// trackDatabase.entries item in the same order, or replaced as a whole by the records read
        /// from the file.
        /// </summary>
        public DifficultyInfo normalDifficulty;
        public DifficultyInfo advancedDifficulty;
        public DifficultyInfo masterDifficulty;
	    public SecretsFound secretsFound;	// structure representing the state of the secrets file

        //------------------------------------------------------------------  V. BAD
        // DLC version of the "normal" tracks structures above  ("DLC" IS A IMPORTANT SUFFIX HERE, DO NOT UPDATE EVENS IF IT IS INCONVENIENT)
        public DifficultyInfo normalDifficulty_DLC;
        public DifficultyInfo advancedDifficulty_DLC;
        public DifficultyInfo masterDifficulty_DLC;
        //------------------------------------------------------------------  ^. BAD

        // ^============= saved to harddrive =============^

        [System.NonSerialized]
        private static TrackDatabase trackDatabase = null;
        /// <summary>
        /// Static like trackDatabase above, so both are shared by every instance; Load sets them
        /// and Platform_Load calls this callback once the save is ready.
        /// </summary>
        private static OnLoadComplete loadCompletedCallback;

        #region STATIC FUNCTIONS
        /// <summary>
        /// Gives the trailing-block markers readable names for load log messages; any value other
        /// than the two markers maps to "UNKNOWN_BLOCK".
        /// </summary>
        private static string BlockName(int type) {
            if( type == kDLCSecrets_Marker) return "DLC_SECRETS";
            else if( type == kDLCTrack_Marker) return "DLC_TRACKS";
            return "UNKNOWN_BLOCK"; }

        /// <summary>
        /// The setter clears bits 0-6 and adds the clamped value; since the clamp keeps it at 100
        /// or less, which fits in 7 bits, the addition never carries into the VSync or
        /// native-resolution bits. Example: encoded 0x1D0 (both flags set, 80%) set to 60 becomes
        /// 0x180 + 60 = 0x1BC.
        /// </summary>
        public int GraphicsPercentage {
            set { graphicsQuality_encoded &= ~k_PercentageMask;
                  graphicsQuality_encoded += Mathf.Clamp(value, 10, 100); }   // clamped for safety now, should never allow numbers above 100 anyhow
            get { return (graphicsQuality_encoded & k_PercentageMask); } }

        // approx to map a 4-band graphical quality slider to the values above
        public int GraphicsLevel {
            // Maps 10-100 onto five bands 0-4 by integer division: 10 gives (10-5)/20 = 0, the
            // default 80 gives 75/20 = 3, 100 gives 95/20 = 4; the clamp catches anything outside
            // that range.
            get { return Mathf.Clamp((GraphicsPercentage - 5) / 20, 0, 4); } }

        /// <summary>
        /// Setting true ORs bit 7 in and false clears it, leaving the percentage and
        /// native-resolution bits untouched; the getter reports whether bit 7 is set.
        /// </summary>
        public bool GraphicsVSync {
            set { if (!value) graphicsQuality_encoded &= ~k_VSyncMask;
                  else        graphicsQuality_encoded |= k_VSyncMask; }
            get { return ((graphicsQuality_encoded & k_VSyncMask) > 0) ? true : false; } }

        /// <summary>
        /// Same pattern as GraphicsVSync, on bit 8.
        /// </summary>
        public bool GraphicsNativeResolution {
            set { if (!value) graphicsQuality_encoded &= ~k_NativeResolutionMask;
                  else        graphicsQuality_encoded |= k_NativeResolutionMask; }
            get { return ((graphicsQuality_encoded & k_NativeResolutionMask) > 0) ? true : false; }  }
        #endregion STATIC FUNCTIONS

	    #region STATIC CONTROL FUNCTIONS
	    /// <summary>
	    /// Flag bits 16, 17 and 18 of controlSettings, declared uint so that the complement taken
	    /// in the toggle methods is a uint mask matching the cast value.
	    /// </summary>
	    private const uint k_InvertedWeaponControls		= 0x10000u;
	    private const uint k_InvertedFlightControls		= 0x20000u;
	    private const uint k_SticksSwapped				= 0x40000u;

	    /// <summary>
	    /// Keeps the upper 16 flag bits and replaces the low 16 with the given value; any bits of
	    /// intensity above 16 are dropped. Example: controlSettings 0x30000 (both controls
	    /// inverted) with intensity 250 becomes 0x300FA.
	    /// </summary>
	    public void SetRumbleIntensity(uint intensity)
	    {
		    uint value = (uint)controlSettings;
		    value &= 0xFFFF0000;
		    value += intensity & 0x0000FFFF;
		    controlSettings = (int)value;
	    }

	    /// <summary>
	    /// Returns the saved ship only when its ID is below 4 and Platform reports it as owned;
	    /// otherwise it falls back to ShipIDs.Original, without changing currentSelectedShipID.
	    /// </summary>
	    public ShipIDs GetCurrentShip() {
		    ShipIDs shipID = ShipIDs.Original;
		    if (currentSelectedShipID < 4 && Platform.CheckShipOwnership((ShipIDs)currentSelectedShipID)) {
			    shipID = (ShipIDs)currentSelectedShipID;
		    }

		    return shipID;
	    }

	    /// <summary>
	    /// Returns the low 16 bits, the inverted rumble value where 0 means full rumble and 1000
	    /// none; DeserialiseFromByteArray turns it back into a 0-1 intensity.
	    /// </summary>
	    public int GetRumbleIntensity()
	    {
		    uint value = (uint)controlSettings;
		    value &= 0x0000FFFF;
		    return (int)value;
	    }	
	
	    public bool AreFlightControlsInverted()
	    {
		    uint value = (uint)controlSettings;
		    // The &= only alters the local copy, so controlSettings is left unchanged by these
		    // three queries.
		    return ((value &= k_InvertedFlightControls) > 0) ? true : false;
	    }

	    public bool AreWeaponControlsInverted()
	    {
		    uint value = (uint)controlSettings;
		    return ((value &= k_InvertedWeaponControls) > 0) ? true : false;
	    }

	    public bool AreSticksSwapped()
	    {
		    uint value = (uint)controlSettings;	
		    return ((value &= k_SticksSwapped) > 0) ? true : false;
	    }

	    public void InvertFlightControls()
	    {
		    uint value = (uint)controlSettings;
		    // Reads the current flag and writes the flipped word back, so each call toggles and
		    // two calls restore the original; none of the toggles save, so the change is stored
		    // only by the next Save.
		    if (AreFlightControlsInverted()) {
			    value &= ~k_InvertedFlightControls;
		    }
		    else {
			    value |= k_InvertedFlightControls;
		    }
		    controlSettings = (int)value;
	    }

	    public void InvertWeaponControls()
	    { 
		    uint value = (uint)controlSettings;		

		    // Same toggle as InvertFlightControls, on bit 16.
		    if (AreWeaponControlsInverted()) {
			    value &= ~k_InvertedWeaponControls;
		    }
		    else {
			    value |= k_InvertedWeaponControls;			
		    }
		    controlSettings = (int)value;
	    }

	    public void SwapSticks()
	    {
		    uint value = (uint)controlSettings;

		    // Same toggle, on bit 18.
		    if (AreSticksSwapped()) {
			    value &= ~k_SticksSwapped;
		    }
		    else {
			    value |= k_SticksSwapped;
		    }
		    controlSettings = (int)value;
	    }

	    #endregion STATIC CONTROL FUNCTIONS
	
        // Use SaveGameInfo.Load instead
        //
        public static void Initialise()
		{
			// Platform_Initialise only writes a log line; no save data is read or created here.
			Platform_Initialise();
		}

        /// <summary>
        /// Also sets the shared static trackDatabase that UpdateScore, UpdateAttempts and
        /// AddDLCTracksToSavegame rely on; every value set here is the fallback for any field
        /// DeserialiseFromByteArray cannot read.
        /// </summary>
        public void CreateDefault(TrackDatabase trackDB) {

            trackDatabase = trackDB;

            // The base track count comes from entries only; DLC tracks come from dlcEntries and
            // are added separately by AddDLCTracksToSavegame.
            int numTracks = trackDatabase.entries.Length;

            // sets up the default struct contents
            versionID               = SAVEGAME_VERSION_ID;
            languageSelected        = 0;
            volumeLevel             = 10;
            lastTrackPlayed         = 0;
            lastDifficultySelected  = 0;
            tutorialPlayedFlag      = 0;
            creditsShownAtEnd       = 0;
            // 80 means 80% quality with VSync and native resolution both off, since bits 7 and 8
            // are clear in 80 (0x50).
            graphicsQuality_encoded = 80;
            controlSettings         = 0;

            currentSelectedShipID   = 0;        // start off with the original ship

            Platform.Log("Creating difficulties for " + numTracks + " tracks");
            // The loop below writes into trackInfo[i] for each i below numTracks, so it relies on
            // the DifficultyInfo constructor filling trackInfo with that many entries.
            normalDifficulty = new DifficultyInfo(numTracks);
            advancedDifficulty = new DifficultyInfo(numTracks);
            masterDifficulty = new DifficultyInfo(numTracks);

            // creates default 'tracksCompleted' infos
            for (int i = 0; i < numTracks; i++) {
                normalDifficulty.trackInfo[i].bestScore     = 0;
                normalDifficulty.trackInfo[i].bestStars     = 0;
                normalDifficulty.trackInfo[i].numAttempts   = 0;
                    // The trackID is copied because all later lookups search by ID; the position
                    // matches the database entries only at creation.
                    normalDifficulty.trackInfo[i].trackID   = trackDatabase.entries[i].trackID;      // copy the trackID
                advancedDifficulty.trackInfo[i].bestScore   = 0;
                advancedDifficulty.trackInfo[i].bestStars   = 0;
                advancedDifficulty.trackInfo[i].numAttempts = 0;
                advancedDifficulty.trackInfo[i].trackID   = trackDatabase.entries[i].trackID;        // copy the trackID
                  masterDifficulty.trackInfo[i].bestScore   = 0;
                  masterDifficulty.trackInfo[i].bestStars   = 0;
                  masterDifficulty.trackInfo[i].numAttempts = 0;
                  masterDifficulty.trackInfo[i].trackID   = trackDatabase.entries[i].trackID;        // copy the trackID          
            }
            
            // Secrets setup
            secretsFound = new SecretsFound(trackDB, null);

			// The DLC fields are still null on a fresh instance, so this creates a blank DLC
			// record for every track in dlcEntries.
			AddDLCTracksToSavegame();
        }
        
        // extend the save data with additional entries from the dlc track list and initialise their blank scores
	    public void AddDLCTracksToSavegame() {
		    // Merges the database's DLC list into the three DLC records: existing TrackInfo
		    // objects and their scores carry over unchanged, and each dlcEntries track not yet
		    // present gets a zeroed entry appended to all three. Presence is checked against the
		    // normal list only, and since new entries join that list as they are added, a track ID
		    // repeated in dlcEntries is added once. Example: saved DLC holds IDs 7 and 9,
		    // dlcEntries lists 9 and 12; each record becomes 7, 9, 12.
		    int numTracks = trackDatabase.dlcEntries.Count;

            // make a set of scrap lists: we'll check this first and add anything new to it
            List<TrackInfo> existingNormTracks      = new List<TrackInfo>();
            List<TrackInfo> existingAdvancedTracks  = new List<TrackInfo>();
            List<TrackInfo> existingMasterTracks    = new List<TrackInfo>();

            // A null record, meaning no DLC data yet, simply starts as an empty list.
            if( normalDifficulty_DLC    != null) existingNormTracks.AddRange(     normalDifficulty_DLC.trackInfo);
            if (advancedDifficulty_DLC  != null) existingAdvancedTracks.AddRange( advancedDifficulty_DLC.trackInfo);
            if (masterDifficulty_DLC    != null) existingMasterTracks.AddRange(   masterDifficulty_DLC.trackInfo);

            // iterate through the new record list and add any track not in the save data (ie. it's a DLC track we haven't seen before)
            foreach ( TrackDatabase.TrackEntry track in trackDatabase.dlcEntries) {

                bool alreadyExists = false;
                foreach (TrackInfo info in existingNormTracks ) {
                    if (info.trackID == track.trackID) {
                        alreadyExists = true;
                        break;
                    }
                }

                // We need to add an entry as this is a new DLC track we haven't seen before
                if (!alreadyExists) { 

                    // Three separate objects are created so the difficulties never share one
                    // TrackInfo; a score update in one record must not show up in the others.
                    TrackInfo newEntry = new TrackInfo {
                        trackID = track.trackID,
                        numAttempts = 0,
                        bestStars = 0,
                        bestScore = 0
                    };
                    existingNormTracks.Add(newEntry);
                    newEntry = new TrackInfo {
                        trackID = track.trackID,
                        numAttempts = 0,
                        bestStars = 0,
                        bestScore = 0
                    };
                    existingAdvancedTracks.Add(newEntry);
                    newEntry = new TrackInfo {
                        trackID = track.trackID,
                        numAttempts = 0,
                        bestStars = 0,
                        bestScore = 0
                    };
                    existingMasterTracks.Add(newEntry);
                }       // exists
            }           // main

            // copy new lists back into savegame for dlc content
            normalDifficulty_DLC    = new DifficultyInfo(existingNormTracks.Count);
            normalDifficulty_DLC.trackInfo = existingNormTracks.ToArray();
            normalDifficulty_DLC.numTracksStored = existingNormTracks.Count;

            advancedDifficulty_DLC = new DifficultyInfo(existingAdvancedTracks.Count );
            advancedDifficulty_DLC.trackInfo = existingAdvancedTracks.ToArray();
            advancedDifficulty_DLC.numTracksStored = existingAdvancedTracks.Count;

            masterDifficulty_DLC = new DifficultyInfo(existingMasterTracks.Count);
            masterDifficulty_DLC.trackInfo = existingMasterTracks.ToArray();
            masterDifficulty_DLC.numTracksStored = existingMasterTracks.Count;
        }

        // Hack- needed to step around boot process by allowing singleton of SaveGameInfoSteam to set this when creating master savegame entity
        public void SetTrackDatabase(TrackDatabase db) { trackDatabase = db; }

        // =========================================================================================
        // accessors

        public int GetTrackBestScore(GameDifficulty difficulty, int trackID) {
            // Searches the base record for the difficulty first and the DLC record only when the
            // ID was not found there; a track in neither, or an unrecognised difficulty, yields 0.
            // GetTrackBestStars and GetTrackNumAttempts use the same two-stage search.
            int bestScore = 0;
            DifficultyInfo incDifficulty = null;
	        DifficultyInfo incDifficulty_DLC = null;
	        bool foundTrack = false;
	
	        // get difficulty track list
            switch( difficulty ) {
                case GameDifficulty.normalDifficulty:       incDifficulty = normalDifficulty;   break;
                case GameDifficulty.advancedDifficulty:     incDifficulty = advancedDifficulty; break;
                case GameDifficulty.masterDifficulty:       incDifficulty = masterDifficulty;   break; }

			if (incDifficulty != null) {
				foreach (TrackInfo trackInfo in incDifficulty.trackInfo) {
                    if (trackInfo.trackID == trackID) {
                        bestScore = trackInfo.bestScore;
                        foundTrack = true;
                        break;
                    }
                }
            }

	        // nothing found in earlier lists, check the DLC ones
	        if ( !foundTrack ) {
	
		        switch( difficulty ) {
			        case GameDifficulty.normalDifficulty:	    incDifficulty_DLC = normalDifficulty_DLC;   break;
			        case GameDifficulty.advancedDifficulty:	    incDifficulty_DLC = advancedDifficulty_DLC; break;
			        case GameDifficulty.masterDifficulty:	    incDifficulty_DLC = masterDifficulty_DLC;   break; }
			
		        if (incDifficulty_DLC != null) {
			        foreach (TrackInfo trackInfo in incDifficulty_DLC.trackInfo) {
				        if (trackInfo.trackID == trackID) {
					        bestScore = trackInfo.bestScore;
					        break;
				        }
			        }
		        }
	        }

            return bestScore;
        }

	
        public int GetTrackBestStars(GameDifficulty difficulty, int trackID) {
            // Same two-stage lookup as GetTrackBestScore, returning bestStars instead.
            int bestStars = 0;
            DifficultyInfo incDifficulty = null;
	        DifficultyInfo incDifficulty_DLC = null;
	        bool foundTrack = false;

	        // get difficulty track list
	        switch( difficulty ) {
                case GameDifficulty.normalDifficulty:       incDifficulty = normalDifficulty;   break;
                case GameDifficulty.advancedDifficulty:     incDifficulty = advancedDifficulty; break;
                case GameDifficulty.masterDifficulty:       incDifficulty = masterDifficulty;   break; }

	        // check the trackList
            if (incDifficulty != null) {
                foreach (TrackInfo trackInfo in incDifficulty.trackInfo) {
                    if (trackInfo.trackID == trackID) {
                        bestStars = trackInfo.bestStars;
                        foundTrack = true;
                        break;
                    }
                }
            }

	        // nothing found in earlier lists, check the DLC ones
	        if ( !foundTrack ) {
	
		        switch( difficulty ) {
			        case GameDifficulty.normalDifficulty:	    incDifficulty_DLC = normalDifficulty_DLC;   break;
			        case GameDifficulty.advancedDifficulty:	    incDifficulty_DLC = advancedDifficulty_DLC; break;
			        case GameDifficulty.masterDifficulty:	    incDifficulty_DLC = masterDifficulty_DLC;   break; }
			
		        if (incDifficulty_DLC != null) {
			        foreach (TrackInfo trackInfo in incDifficulty_DLC.trackInfo) {
				        if (trackInfo.trackID == trackID) {
					        bestStars = trackInfo.bestStars;
 					        break;
				        }
			        }
		        }
	        }

            return bestStars;
        }

	    
        public int GetTrackNumAttempts(int trackID, GameDifficulty difficulty) {
            int numAttempts = 0;
	        // Unlike the two getters above, an unrecognised difficulty falls back to the normal
	        // base record here, while the DLC stage finds nothing for it because its record stays
	        // null.
	        DifficultyInfo incDifficulty = normalDifficulty;
	        DifficultyInfo incDifficulty_DLC = null;
	        bool foundTrack = false;

	        // get difficulty track list
	        switch (difficulty ){
                case GameDifficulty.normalDifficulty:       incDifficulty = normalDifficulty;   break;
                case GameDifficulty.advancedDifficulty:     incDifficulty = advancedDifficulty; break;
                case GameDifficulty.masterDifficulty:       incDifficulty = masterDifficulty;   break; }

	        // check the trackList
            if (incDifficulty != null) {
                foreach (TrackInfo trackInfo in incDifficulty.trackInfo) {
                    if (trackInfo.trackID == trackID) {
                        numAttempts = trackInfo.numAttempts;
                        foundTrack = true;
                        break;
                    }
                }
            }

	        // nothing found in earlier lists, check the DLC ones
	        if ( !foundTrack ) {
		        switch( difficulty ) {
			        case GameDifficulty.normalDifficulty:	    incDifficulty_DLC = normalDifficulty_DLC;   break;
			        case GameDifficulty.advancedDifficulty:	    incDifficulty_DLC = advancedDifficulty_DLC; break;
			        case GameDifficulty.masterDifficulty:	    incDifficulty_DLC = masterDifficulty_DLC;   break; }

		        if (incDifficulty_DLC != null) {
			        foreach (TrackInfo trackInfo in incDifficulty_DLC.trackInfo) {
				        if (trackInfo.trackID == trackID) {
					        numAttempts = trackInfo.numAttempts;
					        break;
				        }
			        }
		        }
	        }

            return numAttempts;
        }


        public int GetTotalStarsForDifficulty(GameDifficulty difficulty) {
            // Sums bestStars over the whole base record and the whole DLC record of the
            // difficulty; an unrecognised difficulty gives 0.
            int totalStars = 0;
            DifficultyInfo incDifficulty = null;
	        DifficultyInfo incDifficulty_DLC = null;

            switch (difficulty) {
                case GameDifficulty.normalDifficulty:       incDifficulty = normalDifficulty;   break;
                case GameDifficulty.advancedDifficulty:     incDifficulty = advancedDifficulty; break;
                case GameDifficulty.masterDifficulty:       incDifficulty = masterDifficulty;   break; }

            if (incDifficulty != null) {
                foreach (TrackInfo trackInfo in incDifficulty.trackInfo) {
                    totalStars += trackInfo.bestStars;
                }
            }

	        switch (difficulty) {
		        case GameDifficulty.normalDifficulty:	    incDifficulty_DLC = normalDifficulty_DLC;   break;
		        case GameDifficulty.advancedDifficulty:	    incDifficulty_DLC = advancedDifficulty_DLC; break;
		        case GameDifficulty.masterDifficulty:	    incDifficulty_DLC = masterDifficulty_DLC;   break; }
	
	        if (incDifficulty_DLC != null) {
		        foreach (TrackInfo trackInfo in incDifficulty_DLC.trackInfo) {
			        totalStars += trackInfo.bestStars;
		        }
	        }
            return totalStars;
        }

        /// <summary>
        /// Both overloads pass straight through to secretsFound, which CreateDefault sets;
        /// SecretFound is the one that checks it for null first.
        /// </summary>
        public int  GetTotalSecretsFound() {
            return ( secretsFound.NumSecretsDiscovered() );
        }

        public int GetTotalSecretsFound(int trackID) {
            return (secretsFound.NumSecretsDiscovered(trackID));
        }

        public void SecretFound(TrackDatabase.TrackSecret theSecret) {
            if ( secretsFound != null )
                secretsFound.SecretFound( theSecret );
        }

        /// <summary>
        /// Keeps the higher of stored and new values for score and stars separately, so a run can
        /// raise the stars without beating the score. Example: stored 5000 and 2 stars, new 4800
        /// and 3 stars leaves 5000 and 3 and saves. The base record is searched first, the DLC
        /// record only when the ID is not there.
        /// </summary>
        public void UpdateScore(string trackSceneName, GameDifficulty difficulty, int score, int stars) {           

            // get the unique ID of the track from the scene name
            int scnID = trackDatabase.GetTrackIDFromSceneName(trackSceneName);
            
            //find the track in the difficulty data and update
            DifficultyInfo incDifficulty = normalDifficulty;
	        // These starting values only matter for an unrecognised difficulty, which then uses
	        // the normal records.
	        DifficultyInfo incDifficulty_DLC = normalDifficulty_DLC;
	        bool foundTrack = false;

	        switch (difficulty){
                case GameDifficulty.normalDifficulty:       incDifficulty = normalDifficulty;   break;
                case GameDifficulty.advancedDifficulty:     incDifficulty = advancedDifficulty; break;
                case GameDifficulty.masterDifficulty:       incDifficulty = masterDifficulty;   break; }

            // Precondition: the chosen base record is non-null, as CreateDefault and a successful
            // load leave it.
            foreach (TrackInfo trackInfo in incDifficulty.trackInfo) {
                if (trackInfo.trackID == scnID) {
			        foundTrack = true;
			        bool dirtied = false;
                    if (score > trackInfo.bestScore) {
                        trackInfo.bestScore = score;
                        dirtied = true;

                    }
                    if (stars > trackInfo.bestStars) {
				        trackInfo.bestStars = stars;
				        dirtied = true;
                    }

                    // Secrets found during the run force a save even with no new best, so they
                    // reach storage; the platform flag is cleared only after Save, so the next run
                    // starts with it reset.
                    if (Platform.HaveSecretsBeenFoundThisAttempt()) {
                        dirtied = true;
                    }

                    if ( dirtied ) { 
				        Save();
                        Platform.ClearSecretsFoundFlag();
					}

					break;
                }
            }

	        if ( !foundTrack ){
		
		        switch (difficulty){
			        case GameDifficulty.normalDifficulty:	    incDifficulty_DLC = normalDifficulty_DLC;   break;
			        case GameDifficulty.advancedDifficulty:	    incDifficulty_DLC = advancedDifficulty_DLC; break;
			        case GameDifficulty.masterDifficulty:	    incDifficulty_DLC = masterDifficulty_DLC;   break; }

		        // In the DLC stage only a better score or star count triggers Save.
		        if (incDifficulty_DLC != null) {
			        foreach (TrackInfo trackInfo in incDifficulty_DLC.trackInfo) {
				        if (trackInfo.trackID == scnID) {                
				
					        bool dirtied = false;
					        if (score > trackInfo.bestScore) {
						        trackInfo.bestScore = score;
						        dirtied = true;
					        }
					        if (stars > trackInfo.bestStars) {
						        trackInfo.bestStars = stars;
						        dirtied = true;
					        }   
					        if ( dirtied ) { Save(); }
					        break;
				        }
			        }
		        }
	        }
        }

	    /// <summary>
	    /// Nothing else needs changing: SerialiseToByteArray reads the live language from Platform,
	    /// so a save is all it takes to store a language change.
	    /// </summary>
	    public void UpdateLanguage() {
		    Save();
	    }

        public void TutorialPlayed() {
            tutorialPlayedFlag = 1;
            Save();
        }

        public bool HasTutorialBeenPlayed() {
            return (tutorialPlayedFlag > 0);
        }  

	    public void CreditsShownAtEnd()
	    {
		    creditsShownAtEnd = 1;
		    Save();
	    }

    	public bool HaveCreditsBeenShownAtEnd()
	    {
		    return (creditsShownAtEnd > 0);
	    }


        public void UpdateAttempts(string trackSceneName, GameDifficulty difficulty) {

            // get the unique ID of the track from the scene name
            bool dirtied = false;
            DifficultyInfo incDifficulty = normalDifficulty;
	        DifficultyInfo incDifficulty_DLC = normalDifficulty_DLC;

            // lastTrackPlayed and lastDifficultySelected change in memory even when the track is
            // not found, but then no Save follows, so they reach storage only with a later save.
            lastTrackPlayed = trackDatabase.GetTrackIDFromSceneName(trackSceneName);
            lastDifficultySelected = (int)difficulty;

            switch (difficulty) {
                case GameDifficulty.normalDifficulty:       incDifficulty = normalDifficulty;       break;
                case GameDifficulty.advancedDifficulty:     incDifficulty = advancedDifficulty;     break;
                case GameDifficulty.masterDifficulty:       incDifficulty = masterDifficulty;       break; }

            // The increment lands on the TrackInfo object held in the record; dirtied doubles as
            // the found flag that decides whether the DLC record is searched.
            foreach (TrackInfo trackInfo in incDifficulty.trackInfo) {
                if (trackInfo.trackID == lastTrackPlayed) {
                    trackInfo.numAttempts++;    //  found track to update, no need to re-write the value
                    dirtied = true;
                    break;
                }
            }

	        if ( !dirtied ) {
		   
		        switch (difficulty) {
			        case GameDifficulty.normalDifficulty:	    incDifficulty_DLC = normalDifficulty_DLC;   break;
			        case GameDifficulty.advancedDifficulty:	    incDifficulty_DLC = advancedDifficulty_DLC; break;
			        case GameDifficulty.masterDifficulty:	    incDifficulty_DLC = masterDifficulty_DLC;   break; }
		
		        if (incDifficulty_DLC != null) {
			        foreach (TrackInfo trackInfo in incDifficulty_DLC.trackInfo) {
				        if (trackInfo.trackID == lastTrackPlayed) {
					        trackInfo.numAttempts++;    //  found track to update, no need to re-write the value
					        dirtied = true;
					        break;
				        }
			        }
		        }
	        }

            if (dirtied) {
                Save();
            }
        }

        /// <summary>
        /// Builds the file image: a header of version then checksum, 4 bytes each, followed by the
        /// payload that the checksum covers. Payload order is language, volume, last track, last
        /// difficulty, tutorial flag, credits flag, graphics word, control settings and ship ID as
        /// nine 4-byte ints, then the normal, advanced and master records, the secrets data, an
        /// optional DLC tracks block and an optional DLC secrets block. DeserialiseFromByteArray
        /// reads in exactly this order, so the two must change together; ints are written with
        /// BitConverter in the machine's byte order.
        /// </summary>
        private byte[] SerialiseToByteArray() {

            List<byte>    result = new List<byte>();
            List<byte> fileBytes = new List<byte>();
            
            // Language, rumble and volume are refreshed from Platform before writing, so a save
            // also updates these fields on the object itself.
            languageSelected = Platform.GetLanguageIDFromCode(Platform.GetCurrentLanguage());
            fileBytes.AddRange(BitConverter.GetBytes(languageSelected));
			// Inverts the platform's 0-1 intensity into 0-1000: 0.75 gives 1000 - 750 = 250, which
			// loading turns back into (1000 - 250) / 1000 = 0.75.
			SetRumbleIntensity((uint)Mathf.Clamp(1000 - (int)(Platform.MasterRumbleIntensity * 1000), 0, 1000));

			int desiredVolume = Platform.DesiredVolumeLevel;
			// When a shadow volume is set it overrides a differing desired volume; without one, an
			// error is logged and the desired volume is written.
			if( Platform.IsShadowVolumeSet() ){						
				int shadowVolume = Platform.GetShadowVolume();
				if ( shadowVolume != desiredVolume){
					Debug.LogError(string.Format("Shadow volume {0} does not match volume to be written to savegame {1}", shadowVolume, desiredVolume));
					desiredVolume = Platform.GetShadowVolume();
				}
			}
			else{
				Debug.LogError("PLatform.shadowVolume hasn't been set, but a save is taking place???");
			}
            volumeLevel = desiredVolume;
            fileBytes.AddRange( BitConverter.GetBytes(desiredVolume));
	
            fileBytes.AddRange( BitConverter.GetBytes(lastTrackPlayed));
            fileBytes.AddRange( BitConverter.GetBytes(lastDifficultySelected));
            fileBytes.AddRange( BitConverter.GetBytes(tutorialPlayedFlag));
	        fileBytes.AddRange( BitConverter.GetBytes(creditsShownAtEnd));

	        fileBytes.AddRange( BitConverter.GetBytes(graphicsQuality_encoded));        // replaced graphicsQuality with generically bit-encoded field

	        fileBytes.AddRange( BitConverter.GetBytes(controlSettings));                // rumble and control options

	        fileBytes.AddRange( BitConverter.GetBytes(currentSelectedShipID));	        // Current ship =============== BEFORE this is where difficulties begin

            // The loader reads a 4-byte track count at the start of each record before handing the
            // rest to DifficultyInfo, so these bytes have to begin with that count.
            fileBytes.AddRange( normalDifficulty.SerialiseToByteArray());
            fileBytes.AddRange( advancedDifficulty.SerialiseToByteArray());
            fileBytes.AddRange( masterDifficulty.SerialiseToByteArray());
            fileBytes.AddRange( secretsFound.SerialiseToByteArray() );

	        // The DLC tracks block is written only when the normal DLC record holds at least one
	        // track and all three records exist; its marker is followed directly by the three
	        // records, with no length field.
	        if (normalDifficulty_DLC != null && normalDifficulty_DLC.numTracksStored > 0
				&& advancedDifficulty_DLC != null && masterDifficulty_DLC != null ) {

				Debug.LogError("ADDING DLC TO SAVEGAME!!!");
                fileBytes.AddRange(BitConverter.GetBytes(kDLCTrack_Marker ));					// marker
		        fileBytes.AddRange(normalDifficulty_DLC.SerialiseToByteArray());				// normal
		        fileBytes.AddRange(advancedDifficulty_DLC.SerialiseToByteArray());				// advanced
		        fileBytes.AddRange(masterDifficulty_DLC.SerialiseToByteArray());				// master
	        }

            Platform plat = Platform.Get();
	        // The DLC secrets block is length-prefixed, which lets the loader bounds-check it and
	        // skip it when the platform has no DLC secrets object.
	        if ( plat != null && plat.dlcSecrets != null && plat.dlcSecrets.TotalSecrets() > 0 ) {
	        	
		        // write marker    
                byte[] bytesMarker             = BitConverter.GetBytes(kDLCSecrets_Marker);
                byte[] bytesDLCSecrets         = plat.dlcSecrets.SerialiseToByteArray();        
                byte[] bytesDLCSecrets_Length  = BitConverter.GetBytes(bytesDLCSecrets.Length);
	        	
		        Debug.LogError("ADDING DLC SECRETS TO SAVEGAME!!!");
		        fileBytes.AddRange(bytesMarker);                // 4 bytes for the identifying marker
		        fileBytes.AddRange(bytesDLCSecrets_Length);     // 4 bytes for the length [not strictly required but greatly improves reading robustness]
		        fileBytes.AddRange(bytesDLCSecrets);            // N bytes (not counted in header)
	        }

            // The header is assembled last because the checksum needs the finished payload bytes.
            int saveGameVersionID = SAVEGAME_VERSION_ID;

            // VERSION OF SAVE GAME -  IS ALWAYS FIRST ITEM
            result.AddRange( BitConverter.GetBytes(saveGameVersionID));     // sizeof(uint32)

            // buffer checksum is calculated on the bytes in the fileBytes list   
            saveChecksum = Platform.Checksum(fileBytes);                    // CRC
            result.AddRange(BitConverter.GetBytes(saveChecksum));           // sizeof(uint32)
  
            // now we attach the outputted bytes from the files to the header
            return Platform.CombineByteArray( result.ToArray(), fileBytes.ToArray());
        }


        // Local use only, serialising data is read to plonk the decoded
        private static SaveGameInfo DeserialiseFromByteArray(byte[] source, TrackDatabase trackDB) {

            // Parses a buffer laid out as SerialiseToByteArray writes it into a fresh instance
            // pre-filled by CreateDefault, so any field not reached keeps its default. The
            // do/while runs once and serves as an exit point: each failure breaks out early and
            // the partly filled object is still returned, while reaching the end sets
            // saveGameResult and ends the loop. Many fields are pushed to Platform as they are
            // read, so loading applies language, volume, difficulty, graphics and rumble as a side
            // effect.
            bool saveGameResult             = false;

            int currentByteIndex            = 0;
            int incomingNumSecretsToRead    = 0;

            SaveGameInfo incSaveGame = new SaveGameInfo();
            // CreateDefault needs the database to size the base records; its output supplies the
            // fallbacks for everything below and the secretsFound instance that later reads the
            // secrets block.
            incSaveGame.SetTrackDatabase(trackDB);
            incSaveGame.CreateDefault(trackDB);


            int expectedBytes = 0;
            int totalSize = source.Length;


            Debug.Log("Loading started..." + Time.realtimeSinceStartup);
            // If we have any failures at any point it rolls out here gracefully
            do {

                // Version of save file
                expectedBytes = sizeof(int);
                // Every fixed field uses the same guard: with fewer than 4 bytes left, an error is
                // logged and the parse breaks out, keeping defaults for this and all later fields.
                if (currentByteIndex + expectedBytes <= totalSize) { 
                    int potentialVersionID = BitConverter.ToInt32(source, currentByteIndex);
                    currentByteIndex += expectedBytes;
                    // A version mismatch abandons the whole parse, so the returned object holds
                    // only defaults.
                    if (potentialVersionID == SAVEGAME_VERSION_ID) {
                        incSaveGame.versionID = potentialVersionID;
                    }
                    else {
                        Debug.LogError(string.Format("Version mismatch detected in SaveGame, should be: {0}   actually is: {1}", SAVEGAME_VERSION_ID, potentialVersionID));
                        break;
                    }
                }
                else {
                    Debug.LogError("There aren't enough bytes left in the save file to feed this parameter: 'versionID'");
                    break;
                }

                expectedBytes = sizeof(int);
                if (currentByteIndex + expectedBytes <= totalSize) { 
                    incSaveGame.saveChecksum = BitConverter.ToInt32(source, currentByteIndex);
                    currentByteIndex += expectedBytes;
                }
                else {
                    Debug.LogError("There aren't enough bytes left in the save file to feed this parameter: 'saveChecksum'");
                    break;
                }

                expectedBytes = sizeof(int);
                if (currentByteIndex + expectedBytes <= totalSize) { 
                    incSaveGame.languageSelected = BitConverter.ToInt32(source, currentByteIndex);
                                               // The stored language is applied to Platform
                                               // straight away.
                                               Platform.SetLanguage(Platform.GetLanguageCodeFromID(incSaveGame.languageSelected));
                    currentByteIndex += expectedBytes;
                }
                else {
                    Debug.LogError("There aren't enough bytes left in the save file to feed this parameter: 'languageSelected'");
                    break;
                }

                expectedBytes = sizeof(int);
                if (currentByteIndex + expectedBytes <= totalSize) { 
                    incSaveGame.volumeLevel = BitConverter.ToInt32(source, currentByteIndex);
                    // A shadow volume already set on Platform wins over the file's value;
                    // otherwise the file's value becomes the shadow volume. Either way the result
                    // is applied as both the desired and the current master volume.
                    if( Platform.IsShadowVolumeSet() )
					{						
						int shadowVolume = Platform.GetShadowVolume();
						if ( shadowVolume != incSaveGame.volumeLevel){
							Debug.LogError(string.Format("Shadow volume {0} does not match volume read from savegame {1}", shadowVolume, incSaveGame.volumeLevel));
							incSaveGame.volumeLevel = Platform.GetShadowVolume();
						}
					}
					else
					{
						Platform.SetShadowVolume(incSaveGame.volumeLevel);
					}
					Platform.SetDesiredVolumeLevel(incSaveGame.volumeLevel);
					Platform.SetCurrentMasterVolumeLevel(incSaveGame.volumeLevel);
                    currentByteIndex += expectedBytes;
                }
                else {
                    Debug.LogError("There aren't enough bytes left in the save file to feed this parameter: 'volumeLevel'");
                    break;
                }

                expectedBytes = sizeof(int);
                if (currentByteIndex + expectedBytes <= totalSize) { 
                    incSaveGame.lastTrackPlayed = BitConverter.ToInt32(source, currentByteIndex);
                    currentByteIndex += expectedBytes;
                }
                else {
                    Debug.LogError("There aren't enough bytes left in the save file to feed this parameter: 'lastTrackPlayed'");
                    break;
                }

                expectedBytes = sizeof(int);
                if (currentByteIndex + expectedBytes <= totalSize) { 
                    incSaveGame.lastDifficultySelected = BitConverter.ToInt32(source, currentByteIndex);
                    // Only values up to 3 are passed to Platform; the raw value stays on the
                    // object either way.
                    if (incSaveGame.lastDifficultySelected <= 3)
                        Platform.SetCurrentDifficulty((GameDifficulty)incSaveGame.lastDifficultySelected);
                    currentByteIndex += expectedBytes;
                }
                else {
                    Debug.LogError("There aren't enough bytes left in the save file to feed this parameter: 'lastDifficultySelected'");
                    break;
                }

                expectedBytes = sizeof(int);
                if (currentByteIndex + expectedBytes <= totalSize) { 
                    incSaveGame.tutorialPlayedFlag = BitConverter.ToInt32(source, currentByteIndex);
                    currentByteIndex += expectedBytes;
                }
                else {
                    Debug.LogError("There aren't enough bytes left in the save file to feed this parameter: 'tutorialPlayedFlag'");
                    break;
                }

	            expectedBytes = sizeof(int);
	            if (currentByteIndex + expectedBytes <= totalSize) { 
		            incSaveGame.creditsShownAtEnd = BitConverter.ToInt32(source, currentByteIndex);
		            currentByteIndex += expectedBytes;
	            }
	            else {
		            Debug.LogError("There aren't enough bytes left in the save file to feed this parameter: 'creditsShownAtEnd'");
		            break;
	            }

                expectedBytes = sizeof(int);
                if (currentByteIndex + expectedBytes <= totalSize) {
                    incSaveGame.graphicsQuality_encoded = BitConverter.ToInt32(source, currentByteIndex);  // use of signed not important, value never rolls
                    // Zero is treated as missing and replaced by the 80% default with both flags
                    // off, rather than loading a percentage of 0.
                    if(incSaveGame.graphicsQuality_encoded == 0)
					{
                        incSaveGame.graphicsQuality_encoded = 80;
					}
                    // The decoded parts go to Platform and take effect through
                    // UpdateGraphicalQuality.
                    Platform.GraphicsPercentage   = incSaveGame.GraphicsPercentage;
                    Platform.GraphicsVSync        = incSaveGame.GraphicsVSync;
                    Platform.GraphicsNativeResolution = incSaveGame.GraphicsNativeResolution;
                    Platform.UpdateGraphicalQuality();
                    currentByteIndex += expectedBytes;
                }
                else {
                    Debug.LogError("There aren't enough bytes left in the save file to feed this parameter: 'graphicsQuality'");
                    break;
                }

	            expectedBytes = sizeof(int);
	            if (currentByteIndex + expectedBytes <= totalSize) { 
		            incSaveGame.controlSettings = BitConverter.ToInt32(source, currentByteIndex);
		            // Undoes the inversion done at save time: stored 250 gives (1000 - 250) / 1000
		            // = 0.75; Clamp01 keeps the result within 0-1, so a stored value above 1000
		            // gives 0.
		            float rumbleIntensity = Mathf.Clamp01((1000-incSaveGame.GetRumbleIntensity()) / 1000.0f);
		            Platform.MasterRumbleIntensity    = rumbleIntensity;
		            currentByteIndex += expectedBytes;
	            }	
                else {
                    Debug.LogError("There aren't enough bytes left in the save file to feed this parameter: 'rumbleIntensity'");
                    break;
                }

                expectedBytes = sizeof(int);
                if (currentByteIndex + expectedBytes <= totalSize) { 
                    incSaveGame.currentSelectedShipID = BitConverter.ToInt32(source, currentByteIndex);     // use of signed not important, no state transitions involved
                    currentByteIndex += expectedBytes;
                }
                else {
                    Debug.LogError("There aren't enough bytes left in the save file to feed this parameter: 'menuOption_5'");
                    break;
                }

                // Unlike the fixed fields, a record with no count left is skipped without breaking
                // out, keeping the CreateDefault record; the count sizes the new DifficultyInfo,
                // and a record it fails to read ends the parse.
                expectedBytes = sizeof(int) * 1;                // initial "trackCount" value is 4-bytes at offset 0
                if (currentByteIndex + expectedBytes <= totalSize) { 
                    int numStored = BitConverter.ToInt32(source, currentByteIndex);     // use of signed not important, value never rolls
                    currentByteIndex += expectedBytes;
                    DifficultyInfo normalRead = new DifficultyInfo(numStored);
                    if (normalRead.DeserialiseFromByteArray(source, ref currentByteIndex) == false) {
                        Debug.LogError("Savegame: failed to get normal tracks");
                        break;  // bail out, load failed
                    }
                    // The default record is replaced only after a successful read.
                    incSaveGame.normalDifficulty = normalRead;
                }

                expectedBytes = sizeof(int) * 1;                // initial "trackCount" value is 4-bytes at offset 0
                if (currentByteIndex + expectedBytes <= totalSize) {
                    int numStored = BitConverter.ToInt32(source, currentByteIndex);     // use of signed not important, value never rolls
                    currentByteIndex += expectedBytes;
                    DifficultyInfo advancedRead = new DifficultyInfo(numStored);
                    if (advancedRead.DeserialiseFromByteArray(source, ref currentByteIndex) == false) {
                        Debug.LogError("Savegame: failed to get advanced tracks");
                        break; // bail out, load failed
                    }
                    incSaveGame.advancedDifficulty = advancedRead;
                }

                expectedBytes = sizeof(int) * 1;                // initial "trackCount" value is 4-bytes at offset 0
                if (currentByteIndex + expectedBytes <= totalSize) { 
                    int numStored = BitConverter.ToInt32(source, currentByteIndex);     // use of signed not important, value never rolls
                    currentByteIndex += expectedBytes;
                    DifficultyInfo masterRead = new DifficultyInfo(numStored);
                    if (masterRead.DeserialiseFromByteArray(source, ref currentByteIndex) == false) {
                        Debug.LogError("Savegame: failed to get master tracks");
                        break; // bail out, load failed
                    }
                    incSaveGame.masterDifficulty = masterRead;
                }

                // The secret count read here is passed to the reader on the default secretsFound;
                // a non-null result replaces secretsFound with one built from it, otherwise the
                // default stays.
                expectedBytes = sizeof(int);                    // total number of secrets to expect from the save
                if (currentByteIndex + expectedBytes <= totalSize) { 
                    incomingNumSecretsToRead = BitConverter.ToInt32(source, currentByteIndex);     // signed is OK
                    currentByteIndex += expectedBytes;

                    short [] secrets = incSaveGame.secretsFound.DeserialiseFromByteArray(source, ref currentByteIndex, incomingNumSecretsToRead);
                    if ( secrets != null ) { incSaveGame.secretsFound = new SecretsFound(trackDB, secrets); }
                }

                // ============================================== Peel off the ADDITIONAL DLC BLOCK here

                expectedBytes   = sizeof(int) * 2;              // (marker) + (section size)
                // Walks the optional trailing blocks until fewer than 8 bytes remain, a block
                // fails or its marker is unrecognised; each block starts with a 4-byte marker, and
                // only the DLC secrets block carries a length after it.
                while ((currentByteIndex + expectedBytes) <= totalSize) {      // we should always have at least 8 bytes left (even if there is no secret data)

                    int marker      = BitConverter.ToInt32(source, currentByteIndex);
                    currentByteIndex+= sizeof(int);
                    // For the DLC tracks marker this second int is not a length: the index is not
                    // moved past it, so Process__DLCSaves reads it as the normal DLC record's
                    // track count, and the log prints the size as ???.
                    int blockSize   = BitConverter.ToInt32(source, currentByteIndex);

                    if ( marker != kDLCTrack_Marker) {
                        currentByteIndex+= sizeof(int);     // jump forward to data payload
                        Debug.Log(string.Format("Block type: {0} Size: {1}\n\rCurrentIndex = {2} Remaining bytes = {3}", BlockName(marker), blockSize, currentByteIndex, totalSize - currentByteIndex) );
                        // A block claiming more bytes than remain ends the walk; the load still
                        // goes on to finish as a success.
                        if (currentByteIndex + blockSize > totalSize) {
                            Debug.LogError(string.Format("Processing block of type: {0} failed...insufficient remaining bytes", BlockName(marker)));
                            break;
                        }
                    }
                    else
                        Debug.Log(string.Format("Block type: {0} Size: ???\n\rCurrentIndex = {1} Remaining bytes = {2}", BlockName(marker), currentByteIndex, totalSize - currentByteIndex) );
                

                    bool result = false;
                    switch(marker) {
                        case kDLCTrack_Marker:  result = Process__DLCSaves(ref incSaveGame, ref source, ref currentByteIndex, totalSize);                       break;
                        case kDLCSecrets_Marker:result = Process__DLCSecrets(ref incSaveGame, ref source, ref currentByteIndex, totalSize, blockSize);         break;
                        // An unrecognised marker leaves result false, which ends the walk through
                        // the check below.
                        default: 
                            result = false;
                            Debug.LogError(string.Format("Unrecognised block type: {0}", BlockName(marker)));
                            break;      // unrecognised, quit loop
                    }
                    
                    // Block failures only stop further blocks from being read; the parse still
                    // completes and returns the object.
                    if (result == false) {
                        Debug.LogError(string.Format("Processing block of type: {0} failed...", BlockName(marker)));
                        break;      // main save reading loop
                    }

                }

	            // Merges any DLC tracks the database lists but the file lacked, so tracks added to
	            // dlcEntries since the file was written gain blank records.
	            incSaveGame.AddDLCTracksToSavegame();

	            Debug.Log("Loading complete..." + Time.realtimeSinceStartup);
                saveGameResult = true;

            } while(!saveGameResult); // Error/success loop

            return incSaveGame;
        }

        // sub-block processing helpers:

        // process the block and modify the save game info provided
        private static bool Process__DLCSecrets(ref SaveGameInfo sgi, ref byte[] source, ref int currentByteIndex, int totalSize, int blockSize) {

            // DEPENDENCY: It is important here that the value 'trackDatabase' has been set on this object.
            // If it has not then our resultant structure here will be BAD.
            Platform plat = Platform.Get();
            // Always reports success: with a platform DLC secrets object the payload is handed to
            // it, otherwise the length already bounds-checked by the caller is skipped.
            if (plat != null && plat.dlcSecrets != null)
                plat.dlcSecrets.ConstructFromByteArray( ref source, ref currentByteIndex, blockSize);
            else
                currentByteIndex += blockSize;      // jump forward

            return true;
        }

        // process the block and modify the save game info provided
        private static bool Process__DLCSaves(ref SaveGameInfo sgi, ref byte[] source, ref int currentByteIndex, int totalSize) {
            // Reads the three DLC records in normal, advanced, master order, each as a 4-byte
            // count then DifficultyInfo's data; a record with under 4 bytes left is skipped and
            // keeps its previous value from CreateDefault's merge, while a failed DifficultyInfo
            // read returns false and ends the block walk.
            const int    expectedBytes      = sizeof(int);
            if (currentByteIndex + expectedBytes <= totalSize) { 
                int numStored = BitConverter.ToInt32(source, currentByteIndex);     // use of signed not important, value never rolls
                currentByteIndex += expectedBytes;
                sgi.normalDifficulty_DLC = new DifficultyInfo(numStored);
                if (sgi.normalDifficulty_DLC.DeserialiseFromByteArray(source, ref currentByteIndex) == false) {
                    Debug.LogError("Savegame: failed to get normal DLC tracks");
                    return false;  // bail out, load failed
                }
            }

            // ADVANCED, DLC
            if (currentByteIndex + expectedBytes <= totalSize) {
                int numStored = BitConverter.ToInt32(source, currentByteIndex);     // use of signed not important, value never rolls
                currentByteIndex += expectedBytes;
                sgi.advancedDifficulty_DLC = new DifficultyInfo(numStored);
                if (sgi.advancedDifficulty_DLC.DeserialiseFromByteArray(source, ref currentByteIndex) == false) {
                    Debug.LogError("Savegame: failed to get advanced DLC tracks");
                    return false; // bail out, load failed
                }
            }

            // MASTER, DLC
            if (currentByteIndex + expectedBytes <= totalSize) { 
                int numStored = BitConverter.ToInt32(source, currentByteIndex);     // use of signed not important, value never rolls
                currentByteIndex += expectedBytes;
                sgi.masterDifficulty_DLC = new DifficultyInfo(numStored);
                if (sgi.masterDifficulty_DLC.DeserialiseFromByteArray(source, ref currentByteIndex) == false) {
                    Debug.LogError("Savegame: failed to get master DLC tracks");
                    return false; // bail out, load failed
                }
            }

            return true;
        }


	// =====================================================================================================

        // Loading implementation isn't necessarily sync, may require web calls etc
        //
        public static void Load(TrackDatabase trackDB, OnLoadComplete completionCallback) {
            trackDatabase = trackDB;
            loadCompletedCallback = completionCallback;
            // Both values are stored statically first so the load path and its callback can see
            // them; the Platform_Load shown here runs synchronously, so the callback fires before
            // Load returns.
            Platform_Load(trackDB);
        }
        
        /// <summary>
        /// The callback receives a user ID, 0 from Platform_Load, and the loaded or freshly created
        /// save.
        /// </summary>
        public delegate void OnLoadComplete(int UserID, SaveGameInfo saveGame);

        // nb. This function is blocking, so expect delays on some platforms
        public void Save()
        {
            // Every call rewrites the whole file; there is no partial save.
            Platform_Save();
        }

        #region PLATFORMS

        //------------------------------------------------------------------
        // STEAM CLOUD STORAGE
        static string k_saveFile = "savegame.dat";

        private static void Platform_Initialise() {
            Platform.Log("SaveGameInfo.Platform_Initialise");
        }

        private void Platform_Save() {
            byte[] buffer = SerialiseToByteArray();    

            // A failed write only logs an error; the in-memory state is kept and the next Save
            // writes everything again.
            bool success = SteamRemoteStorage.FileWrite(k_saveFile, buffer, buffer.Length);
            if( success ) {            
            }
            else {
                Debug.LogError("Failed to save game to " + k_saveFile);
            }
        } 

        private static void Platform_Load(TrackDatabase trackDB) {
            SaveGameInfo saveGameInfo = null;

            // Three outcomes: a full read is parsed, and even a parse that stops early yields a
            // usable object; a short read or a missing file creates defaults and saves them at
            // once, replacing any unreadable file.
            if (SteamRemoteStorage.FileExists(k_saveFile)) {
                // The size both allocates the buffer and is compared with the byte count FileRead
                // returns; any shortfall counts as a corrupt save.
                int handle = SteamRemoteStorage.GetFileSize(k_saveFile);                        // Gets the file size in bytes of a explicit filename
                byte[] buffer = new byte[handle];
                if (handle == SteamRemoteStorage.FileRead(k_saveFile, buffer, handle)) {       // Reads the bytes for a file out of the Steam Cloud folder for this game.
                    saveGameInfo = DeserialiseFromByteArray(buffer, trackDB);
                }
                else {
                    Debug.Log("Corrupt save (couldn't load) re-creating...");
                    saveGameInfo = new SaveGameInfo();
                    saveGameInfo.CreateDefault(trackDB);
                    saveGameInfo.Save();
                }
            }
            else {
                Debug.Log("Save game not found, creating");
                saveGameInfo = new SaveGameInfo();
                saveGameInfo.CreateDefault(trackDB);
                saveGameInfo.Save();
            }
            // Called with user ID 0 on every path when a callback was set; the parsed path passes
            // the object even if parsing stopped early.
            if (loadCompletedCallback != null) { loadCompletedCallback(0, saveGameInfo); }      // singleton platform "saveGame"
        }
        
        #endregion  // PLATFORMS
    }
}
