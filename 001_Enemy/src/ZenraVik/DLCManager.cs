/*
 * Tracks the track packs and ship DLC the player has, using Steam's DLC list and *.DLC files in
 * the working directory. Platform_ScanForTrackDLC loads each new file through DLCLoader and keeps
 * the owned packs. Platform_ScanForShipDLC adds a DLCShip for each installed ship app ID. A track
 * ID lookup finds the pack holding that track, which then loads or reports the track's scene
 * bundle. PurgeAllLoadedAssetBundles unloads every loaded bundle. Both scans can be repeated, and
 * files and ships already held are skipped.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

// ****************************************************************************************************
// The class that drives the loading and handling of DLC, call upon this to load packs and check DLC
// ****************************************************************************************************

namespace ZenraVik
{
    public class DLCManager
    {
        /// <summary>
        /// Creates both lists, which the scans append to; no shown code removes from them.
        /// </summary>
        public DLCManager()
        {
            thePacks = new List<DLCPack>();
            theShips = new List<DLCShip>();
        }

        public int NumberOfPacks
        {
            get { return (thePacks == null) ? 0 : thePacks.Count; }
        }

        public int NumberOfShips
        {
            get { return (theShips == null) ? 0 : theShips.Count; }
        }

        /// <summary>
        /// Linear search that returns the first non-null ship with that ID, or null.
        /// </summary>
        public DLCShip GetShipFromID(ShipIDs shipID)
        {
            DLCShip foundShip = null;
            if (theShips != null)
            {
                if (theShips.Count > 0)
                {
                    foreach (DLCShip ds in theShips)
                    {
                        if (ds != null)
                        {
                            if (ds.shipID == shipID)
                            {
                                foundShip = ds;
                                break;
                            }
                        }
                    }
                }
            }

            return foundShip;
        }

        public bool IsShipAvailable(ShipIDs shipID)
        {
            return (GetShipFromID(shipID) != null);
        }

        /// <summary>
        /// The break leaves only the inner loop, so later packs are still scanned and the last pack
        /// containing trackID is returned. Returns null when no pack contains it.
        /// </summary>
        public DLCPack GetPackFromTrackID(int trackID)
        {
            DLCPack foundPack = null;
            if (thePacks != null)
            {
                if (thePacks.Count > 0)
                {
                    foreach (DLCPack dp in thePacks)
                    {
                        if (dp != null)
                        {
                            foreach (DLCTrack.DLCEntry de in dp.entries)
                            {
                                if (de.trackID == trackID)
                                {
                                    foundPack = dp;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return foundPack;
        }

        /// <summary>
        /// Unload(true) also destroys objects loaded from each bundle. Packs marked packageOpened
        /// are closed through Platform_CloseDLCPackage and unmarked.
        /// </summary>
        public void PurgeAllLoadedAssetBundles()
        {
            // purge all if already present.
            if (thePacks != null)
            {
                if (thePacks.Count > 0)
                {
                    foreach (DLCPack dp in thePacks)
                    {
                        if (dp != null)
                        {
                            foreach (DLCTrack.DLCEntry de in dp.entries)
                            {
                                if (de.assetBundle != null)
                                {
                                    de.assetBundle.Unload(true);
                                    de.assetBundle = null;
                                }
                            }

                            if (dp.packageOpened)
                            {
                                Platform_CloseDLCPackage(dp.entitlementLabelPS4);
                                dp.packageOpened = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns 0 when no loaded pack holds the track; otherwise the pack reports its own
        /// figure.
        /// </summary>
        public int GetTrackAssetLoadedPercentage(int trackID)
        {
            int retPercentage = 0;

            DLCPack findPack = GetPackFromTrackID(trackID);
            if (findPack != null)
            {
                retPercentage = findPack.GetTrackAssetLoadPercentage(trackID);
            }

            return retPercentage;
        }

        /// <summary>
        /// Does nothing when no loaded pack holds the track.
        /// </summary>
        public void LoadTrackAssetBundle_Async(int trackID)
        {
            DLCPack findPack = GetPackFromTrackID(trackID);
            if (findPack != null)
            {
                findPack.LoadTrackAssets_Async(trackID);
            }
        }

        /// <summary>
        /// True when Steam is initialised and at least one DLC listed for the app is not installed.
        /// Every listed entry is checked and logged instead of stopping at the first match. The 128
        /// is the name buffer length passed to Steam.
        /// </summary>
        public bool Platform_IsDLCAvailableToInstall()
        {
            bool retResult = false;
            Debug.Log("*** Starting check for DLC...");

            if (SteamManager.Initialized)
            {
                int dlcAppCount = Steamworks.SteamApps.GetDLCCount();
                if (dlcAppCount > 0)
                {
                    Debug.Log(string.Format("*** Starting check for {0} DLC items...", dlcAppCount));
                    for (int count = 0; count < dlcAppCount; count++)
                    {
                        bool available;
                        string dlcName;
                        Steamworks.AppId_t dlcAppID;
                        if (Steamworks.SteamApps.BGetDLCDataByIndex(count, out dlcAppID, out available, out dlcName, 128))
                        {
                            Debug.Log(string.Format("BGetDLCDataByIndex for {0} returned available: {1}, AppID {2}, DLCName {3}..", 
                                count, available, dlcAppID.m_AppId, dlcName));

                            bool alreadyOwned = Steamworks.SteamApps.BIsDlcInstalled(dlcAppID);
                            retResult = retResult || !alreadyOwned;

                            Debug.Log(string.Format("BIsDlcInstalled() returned {0}", alreadyOwned));
                        }
                        else
                        {
                            Debug.Log(string.Format("BGetDLCDataByIndex for {0} returned FALSE...", count));
                        }
                            
                    }
                }
                else
                {
                    Debug.Log("   No packs available on steam!");
                }
            }

            Debug.Log("**** ******************");
            return retResult;
        }

        /// <summary>
        /// Static, and called by DLCLoader before it builds a pack. Finds the catalogue's
        /// steamAppID in the app's DLC list and returns whether it is installed, stopping at the
        /// first match. Returns false when Steam is not initialised or the ID is not listed. Both
        /// found outcomes are logged as errors.
        /// </summary>
        public static bool Platform_CheckOwnership(DLCCatalogue catalogue)
        {
            bool retResult = false;

            if (SteamManager.Initialized)
            {
                Debug.Log(string.Format("*** Starting Steam ownership test for DLC Catalogue App ID {0}...", catalogue.steamAppID));
                int dlcAppCount = Steamworks.SteamApps.GetDLCCount();
                if (dlcAppCount > 0)
                {
                    for (int count = 0; count < dlcAppCount; count++)
                    {
                        bool available;
                        string dlcName;
                        Steamworks.AppId_t dlcAppID;
                        if (Steamworks.SteamApps.BGetDLCDataByIndex(count, out dlcAppID, out available, out dlcName, 128))
                        {
                            if (dlcAppID.m_AppId == catalogue.steamAppID)
                            {
                                retResult = Steamworks.SteamApps.BIsDlcInstalled(dlcAppID);
                                if (retResult)
                                {
                                    Debug.LogError(string.Format("Pack detected, owned AND installed by Steam!"));
                                }
                                else
                                {
                                    Debug.LogError(string.Format("Pack detected, but not owned or installed by Steam!"));
                                }
                                // found it!
                                break;
                            }
                        }
                    }
                }
            }
            return retResult;
        }

        /// <summary>
        /// Maps each ship ID to its Steam app ID; any other ID gives 0.
        /// </summary>
        private uint GetAppIDFromShipID(ShipIDs shipID)
        {
            uint retAppID = 0;

            switch (shipID)
            {
                case ShipIDs.DLC01:
                    retAppID = kDLCShip01_AppID;
                    break;

                case ShipIDs.DLC02:
                    retAppID = kDLCShip02_AppID;
                    break;

                case ShipIDs.DLC03:
                    retAppID = kDLCShip03_AppID;
                    break;
            }

            return retAppID;
        }

        /// <summary>
        /// Reverse mapping. MAX_VALUE marks an app ID that is not ship DLC, which IsDLCAppIDAShip
        /// and the ship scan test for.
        /// </summary>
        private ShipIDs GetShipIDFromAppID(Steamworks.AppId_t pAppID)
        {
            ShipIDs retShipID = ShipIDs.MAX_VALUE;
            switch (pAppID.m_AppId)
            {
                case kDLCShip01_AppID:
                    retShipID = ShipIDs.DLC01;
                    break;

                case kDLCShip02_AppID:
                    retShipID = ShipIDs.DLC02;
                    break;

                case kDLCShip03_AppID:
                    retShipID = ShipIDs.DLC03;
                    break;
            }
            return retShipID;
        }

        public bool IsDLCAppIDAShip(Steamworks.AppId_t pAppID)
        {
            return (GetShipIDFromAppID(pAppID) != ShipIDs.MAX_VALUE);
        }

        /// <summary>
        /// Adds a DLCShip, named with Steam's DLC name, for each installed ship app ID not already
        /// in theShips, so repeated scans add no duplicates. Uninstalled or non-ship DLC is
        /// ignored. Returns true only when at least one ship was added.
        /// </summary>
        public bool Platform_ScanForShipDLC()
        {
            bool retResult = false;
            if (SteamManager.Initialized)
            {
                int dlcAppCount = Steamworks.SteamApps.GetDLCCount();
                if (dlcAppCount > 0)
                {
                    for (int count = 0; count < dlcAppCount; count++)
                    {
                        bool available;
                        string dlcName;
                        Steamworks.AppId_t dlcAppID;
                        if (Steamworks.SteamApps.BGetDLCDataByIndex(count, out dlcAppID, out available, out dlcName, 128))
                        {
                            bool isInstalled = Steamworks.SteamApps.BIsDlcInstalled(dlcAppID);
                            if (isInstalled)
                            {
                                ShipIDs ourShipDLC = GetShipIDFromAppID(dlcAppID);

                                if (ourShipDLC != ShipIDs.MAX_VALUE)
                                {
                                    bool alreadyHaveShip = false;
                                    foreach (DLCShip ds in theShips)
                                    {
                                        if (ds.shipID == ourShipDLC)
                                        {
                                            alreadyHaveShip = true;
                                        }
                                    }

                                    if (!alreadyHaveShip)
                                    {
                                        // add it.
                                        DLCShip newDLCShip = new DLCShip(ourShipDLC, dlcName, string.Empty);
                                        theShips.Add(newDLCShip);
                                        retResult = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return retResult;
        }

        public bool Platform_ScanForTrackDLC()
        {
            bool retResult = false;

            // Searches only the working directory, not subfolders. A file counts as loaded when
            // its path string equals a held pack's filename.
            string[] potentialDLCFiles = Directory.GetFiles(".", "*.DLC");
            if (potentialDLCFiles != null)
            {
                foreach (string dlcFile in potentialDLCFiles)
                {
                    bool hasLoadedDLC = false;
                    if (thePacks != null && (thePacks.Count > 0))
                    {
                        foreach (DLCPack dp in thePacks)
                        {
                            if (dp != null)
                            {
                                if (dp.filename == dlcFile)
                                {
                                    // Already loaded!
                                    hasLoadedDLC = true;
                                    break;
                                }
                            }
                        }
                    }

                    if (!hasLoadedDLC)
                    {
                        UnityEngine.Debug.Log(string.Format("Potential new DLC file: {0}", dlcFile));
                        // The result may be null when ownership fails. The null is not stored, so
                        // the file is checked again on the next scan.
                        DLCPack newPack = DLCLoader.LoadDLC_Async(dlcFile);
                        // An exception thrown by LoadDLC_Async for a malformed file is not caught
                        // here, so it ends the scan and later files are not read.
                        if (newPack != null)
                        {
                            thePacks.Add(newPack);
                            retResult = true;
                        }
                    }
                }
            }

            // The leaderboard and savegame updates run once after the whole scan, and only when at
            // least one pack was added.
            if (retResult)
            {
                Platform.UpdateDLCLeaderboards();
                Platform.UpdateDLCSavegame();
            }
            else
            {
                Platform.Log(Color.black, "Scanning complete, no track DLC found!");
            }

            return retResult;
        }

        // ****************************************************
        // PLATFORM SPECIFIC FUNCTIONS - HAVE PLATFORM VERSIONS
        // ****************************************************

        // FOR PS4 : SPECIFIC OPEN / CLOSE FUNCTIONS.
        public static bool Platform_OpenDLCPackage(string label)
        {
            // Always reports success without opening anything.
            bool retValue = true;
            return retValue;
        }

        /// <summary>
        /// Does nothing; PurgeAllLoadedAssetBundles calls it for each pack marked opened.
        /// </summary>
        public static void Platform_CloseDLCPackage(string label)
        {
        }

        // **********************
        // CONSTANT & VARIABLES 
        // **********************

        private List<DLCPack> thePacks;
        /// <summary>
        /// Holds the ship DLC found so far; Platform_ScanForShipDLC keeps at most one entry per
        /// ship ID.
        /// </summary>
        private List<DLCShip> theShips;

        /// <summary>
        /// Steam app IDs of the three ship DLC, shared by both mapping methods.
        /// </summary>
        private const uint kDLCShip01_AppID = 741470;
        private const uint kDLCShip02_AppID = 741710;
        private const uint kDLCShip03_AppID = 741711;
    }
}
