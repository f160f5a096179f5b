using UnityEngine;
using System;
using System.Collections.Generic; 

/// <summary>
/// Track database script - holds a list (well, an array) of all the base tracks, plus a list of DLC tracks.
/// </summary>
public class TrackDatabase : MonoBehaviour 
{
  /// <summary>
  /// The track entry structure, all the extra meta data for each individual track entry
  /// </summary>
  [Serializable] 
  public class TrackEntry
  {
    /// <summary>
    /// The track name.
    /// </summary>
    public string trackName;
    
    /// <summary>
    /// The Track ID, numeric, identifies track (same as name). NOTHING to do with track menu ordering...
    /// </summary>
    [Tooltip("The Track ID, numeric, identifies track (same as name). NOTHING to do with track menu ordering...")]
    public int trackID; 
    
    /// <summary>
    /// The track artist's name.
    /// </summary>
    public string trackArtist;
    
    /// <summary>
    /// The scene name, as used to load in the scene
    /// </summary>
    [Tooltip("The scene name, as used to load in the scene")]
    public string trackSceneName; 
    
    /// <summary>
    /// The scene preview image to use for menus
    /// </summary>
    [Tooltip("The scene preview image to use for menus")]
    public Sprite previewImage;

    /// <summary>
    /// Track running order (used to sort the track listing in the menus!)
    /// </summary>
    [Tooltip("Track running order (used to sort the track listing in the menus!)")]
    public int runningOrderNumber; 
    
    /// <summary>
    /// Normal stars needed to attempt in normal mode
    /// </summary>
    [Tooltip("Normal stars needed to attempt in normal mode")]
    public int starsForNormal; 

    /// <summary>
    /// Advanced stars needed to attempt in advanced mode
    /// </summary>
    [Tooltip("Advanced stars needed to attempt in advanced mode")]
    public int starsForAdvanced; 

    /// <summary>
    /// Master stars needed to attempt in master mode
    /// </summary>
    [Tooltip("Master stars needed to attempt in master mode")]
    public int starsForMaster;
    
    /// <summary>
    /// The secrets for this track, built using tool under ZenraVik menu
    /// </summary>
    [Tooltip("The secrets for this track, built using tool under ZenraVik menu")]
    public TrackSecret[] secrets; 
    
    /// <summary>
    /// Allows tracks to be flagged as available when in show-demo mode
    /// </summary>
    [Tooltip("Allows tracks to be flagged as available when in show-demo mode")]
    public bool availableForDemo;

    /// <summary>
    /// Which 'pack' the track belongs in, pack zero '0' is reserved to mean base game.
    /// </summary>
    [Tooltip("Which 'pack' the track belongs in, pack zero '0' is reserved to mean base game.")]
    public int packNumber;

    /// <summary>
    /// Determines if this track is a DLC track (true) or not (false)
    /// </summary>
    /// <returns></returns>
    public bool IsDLC()
    {
      // Pack 0 means the base game, so any positive pack number marks DLC and a negative one does
      // not.
      return (packNumber > 0);
    }
  };

  /// <summary>
  /// The build version number
  /// </summary>
  [Tooltip("Major version number")]
  public int versionMajor = 1; 
  
  /// <summary>
  /// The build sub version
  /// </summary>
  [Tooltip("Minor version number")]
  public int versionMinor; 

  /// <summary>
  /// When set to true, attempts to run the game in show-demo mode. This means using a username of our demo user, and front-end using simpler 'demo'
  /// scene, and allows 'certain' tracks to appear as available (see track entries demo flagging).
  /// </summary>
  [Header("Demo settings...")]
  [Tooltip("When set to true, attempts to run the game in show-demo mode...")]
  public bool isDemoMode = false;
  
  /// <summary>
  /// The name of user for demos (over-rides system's username).
  /// </summary>
  [Tooltip("The name of user for demos (over-rides system's username).")]
  public string demoUserName = "EGX_DemoUser";

  /// <summary>
  /// The name of the scene to use as the front end menus, if in demo mode.
  /// </summary>
  [Tooltip("The name of the scene to use as the front end menus, if in demo mode.")]
  public string demoModeFrontEndScene = "Aaero_FrontEndMenu_EGX";

  /// <summary>
  /// The name of the FroneEnd menu scene (Usually 'Aaero_FrontEndMenu')
  /// </summary>
  [Tooltip("The name of the FroneEnd menu scene (Usually 'Aaero_FrontEndMenu')")]
  public string frontendSceneName = "Aaero_FrontEndMenu";
    
  //////////////////////////////////////////////////
  // For standard game...
  // 

  /// <summary>
  /// Plain colour shader used by HUD elements to draw boxes
  /// </summary>
  [Header("Full game settings...")]
  [Tooltip("Plain colour shader used by HUD elements to draw boxes")]
  public Shader plainColourShader;

  /// <summary>
  /// Sprite image for normal mode stars
  /// </summary>
  [Tooltip("Sprite image for normal mode stars")]
  public Sprite normalDifficultyStar;

  /// <summary>
  /// Sprite image for advanced mode stars
  /// </summary>
  [Tooltip("Sprite image for advanced mode stars")]
  public Sprite advancedDifficultyStar;

  /// <summary>
  /// Sprite image for master mode stars
  /// </summary>
  [Tooltip("Sprite image for master mode stars")]
  public Sprite masterDifficultyStar;

  /// <summary>
  /// Sprite image for master mode stars (Chinese version can't be skull for cultural reasons)
  /// </summary>
  [Tooltip("Sprite image for master mode stars (Chinese version can't be skull for cultural reasons)")]
  public Sprite masterDifficultyStar_CH;

  /// <summary>
  /// Sprite image for chillout mode stars
  /// </summary>
  [Tooltip("Sprite image for chillout mode stars")]
  public Sprite chilloutDifficultyStar;

  /// <summary>
  /// The array of BASE Track entries
  /// </summary>
  [Tooltip("The array of BASE Track entries")]
  public TrackEntry[] entries;   // list of track entries

  /// <summary>
  /// The array of DLC Track entries
  /// </summary>
  [Tooltip("The array of DLC Track entries")]
  public List<TrackEntry> dlcEntries; // list of track entries

  /// <summary>
  /// Determines if logos are changed for Chinese SKU
  /// </summary>
  [Header("Alternate SKUs")]
  [Tooltip("Determines if logos are changed for Chinese SKU")]
  public bool isChineseSKU = false;

  /// <summary>
  /// The currently selected BASE track
  /// </summary>
  int currentBaseItem = 0;

  /// <summary>
  /// The currently selected DLC track
  /// </summary>
  int currentDLCItem = 0;

  /// <summary>
  /// Awake() - Causes the script to setup (some)
  /// </summary>
  public void Awake()
  {
    // setup
    currentBaseItem = 0; // select 1st base track
    // The serialized settings are left as they are; only the browsing cursors are reset, so the
    // first Get...Next call after loading returns the second entry.
    currentDLCItem = 0;  // select first DLC track
  }


  ////////////////////////////
  // API
  //

  /// <summary>
  /// Determines if 'demo-mode' is enabled
  /// </summary>
  /// <returns></returns>
  public bool IsDemoMode()
  {
    return isDemoMode;
  }

  /// <summary>
  /// Determines if this is the Chinese SKU (for culturally sensitive images)
  /// </summary>
  /// <returns></returns>
  public bool IsChineseSKU()
  {
    return isChineseSKU;
  }

  /// <summary>
  /// Gets the demo username
  /// </summary>
  /// <returns></returns>
  public string GetDemoUsername()
  {
    return demoUserName;
  }

  /// <summary>
  /// Determines which scene to load as the demo mode front end
  /// </summary>
  /// <returns></returns>
  public string GetDemoFrontEndSceneName()
  {
    return demoModeFrontEndScene;
  }

  /// <summary>
  /// Sorts the internal track database, flipping entries as needed to make easier menu browsing
  /// </summary>
  public void SortEntries()
  {
    if(entries != null)
    {
    	// Array.Sort is not stable, so entries with equal runningOrderNumber may come out in any
    	// order. Indexes returned by GetTrackIndexFromID are only valid after the sort.
    	Array.Sort(entries, (TrackEntry te1, TrackEntry te2) => te1.runningOrderNumber.CompareTo(te2.runningOrderNumber));
    }   
  }

  /// <summary>
  /// Returns the first entry
  /// </summary>
  public TrackEntry GetFirstBaseEntry()
  {
    TrackEntry returnMe = null;

    // select first one
    currentBaseItem = 0;

    // got entries?
    if ((entries != null) && (entries.Length > 0))
    {
    	// return base
    	returnMe = entries[0];
    }
    return returnMe;
  }

  /// <summary>
  /// Returns the NEXT entry (ie, increments index to array)
  /// </summary>
  public TrackEntry GetNextBaseEntry()
  {
    TrackEntry returnMe = null;

    // increment
    currentBaseItem += 1;

    // got entries?
    if( (entries != null) && (entries.Length > currentBaseItem) )
    {
      // return base
      returnMe = entries[currentBaseItem];
    }
    return returnMe;
  }

  /// <summary>
  /// Gets the first DLC entry.
  /// </summary>
  /// <returns>The first DLC entry.</returns>
  public TrackEntry GetFirstDLCEntry()
  {
    TrackEntry returnMe = null; 
    currentDLCItem = 0; // select first one

    // got entries?
    if((dlcEntries != null) && (dlcEntries.Count > 0))
    {
      // return base
      returnMe = dlcEntries[currentDLCItem];
    }
    
    return returnMe;
  }
  
  /// <summary>
  /// Gets the next (DLC) entry
  /// </summary>
  /// <returns>The next DLC entry.</returns>
  public TrackEntry GetNextDLCEntry()
  {
    TrackEntry returnMe = null; 
    // Incremented before the check, so after the end it keeps returning null until
    // GetFirstDLCEntry is called again.
    currentDLCItem += 1; // increment

    // got entries?
    if((dlcEntries != null) && (dlcEntries.Count > currentDLCItem))
    {
      // return base
      returnMe = dlcEntries[currentDLCItem];
    }
    
    return returnMe;
  }

  /// <summary>
  /// Gets the track ID from the specified scene name.
  /// </summary>
  /// <returns>The track ID from scene name, -1 if invalid</returns>
  /// <param name="trackSceneName">Track scene name.</param>
	public int GetTrackIDFromSceneName(string trackSceneName)
  {
    int returnMe=-1;
    
    // Run through BASE track entries
    if(entries != null)
    {
      for(int a=0;a<entries.Length;a++)
      {
        // The first matching base entry wins, and DLC is searched only when no base entry matches.
        // An unknown name returns -1, which the name and artist lookups then pass on as a track
        // ID.
        if(entries[a].trackSceneName == trackSceneName)
        {
          // found it!
          returnMe = entries[a].trackID;
          break;
        }
      }
    }

    // if not found using id from base
    if((returnMe == -1) && (dlcEntries != null))
    {
      // Run through dlc track entries
      for(int a=0;a<dlcEntries.Count;a++)
      {
        if(dlcEntries[a].trackSceneName == trackSceneName)
        {
          // found it!
          returnMe = dlcEntries[a].trackID;
          break;
        }
      }
    }
    return returnMe;
  }

  /// <summary>
  /// Gets the name of the front end scene - noting that it may change if in demo mode!
  /// </summary>
  /// <returns>The front end scene name.</returns>
  public string GetFrontEndSceneName()
  {
  	string returnMe = frontendSceneName;
  	
  	// In demo mode the demo scene replaces the normal front end, even when its name is empty.
  	if(IsDemoMode())
  	{
   		returnMe = GetDemoFrontEndSceneName();
  	}
  	
  	return returnMe;
  }

  /// <summary>
  /// Adds a DLC track to the list
  /// </summary>
  /// <param name="newEntry">New entry.</param>
  public void AddDLCTrack(TrackEntry newEntry)
  {
    // needs a list, not array (as otherwise have to make array to edit array)
    if(dlcEntries == null)
    {
      // The list is created on the first add when nothing was serialized for it. Duplicate entries
      // are not rejected.
      dlcEntries = new List<TrackEntry>();
    }
    dlcEntries.Add(newEntry);
  }

/// <summary>
/// Each member is ((track &lt;&lt; 6) | secret) &lt;&lt; 1, so the found bit (bit 0) is always zero
/// here. Example: T001_Secret1 = (64|1)&lt;&lt;1 = 130 and T015_Secret20 = (960|20)&lt;&lt;1 =
/// 1960. Values are written to saves as shorts, so renumbering a member breaks existing saved
/// states.
/// </summary>
public enum TrackSecret
  {
    invalid = 0,

    // Track 1
    T001_Secret1 = ((1 << 6 | 1) << 1),
    T001_Secret2 = ((1 << 6 | 2) << 1),
    T001_Secret3 = ((1 << 6 | 3) << 1),
    T001_Secret4 = ((1 << 6 | 4) << 1),
    T001_Secret5 = ((1 << 6 | 5) << 1),
    T001_Secret6 = ((1 << 6 | 6) << 1),
    T001_Secret7 = ((1 << 6 | 7) << 1),
    T001_Secret8 = ((1 << 6 | 8) << 1),
    T001_Secret9 = ((1 << 6 | 9) << 1),
    T001_Secret10 = ((1 << 6 | 10) << 1),
    T001_Secret11 = ((1 << 6 | 11) << 1),
    T001_Secret12 = ((1 << 6 | 12) << 1),
    T001_Secret13 = ((1 << 6 | 13) << 1),
    T001_Secret14 = ((1 << 6 | 14) << 1),
    T001_Secret15 = ((1 << 6 | 15) << 1),
    T001_Secret16 = ((1 << 6 | 16) << 1),
    T001_Secret17 = ((1 << 6 | 17) << 1),
    T001_Secret18 = ((1 << 6 | 18) << 1),
    T001_Secret19 = ((1 << 6 | 19) << 1),
    T001_Secret20 = ((1 << 6 | 20) << 1),
    
    // Track 2
    T002_Secret1 = ((2 << 6 | 1) << 1),
    T002_Secret2 = ((2 << 6 | 2) << 1),
    T002_Secret3 = ((2 << 6 | 3) << 1),
    T002_Secret4 = ((2 << 6 | 4) << 1),
    T002_Secret5 = ((2 << 6 | 5) << 1),
    T002_Secret6 = ((2 << 6 | 6) << 1),
    T002_Secret7 = ((2 << 6 | 7) << 1),
    T002_Secret8 = ((2 << 6 | 8) << 1),
    T002_Secret9 = ((2 << 6 | 9) << 1),
    T002_Secret10 = ((2 << 6 | 10) << 1),
    T002_Secret11 = ((2 << 6 | 11) << 1),
    T002_Secret12 = ((2 << 6 | 12) << 1),
    T002_Secret13 = ((2 << 6 | 13) << 1),
    T002_Secret14 = ((2 << 6 | 14) << 1),
    T002_Secret15 = ((2 << 6 | 15) << 1),
    T002_Secret16 = ((2 << 6 | 16) << 1),
    T002_Secret17 = ((2 << 6 | 17) << 1),
    T002_Secret18 = ((2 << 6 | 18) << 1),
    T002_Secret19 = ((2 << 6 | 19) << 1),
    T002_Secret20 = ((2 << 6 | 20) << 1),
    
    // Track 3
    T003_Secret1 = ((3 << 6 | 1) << 1),
    T003_Secret2 = ((3 << 6 | 2) << 1),
    T003_Secret3 = ((3 << 6 | 3) << 1),
    T003_Secret4 = ((3 << 6 | 4) << 1),
    T003_Secret5 = ((3 << 6 | 5) << 1),
    T003_Secret6 = ((3 << 6 | 6) << 1),
    T003_Secret7 = ((3 << 6 | 7) << 1),
    T003_Secret8 = ((3 << 6 | 8) << 1),
    T003_Secret9 = ((3 << 6 | 9) << 1),
    T003_Secret10 = ((3 << 6 | 10) << 1),
    T003_Secret11 = ((3 << 6 | 11) << 1),
    T003_Secret12 = ((3 << 6 | 12) << 1),
    T003_Secret13 = ((3 << 6 | 13) << 1),
    T003_Secret14 = ((3 << 6 | 14) << 1),
    T003_Secret15 = ((3 << 6 | 15) << 1),
    T003_Secret16 = ((3 << 6 | 16) << 1),
    T003_Secret17 = ((3 << 6 | 17) << 1),
    T003_Secret18 = ((3 << 6 | 18) << 1),
    T003_Secret19 = ((3 << 6 | 19) << 1),
    T003_Secret20 = ((3 << 6 | 20) << 1),

    // Track 4
    T004_Secret1 = ((4 << 6 | 1) << 1),
    T004_Secret2 = ((4 << 6 | 2) << 1),
    T004_Secret3 = ((4 << 6 | 3) << 1),
    T004_Secret4 = ((4 << 6 | 4) << 1),
    T004_Secret5 = ((4 << 6 | 5) << 1),
    T004_Secret6 = ((4 << 6 | 6) << 1),
    T004_Secret7 = ((4 << 6 | 7) << 1),
    T004_Secret8 = ((4 << 6 | 8) << 1),
    T004_Secret9 = ((4 << 6 | 9) << 1),
    T004_Secret10 = ((4 << 6 | 10) << 1),
    T004_Secret11 = ((4 << 6 | 11) << 1),
    T004_Secret12 = ((4 << 6 | 12) << 1),
    T004_Secret13 = ((4 << 6 | 13) << 1),
    T004_Secret14 = ((4 << 6 | 14) << 1),
    T004_Secret15 = ((4 << 6 | 15) << 1),
    T004_Secret16 = ((4 << 6 | 16) << 1),
    T004_Secret17 = ((4 << 6 | 17) << 1),
    T004_Secret18 = ((4 << 6 | 18) << 1),
    T004_Secret19 = ((4 << 6 | 19) << 1),
    T004_Secret20 = ((4 << 6 | 20) << 1),
    
    // Track 5
    T005_Secret1 = ((5 << 6 | 1) << 1),
    T005_Secret2 = ((5 << 6 | 2) << 1),
    T005_Secret3 = ((5 << 6 | 3) << 1),
    T005_Secret4 = ((5 << 6 | 4) << 1),
    T005_Secret5 = ((5 << 6 | 5) << 1),
    T005_Secret6 = ((5 << 6 | 6) << 1),
    T005_Secret7 = ((5 << 6 | 7) << 1),
    T005_Secret8 = ((5 << 6 | 8) << 1),
    T005_Secret9 = ((5 << 6 | 9) << 1),
    T005_Secret10 = ((5 << 6 | 10) << 1),
    T005_Secret11 = ((5 << 6 | 11) << 1),
    T005_Secret12 = ((5 << 6 | 12) << 1),
    T005_Secret13 = ((5 << 6 | 13) << 1),
    T005_Secret14 = ((5 << 6 | 14) << 1),
    T005_Secret15 = ((5 << 6 | 15) << 1),
    T005_Secret16 = ((5 << 6 | 16) << 1),
    T005_Secret17 = ((5 << 6 | 17) << 1),
    T005_Secret18 = ((5 << 6 | 18) << 1),
    T005_Secret19 = ((5 << 6 | 19) << 1),
    T005_Secret20 = ((5 << 6 | 20) << 1),
    
    // Track 6
    T006_Secret1 = ((6 << 6 | 1) << 1),
    T006_Secret2 = ((6 << 6 | 2) << 1),
    T006_Secret3 = ((6 << 6 | 3) << 1),
    T006_Secret4 = ((6 << 6 | 4) << 1),
    T006_Secret5 = ((6 << 6 | 5) << 1),
    T006_Secret6 = ((6 << 6 | 6) << 1),
    T006_Secret7 = ((6 << 6 | 7) << 1),
    T006_Secret8 = ((6 << 6 | 8) << 1),
    T006_Secret9 = ((6 << 6 | 9) << 1),
    T006_Secret10 = ((6 << 6 | 10) << 1),
    T006_Secret11 = ((6 << 6 | 11) << 1),
    T006_Secret12 = ((6 << 6 | 12) << 1),
    T006_Secret13 = ((6 << 6 | 13) << 1),
    T006_Secret14 = ((6 << 6 | 14) << 1),
    T006_Secret15 = ((6 << 6 | 15) << 1),
    T006_Secret16 = ((6 << 6 | 16) << 1),
    T006_Secret17 = ((6 << 6 | 17) << 1),
    T006_Secret18 = ((6 << 6 | 18) << 1),
    T006_Secret19 = ((6 << 6 | 19) << 1),
    T006_Secret20 = ((6 << 6 | 20) << 1),
    
    // Track 7
    T007_Secret1 = ((7 << 6 | 1) << 1),
    T007_Secret2 = ((7 << 6 | 2) << 1),
    T007_Secret3 = ((7 << 6 | 3) << 1),
    T007_Secret4 = ((7 << 6 | 4) << 1),
    T007_Secret5 = ((7 << 6 | 5) << 1),
    T007_Secret6 = ((7 << 6 | 6) << 1),
    T007_Secret7 = ((7 << 6 | 7) << 1),
    T007_Secret8 = ((7 << 6 | 8) << 1),
    T007_Secret9 = ((7 << 6 | 9) << 1),
    T007_Secret10 = ((7 << 6 | 10) << 1),
    T007_Secret11 = ((7 << 6 | 11) << 1),
    T007_Secret12 = ((7 << 6 | 12) << 1),
    T007_Secret13 = ((7 << 6 | 13) << 1),
    T007_Secret14 = ((7 << 6 | 14) << 1),
    T007_Secret15 = ((7 << 6 | 15) << 1),
    T007_Secret16 = ((7 << 6 | 16) << 1),
    T007_Secret17 = ((7 << 6 | 17) << 1),
    T007_Secret18 = ((7 << 6 | 18) << 1),
    T007_Secret19 = ((7 << 6 | 19) << 1),
    T007_Secret20 = ((7 << 6 | 20) << 1),
    
    // Track 8
    T008_Secret1 = ((8 << 6 | 1) << 1),
    T008_Secret2 = ((8 << 6 | 2) << 1),
    T008_Secret3 = ((8 << 6 | 3) << 1),
    T008_Secret4 = ((8 << 6 | 4) << 1),
    T008_Secret5 = ((8 << 6 | 5) << 1),
    T008_Secret6 = ((8 << 6 | 6) << 1),
    T008_Secret7 = ((8 << 6 | 7) << 1),
    T008_Secret8 = ((8 << 6 | 8) << 1),
    T008_Secret9 = ((8 << 6 | 9) << 1),
    T008_Secret10 = ((8 << 6 | 10) << 1),
    T008_Secret11 = ((8 << 6 | 11) << 1),
    T008_Secret12 = ((8 << 6 | 12) << 1),
    T008_Secret13 = ((8 << 6 | 13) << 1),
    T008_Secret14 = ((8 << 6 | 14) << 1),
    T008_Secret15 = ((8 << 6 | 15) << 1),
    T008_Secret16 = ((8 << 6 | 16) << 1),
    T008_Secret17 = ((8 << 6 | 17) << 1),
    T008_Secret18 = ((8 << 6 | 18) << 1),
    T008_Secret19 = ((8 << 6 | 19) << 1),
    T008_Secret20 = ((8 << 6 | 20) << 1),
    
    // Track 9
    T009_Secret1 = ((9 << 6 | 1) << 1),
    T009_Secret2 = ((9 << 6 | 2) << 1),
    T009_Secret3 = ((9 << 6 | 3) << 1),
    T009_Secret4 = ((9 << 6 | 4) << 1),
    T009_Secret5 = ((9 << 6 | 5) << 1),
    T009_Secret6 = ((9 << 6 | 6) << 1),
    T009_Secret7 = ((9 << 6 | 7) << 1),
    T009_Secret8 = ((9 << 6 | 8) << 1),
    T009_Secret9 = ((9 << 6 | 9) << 1),
    T009_Secret10 = ((9 << 6 | 10) << 1),
    T009_Secret11 = ((9 << 6 | 11) << 1),
    T009_Secret12 = ((9 << 6 | 12) << 1),
    T009_Secret13 = ((9 << 6 | 13) << 1),
    T009_Secret14 = ((9 << 6 | 14) << 1),
    T009_Secret15 = ((9 << 6 | 15) << 1),
    T009_Secret16 = ((9 << 6 | 16) << 1),
    T009_Secret17 = ((9 << 6 | 17) << 1),
    T009_Secret18 = ((9 << 6 | 18) << 1),
    T009_Secret19 = ((9 << 6 | 19) << 1),
    T009_Secret20 = ((9 << 6 | 20) << 1),
    
    // Track 10
    T010_Secret1 = ((10 << 6 | 1) << 1),
    T010_Secret2 = ((10 << 6 | 2) << 1),
    T010_Secret3 = ((10 << 6 | 3) << 1),
    T010_Secret4 = ((10 << 6 | 4) << 1),
    T010_Secret5 = ((10 << 6 | 5) << 1),
    T010_Secret6 = ((10 << 6 | 6) << 1),
    T010_Secret7 = ((10 << 6 | 7) << 1),
    T010_Secret8 = ((10 << 6 | 8) << 1),
    T010_Secret9 = ((10 << 6 | 9) << 1),
    T010_Secret10 = ((10 << 6 | 10) << 1),
    T010_Secret11 = ((10 << 6 | 11) << 1),
    T010_Secret12 = ((10 << 6 | 12) << 1),
    T010_Secret13 = ((10 << 6 | 13) << 1),
    T010_Secret14 = ((10 << 6 | 14) << 1),
    T010_Secret15 = ((10 << 6 | 15) << 1),
    T010_Secret16 = ((10 << 6 | 16) << 1),
    T010_Secret17 = ((10 << 6 | 17) << 1),
    T010_Secret18 = ((10 << 6 | 18) << 1),
    T010_Secret19 = ((10 << 6 | 19) << 1),
    T010_Secret20 = ((10 << 6 | 20) << 1),
    
    // Track 11
    T011_Secret1 = ((11 << 6 | 1) << 1),
    T011_Secret2 = ((11 << 6 | 2) << 1),
    T011_Secret3 = ((11 << 6 | 3) << 1),
    T011_Secret4 = ((11 << 6 | 4) << 1),
    T011_Secret5 = ((11 << 6 | 5) << 1),
    T011_Secret6 = ((11 << 6 | 6) << 1),
    T011_Secret7 = ((11 << 6 | 7) << 1),
    T011_Secret8 = ((11 << 6 | 8) << 1),
    T011_Secret9 = ((11 << 6 | 9) << 1),
    T011_Secret10 = ((11 << 6 | 10) << 1),
    T011_Secret11 = ((11 << 6 | 11) << 1),
    T011_Secret12 = ((11 << 6 | 12) << 1),
    T011_Secret13 = ((11 << 6 | 13) << 1),
    T011_Secret14 = ((11 << 6 | 14) << 1),
    T011_Secret15 = ((11 << 6 | 15) << 1),
    T011_Secret16 = ((11 << 6 | 16) << 1),
    T011_Secret17 = ((11 << 6 | 17) << 1),
    T011_Secret18 = ((11 << 6 | 18) << 1),
    T011_Secret19 = ((11 << 6 | 19) << 1),
    T011_Secret20 = ((11 << 6 | 20) << 1),
    
    // Track 12
    T012_Secret1 = ((12 << 6 | 1) << 1),
    T012_Secret2 = ((12 << 6 | 2) << 1),
    T012_Secret3 = ((12 << 6 | 3) << 1),
    T012_Secret4 = ((12 << 6 | 4) << 1),
    T012_Secret5 = ((12 << 6 | 5) << 1),
    T012_Secret6 = ((12 << 6 | 6) << 1),
    T012_Secret7 = ((12 << 6 | 7) << 1),
    T012_Secret8 = ((12 << 6 | 8) << 1),
    T012_Secret9 = ((12 << 6 | 9) << 1),
    T012_Secret10 = ((12 << 6 | 10) << 1),
    T012_Secret11 = ((12 << 6 | 11) << 1),
    T012_Secret12 = ((12 << 6 | 12) << 1),
    T012_Secret13 = ((12 << 6 | 13) << 1),
    T012_Secret14 = ((12 << 6 | 14) << 1),
    T012_Secret15 = ((12 << 6 | 15) << 1),
    T012_Secret16 = ((12 << 6 | 16) << 1),
    T012_Secret17 = ((12 << 6 | 17) << 1),
    T012_Secret18 = ((12 << 6 | 18) << 1),
    T012_Secret19 = ((12 << 6 | 19) << 1),
    T012_Secret20 = ((12 << 6 | 20) << 1),
    
    // Track 13
    T013_Secret1 = ((13 << 6 | 1) << 1),
    T013_Secret2 = ((13 << 6 | 2) << 1),
    T013_Secret3 = ((13 << 6 | 3) << 1),
    T013_Secret4 = ((13 << 6 | 4) << 1),
    T013_Secret5 = ((13 << 6 | 5) << 1),
    T013_Secret6 = ((13 << 6 | 6) << 1),
    T013_Secret7 = ((13 << 6 | 7) << 1),
    T013_Secret8 = ((13 << 6 | 8) << 1),
    T013_Secret9 = ((13 << 6 | 9) << 1),
    T013_Secret10 = ((13 << 6 | 10) << 1),
    T013_Secret11 = ((13 << 6 | 11) << 1),
    T013_Secret12 = ((13 << 6 | 12) << 1),
    T013_Secret13 = ((13 << 6 | 13) << 1),
    T013_Secret14 = ((13 << 6 | 14) << 1),
    T013_Secret15 = ((13 << 6 | 15) << 1),
    T013_Secret16 = ((13 << 6 | 16) << 1),
    T013_Secret17 = ((13 << 6 | 17) << 1),
    T013_Secret18 = ((13 << 6 | 18) << 1),
    T013_Secret19 = ((13 << 6 | 19) << 1),
    T013_Secret20 = ((13 << 6 | 20) << 1),
    
    // Track 14
    T014_Secret1 = ((14 << 6 | 1) << 1),
    T014_Secret2 = ((14 << 6 | 2) << 1),
    T014_Secret3 = ((14 << 6 | 3) << 1),
    T014_Secret4 = ((14 << 6 | 4) << 1),
    T014_Secret5 = ((14 << 6 | 5) << 1),
    T014_Secret6 = ((14 << 6 | 6) << 1),
    T014_Secret7 = ((14 << 6 | 7) << 1),
    T014_Secret8 = ((14 << 6 | 8) << 1),
    T014_Secret9 = ((14 << 6 | 9) << 1),
    T014_Secret10 = ((14 << 6 | 10) << 1),
    T014_Secret11 = ((14 << 6 | 11) << 1),
    T014_Secret12 = ((14 << 6 | 12) << 1),
    T014_Secret13 = ((14 << 6 | 13) << 1),
    T014_Secret14 = ((14 << 6 | 14) << 1),
    T014_Secret15 = ((14 << 6 | 15) << 1),
    T014_Secret16 = ((14 << 6 | 16) << 1),
    T014_Secret17 = ((14 << 6 | 17) << 1),
    T014_Secret18 = ((14 << 6 | 18) << 1),
    T014_Secret19 = ((14 << 6 | 19) << 1),
    T014_Secret20 = ((14 << 6 | 20) << 1),
    
    // Track 15
    T015_Secret1 = ((15 << 6 | 1) << 1),
    T015_Secret2 = ((15 << 6 | 2) << 1),
    T015_Secret3 = ((15 << 6 | 3) << 1),
    T015_Secret4 = ((15 << 6 | 4) << 1),
    T015_Secret5 = ((15 << 6 | 5) << 1),
    T015_Secret6 = ((15 << 6 | 6) << 1),
    T015_Secret7 = ((15 << 6 | 7) << 1),
    T015_Secret8 = ((15 << 6 | 8) << 1),
    T015_Secret9 = ((15 << 6 | 9) << 1),
    T015_Secret10 = ((15 << 6 | 10) << 1),
    T015_Secret11 = ((15 << 6 | 11) << 1),
    T015_Secret12 = ((15 << 6 | 12) << 1),
    T015_Secret13 = ((15 << 6 | 13) << 1),
    T015_Secret14 = ((15 << 6 | 14) << 1),
    T015_Secret15 = ((15 << 6 | 15) << 1),
    T015_Secret16 = ((15 << 6 | 16) << 1),
    T015_Secret17 = ((15 << 6 | 17) << 1),
    T015_Secret18 = ((15 << 6 | 18) << 1),
    T015_Secret19 = ((15 << 6 | 19) << 1),
    T015_Secret20 = ((15 << 6 | 20) << 1),
  }

#region API calls
  /// <summary>
  /// Determines if the passed track ID is a Base track (to base game), or a DLC track
  /// </summary>
  /// <returns><c>true</c>, if is base track, <c>false</c> otherwise.</returns>
  /// <param name="trackID">Track ID.</param>
  public bool IsBaseTrack(int trackID)
  {
  	bool returnMe = false;
  	
    // Run through BASE track entries
    if(entries != null)
    {
      for(int a=0;a<entries.Length;a++)
      {
        if(entries[a].trackID == trackID)
        {
          // found it!
          returnMe = true;
          break;
        }
      }
    }
    
    return returnMe;
  }

  /// <summary>
  /// Determines if the given scene (by name) can be played as a track - either a DLC scene name pattern, or a base track entry.
  /// </summary>
  /// <returns><c>true</c>, if scene a track, <c>false</c> otherwise.</returns>
  /// <param name="sceneName">Scene name.</param>
  public bool IsSceneATrack(string sceneName)
  {
  	bool returnMe=false;
  	
    // A scene named 'D' plus three digits plus '_' plus at least one more character counts as a
    // DLC track without any lookup, for example "D012_x". A null sceneName throws here. Names that
    // don't fit this pattern are checked only against base entries, never against dlcEntries.
    if (     (sceneName.Length>5)
	      && (sceneName[0]=='D')
	      && (Char.IsDigit(sceneName[1]))
	      && (Char.IsDigit(sceneName[2]))
	      && (Char.IsDigit(sceneName[3]))
	      && (sceneName[4]=='_') )
    {			
		// DLC track with 3 digits, with underscore.
    	returnMe = true;
	}    
    else if( (entries != null) && (entries.Length>0) )
    {
	    // Run through BASE track entries
	    foreach (var te in entries)
	    {
	      if (te.trackSceneName == sceneName)
	      {
	      	returnMe = true;
	        break; // found it
	      }
	    }
    }          
    
    return returnMe;
  }

  /// <summary>
  /// Get Track available for demo flag
  /// </summary>
  public bool GetTrackAvailableForDemo(int trackID)
  {
  	bool returnMe = false;
  	bool foundIt = false;
  	
    // Run through BASE track entries
    if(entries != null)
    {
      for(int a=0;a<entries.Length;a++)
      {
        // There is no break here, so if trackIDs are duplicated the last matching base entry wins.
        if(entries[a].trackID == trackID)
        {
          // found it!
          returnMe = entries[a].availableForDemo;
          foundIt = true;
        }
      }
    }
    
    // if not found, use DLC...
    if((!foundIt) && (dlcEntries != null))
    {
      // Run through dlc track entries
      for(int a=0;a<dlcEntries.Count;a++)
      {
        if(dlcEntries[a].trackID == trackID)
        {
          // found it!
          returnMe = dlcEntries[a].availableForDemo;
          break;
        }
      }
    }
    return returnMe;
  }

  /// <summary>
  /// Gets the Stars-needed for unlocking a particular difficulty of a particular track
  /// </summary>
  /// <param name="trackID">Track ID</param>
  /// <param name="difficulty">Game difficulty</param>
  /// <returns>The stars requirement, as integer, or 0 for chillout and invalid entries.</returns>
  public int GetStarsRequirement(int trackID, GameDifficulty difficulty)
  {
  	int returnMe=0;
  	bool foundIt=false;
  	
    // Run through base track entries
    if(entries != null)
    {
      for(int a=0;a<entries.Length;a++)
      {
        // There is no break here, so the last base entry with this ID decides. A difficulty
        // outside the four cases leaves the value at 0, but the track still counts as found, so
        // the DLC list is not searched.
        if(entries[a].trackID == trackID)
        {
            switch(difficulty)
            {
               case GameDifficulty.normalDifficulty:
                  returnMe = entries[a].starsForNormal;
               break;
               case GameDifficulty.advancedDifficulty:
                  returnMe = entries[a].starsForAdvanced;
               break;
               case GameDifficulty.masterDifficulty:
                  returnMe = entries[a].starsForMaster;
               break;
               case GameDifficulty.chilloutDifficulty:
                  returnMe = 0;
               break;
            }
            foundIt = true;
        }
      }
    }
		
    // if not found, use DLC...
    if((!foundIt) && (dlcEntries != null))
    {
      // Run through dlc track entries
      for(int a=0;a<dlcEntries.Count;a++)
      {
        if(dlcEntries[a].trackID == trackID)
        {
            switch(difficulty)
            {
               case GameDifficulty.normalDifficulty:
                  returnMe = dlcEntries[a].starsForNormal;
               break;
               case GameDifficulty.advancedDifficulty:
                  returnMe = dlcEntries[a].starsForAdvanced;
               break;
               case GameDifficulty.masterDifficulty:
                  returnMe = dlcEntries[a].starsForMaster;
               break;
               case GameDifficulty.chilloutDifficulty:
                  returnMe = 0;
               break;
            }
            foundIt = true;
        }
      }
    }
    return returnMe;
  }

  /// <summary>
  /// Gets Track name from track ID (uses exact compare)
  /// </summary>
  public string GetTrackName(int trackID)
  {
  	string returnMe = String.Empty;
  	
    // Run through BASE track entries
    if(entries != null)
    {
      for(int a=0;a<entries.Length;a++)
      {
        if(entries[a].trackID == trackID)
        {
          // found it!
          returnMe = entries[a].trackName;
          break;
        }
      }
    }
    
    // if nothing found using track id from base
    if((returnMe == String.Empty) && (dlcEntries != null))
    {
      // Run through dlc track entries
      for(int a=0;a<dlcEntries.Count;a++)
      {
        if(dlcEntries[a].trackID == trackID)
        {
          // found it!
          returnMe = dlcEntries[a].trackName;
          break;
        }
      }
    }
    return returnMe;
  }


  /// <summary>
  /// Gets Track name from scene name (uses entry function)
  /// </summary>
  public string GetTrackName(string sceneName)
    { return(GetTrackName(GetTrackIDFromSceneName(sceneName))); }

  /// <summary>
  /// Gets Track artist from track ID
  /// </summary>
  public string GetTrackArtist(int trackID)
  {
  	string returnMe = String.Empty;
  	
    // Run through BASE track entries
    if(entries != null)
    {
      for(int a=0;a<entries.Length;a++)
      {
        if(entries[a].trackID == trackID)
        {
          // found it!
          returnMe = entries[a].trackArtist;
          break;
        }
      }
    }
    
    // if nothing found using track id from base
    if((returnMe == String.Empty)&& (dlcEntries != null))
    {
      // Run through dlc track entries
      for(int a=0;a<dlcEntries.Count;a++)
      {
        if(dlcEntries[a].trackID == trackID)
        {
          // found it!
          returnMe = dlcEntries[a].trackArtist;
          break;
        }
      }
    }
    return returnMe;
  }

  /// <summary>
  /// Gets Track artist from scene name (uses entry function)
  /// </summary>
  public string GetTrackArtist(string sceneName)
    { return(GetTrackArtist(GetTrackIDFromSceneName(sceneName))); }

  /// <summary>
  /// Gets Track scene name from track ID
  /// </summary>
  public string GetTrackSceneName(int trackID)
  {
  	string returnMe = String.Empty;
  	
    // Run through BASE track entries
    if(entries != null)
    {
      for(int a=0;a<entries.Length;a++)
      {
        if(entries[a].trackID == trackID)
        {
          // found it!
          returnMe = entries[a].trackSceneName;
          break;
        }
      }
    }
    
    // if nothing found using track id from base
    if((returnMe == String.Empty)&& (dlcEntries != null))
    {
      // Run through dlc track entries
      for(int a=0;a<dlcEntries.Count;a++)
      {
        if(dlcEntries[a].trackID == trackID)
        {
          // found it!
          returnMe = dlcEntries[a].trackSceneName;
          break;
        }
      }
    }
    return returnMe;
  }

  /// <summary>
  /// Gets Track preview image from track ID
  /// </summary>
  /// <returns>The track preview image.</returns>
  public Sprite GetTrackPreviewImage(int trackID)
  {
  	Sprite returnMe = null;
  	
    // Run through BASE track entries
    if(entries != null)
    {
      for(int a=0;a<entries.Length;a++)
      {
        if(entries[a].trackID == trackID)
        {
          // found it!
          returnMe = entries[a].previewImage;
          break;
        }
      }
    }
    
    // if nothing found using track id from base
    if((returnMe == null) && (dlcEntries != null))
    {
      // Run through dlc track entries
      for(int a=0;a<dlcEntries.Count;a++)
      {
        if(dlcEntries[a].trackID == trackID)
        {
          // found it!
          returnMe = dlcEntries[a].previewImage;
          break;
        }
      }
    }
    return returnMe;
  }

  /// <summary>
  /// Gets the number of base tracks
  /// </summary>
  public int GetTotalBaseTracks()
  {
    // This throws when entries is null, unlike the lookups above that check it first.
    return(entries.Length);
  }
  
  /// <summary>
  /// Gets the number of DLC tracks
  /// </summary>
  public int GetTotalDLCTracks()
  {
    // This throws when dlcEntries has never been set and AddDLCTrack has not yet created the list.
    return(dlcEntries.Count);
  }

  /// <summary>
  /// Gets the total number of all tracks
  /// </summary>
  public int GetTotalAllTracks()
  {
  	return (GetTotalBaseTracks() + GetTotalDLCTracks());
  }

  /// <summary>
  /// Given a secret enum, gets the track number from that enum
  /// </summary>
  public static int GetTrackIDFromSecret(TrackSecret secretEnum)
  {
    // [LSB] 'found' flag bit, then 6 bits secret, then 9 bits track [MSB]
    return( ((int)secretEnum>>7) & 0x1ff ); // track bits only
  }
  
  /// <summary>
  /// Given a secret enum, gets secret ID from that enum
  /// </summary>
  public static int GetSecretIDFromSecret(TrackSecret secretEnum)
  {
    // [LSB] 'found' flag bit, then 6 bits secret, then 9 bits track [MSB]
  	return( ((int)secretEnum>>1) & 0x3f ); // secret bits only
  }

  /// <summary>
  /// Given a raw secret value, gets the track number from that value
  /// </summary>
  public static int GetTrackIDFromSecret(short secret)
  {
    // [LSB] 'found' flag bit, then 6 bits secret, then 9 bits track [MSB]
    return( ((int)secret>>7) & 0x1ff ); // track bits only
  }
  
  /// <summary>
  /// Given a raw secret value, gets secret ID from that value
  /// </summary>
  public static int GetSecretIDFromSecret(short secret)
  {
    // [LSB] 'found' flag bit, then 6 bits secret, then 9 bits track [MSB]
  	return( ((int)secret>>1) & 0x3f ); // secret bits only
  }
  
  /// <summary>
  /// Given a short secret value (not enum) determines if the flag is set that 'Track XXX, Secret YY" was found
  /// </summary> 
  public static bool WasSecretFound(short secretValue)
  {
    // [LSB] 'found' flag bit, then 6 bits secret, then 9 bits track [MSB]
    return ( (secretValue & 0x1) != 0 ); // found bit!
  }
  
  /// <summary>
  /// Given a track ID and secret ID (fetched from the track database using API above) Builds a secret enum
  /// </summary>
  public static TrackSecret GetSecretFromTrackAndSecretIDs(int trackID, int secretID)
  {
    int returnMe = 0;

    // DO NOT CHANGE THIS!!
    returnMe = ((((trackID << 6) | secretID) << 1) );

    // The result always has the found bit clear, so it can be compared directly with clipped saved
    // values. A secretID above 63 spills into the track bits and a trackID above 511 overflows the
    // short that callers store.
    return ((TrackSecret)returnMe);
  }
  
  /// <summary>
  /// Gets the secret from a raw short
  /// </summary>
  /// <returns>The track and secret from a raw short value</returns>
  /// <param name="secretShort">Secret short.</param>
  public static TrackSecret GetSecretFromShort(short secretShort)
  {
    // Clears only bit 0 (the found flag) and keeps the track and secret bits. Example: 395 becomes
    // 394.
    ushort mask = 0xfffe;

  	// clip to remove found bit!
    ushort secretClipped = ((ushort)secretShort);
    short valueClipped = ((short)(secretClipped & mask));
    
    return( ((TrackSecret)valueClipped));
  }
  
  /// <summary>
  /// Gets the total number of secrets for the given track ID
  /// </summary>
  public int GetTotalSecrets(int trackID)
  {
  	int returnMe = 0;
  	
    if(entries != null)
    {
      for(int a=0;a<entries.Length;a++)
      {
        // There is no break here, so the last matching entry wins. Only base entries are counted,
        // so a DLC track ID always gives 0.
        if( (entries[a].trackID == trackID) && (entries[a].secrets != null) )
        {
        	returnMe = entries[a].secrets.Length;
        }
      }
    }  	
    
    return returnMe;
  }

  /// <summary>
  /// Gets the total number of secrets for all loaded tracks...
  /// </summary>
  public int GetTotalSecrets()
  {
  	int returnMe = 0;
  	
  	if((entries != null) && (entries.Length > 0))
  	{
	    foreach (var te in entries)
	    {
	    	if(te.secrets != null)
	    	{
	    		returnMe = returnMe + te.secrets.Length;
	    	}
	    }
  	}
    return returnMe; 
  }
 
  /// <summary>
  /// Gets the track index from track ID
  /// </summary>
  public int GetTrackIndexFromID(int trackID)
  {
    // Returns -1 when the ID is not a base track. The index is the position in entries, which
    // changes after SortEntries.
    int returnMe=-1;
    
    // Run through BASE track entries
    if(entries != null)
    {
      for(int a=0;a<entries.Length;a++)
      {
        if(entries[a].trackID == trackID)
        {
          // found it!
          returnMe = a;
          break;
        }
      }
    }
    
    return returnMe;
  }

  /// <summary>
  /// Builds the secrets state array from all base track secrets, carrying over the 'found' state from any existing states passed in
  /// </summary>
  public short[] BuildSecretsStateArray(short[] existingStates)
  {
  	// Only base-track secrets go into the state array; DLC entries are not scanned. An empty or
  	// null entries array gives an empty array, never null.
  	short[] returnMe = null;
  	
  	List<short> tempList = new List<short>();
  	
  	// Build a list of valid list from the entries...
    if((entries != null) && (entries.Length > 0))
    {
      foreach (var te in entries)
      {
    	if(te.secrets != null)
    	{
      		foreach (var t in te.secrets)
      		{
      			// Each value is added with its found bit clear, so every secret starts out as not
      			// found until the merge below restores saved state.
      			tempList.Add((short)t);
      		}
    	} 
      }
    }  
  
    returnMe = tempList.ToArray(); // convert our list to an array
    
    // Now, if we were passed in an already built array, we can *fix up* the state on those that 
    // are found already, matching on the value with the found bit clipped off.
    if(existingStates != null)
    {
      for (int i=0; i<existingStates.Length; i++)
      {
      	ushort mask = 0xfffe;
      	
        // Going through ushort keeps the bit pattern unchanged, so the mask works even when the
        // short is negative.
        ushort existingUnShifted = (ushort)existingStates[i];
        
        // Masking with 0xfffe clears the found bit so the saved value can be matched against the
        // freshly built entries, which never carry it. Example: a saved 395 (394 with found set)
        // clips to 394.
        short clipped = (short)((existingUnShifted & mask));
        
        // does it exist currently - thinking in *clipped* terms (as all array elements are clipped)
        for (int j=0; j<returnMe.Length; j++)
	    {
	      if (returnMe[j] == clipped)
	      { // found it!
	        // The stored value keeps its found bit, so a secret already found stays found after
	        // the array is rebuilt. Saved entries that match no current secret are dropped, since
	        // only members of the rebuilt list are overwritten.
	        returnMe[j] = ((short)existingUnShifted); // keep the existing value, including its found bit
	      }
        }
      }
    }          
    
    return returnMe;
  }

#endregion
  
}
