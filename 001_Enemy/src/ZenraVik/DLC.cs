/*
 * Describes downloadable content: DLCShip names a ship and its entitlement label, and DLCPack
 * groups track entries stored in one file, opening the package once before asking matching entries
 * to load their asset bundles and reporting their load progress.
 */
using UnityEngine;
using ZenraVik;

namespace ZenraVik
{
    public class DLCShip
    {
        public ShipIDs shipID;
        public string shipName;
        public string entitlementLabelPS4; //Unique label if app store (PSN, steam or apple-) require an entitlement check

        private DLCShip()
        {

        }
        public DLCShip(ShipIDs shipID_in, string shipName_in, string entitlementLabelPS4_in= "")
        {
            shipID = shipID_in;
            shipName = shipName_in;
            entitlementLabelPS4 = entitlementLabelPS4_in;
        }
    }

    public class DLCPack
    {
        public int packNumber;
        public string filename;
        public string entitlementLabelPS4; //Unique label if app store (PSN, steam or apple-) require an entitlement check
        public bool packageOpened;
        /// <summary>
        /// Not set by the constructor; both methods treat a null array as a pack with no entries.
        /// </summary>
        public DLCTrack.DLCEntry[] entries;

        public DLCPack(string theFile, string entitlementLabelPS4_in="")
        {
            filename = theFile;
            entitlementLabelPS4 = entitlementLabelPS4_in;
            packageOpened = false;
        }


        //////////////////////////////
        //LOAD TRACK ASSETS (ASYNC) //
        ////////////////////////////
        public void LoadTrackAssets_Async(int trackID)
        {
            // Each entry whose trackID matches starts loading from this pack's file. The package
            // is opened first, and packageOpened stays false if opening fails, so the next call
            // tries again.
            if (entries != null)
            {
                foreach (DLCTrack.DLCEntry dE in entries)
                {
                    if (dE.trackID == trackID)
                    {
                        if (!packageOpened)
                        {
                            //do anything special for the specific DLC entitlement for this file/track (stream)

                            packageOpened = DLCManager.Platform_OpenDLCPackage(entitlementLabelPS4);
                        }
                        dE.LoadAssetBundle_Async(filename);
                    }
                }
            }
        }


        //GetTrackAssetLoadPercentage (%)
        public int GetTrackAssetLoadPercentage(int trackID)
        {
            // Reports the last matching entry's percentage, or 0 when entries is null or no entry
            // has that trackID.
            int percentLoaded = 0;
            if (entries != null)
            {
                foreach (DLCTrack.DLCEntry dE in entries)
                {
                    if (dE.trackID == trackID)
                    {
                        percentLoaded = dE.PercentageLoaded();
                    }
                }
            }
            return percentLoaded;
        }
    }
}
