/*
 * Reads a DLC file whose final 8 bytes give the byte offset of a DLCCatalogue, followed by the
 * catalogue's DLCEntry records. The bytes from the start up to the first entry's scene bundle
 * offset form a header asset bundle. LoadDLC_Async checks Steam ownership, reads every entry,
 * loads the header bundle and registers one track per entry with Platform, taking each preview
 * sprite from that bundle. An unowned pack gives null. If the header bundle fails to load, the
 * pack is still returned but no tracks are registered.
 */
using System;
using System.IO;
using UnityEngine;

namespace ZenraVik
{
    public class DLCLoader
    {
        public DLCLoader()
        {
        }

        /// <summary>
        /// Leaves fs open and positioned just after the catalogue, where the entries begin; the
        /// caller must close it. When the stored offset falls outside the file body, the stream is
        /// closed and InvalidDataException is thrown.
        /// </summary>
        public static DLCCatalogue LoadDLC_Catalogue(string filename, out FileStream fs)
        {
            fs = File.OpenRead(filename);

            // seek to the end to read the location of the DLC catalogue.
            fs.Seek(-8, SeekOrigin.End);

            // convert location
            BinaryReader br = new BinaryReader(fs);
            byte[] temp = new byte[8];
            br.Read(temp, 0, 8);
            // Read in the machine's byte order; the value is used as the catalogue's start offset.
            Int64 sizeOfCatalogue = System.BitConverter.ToInt64(temp, 0);
            Debug.Log(string.Format("READ - DLC Catalogue at: {0} ", sizeOfCatalogue));

            if (sizeOfCatalogue < 0 || sizeOfCatalogue > fs.Length - 8)
            {
                fs.Close();
                throw new InvalidDataException(string.Format("DLC catalogue location {0} lies outside of {1}", sizeOfCatalogue, filename));
            }

            // seek to beginning of catalogue....
            fs.Seek(sizeOfCatalogue, SeekOrigin.Begin);

            return DLCCatalogue.DeserialiseFromStream(fs);
        }

        /// <summary>
        /// Runs synchronously: the header bundle is loaded with LoadFromMemory, and only the
        /// per-track scene bundles load asynchronously later.
        /// </summary>
        public static DLCPack LoadDLC_Async(string filename, string entitlementLabel_PS4 = "")
        {
            FileStream fs;
            DLCCatalogue catalogue = LoadDLC_Catalogue(filename, out fs);
            DLCPack retPack = null;

            if (DLCManager.Platform_CheckOwnership(catalogue))
            {
                retPack = new DLCPack(filename, string.Empty);
                retPack.entitlementLabelPS4 = entitlementLabel_PS4;

                // the hearder of the package has all the catalogue information
                if (catalogue.numberOfEntries <= 0 || catalogue.numberOfEntries > fs.Length - fs.Position)
                {
                    fs.Close();
                    throw new InvalidDataException(string.Format("DLC entry count {0} does not fit {1}", catalogue.numberOfEntries, filename));
                }
                // The count was checked first against the bytes left, since each entry needs at
                // least one byte, which also bounds this allocation.
                retPack.entries = new DLCTrack.DLCEntry[catalogue.numberOfEntries];
                for (int count = 0; count < catalogue.numberOfEntries; count++)
                {
                    retPack.entries[count] = DLCTrack.DeserialiseFromFileStream(fs);
                }
                fs.Close();

                AssetBundle loaded_assetBundle = null;
                // The first entry's scene bundle offset serves as the length of the header bundle
                // at the start of the file, which holds the preview sprites.
                Int64 sizeOfeHeader = retPack.entries[0].offsetToSceneAssetBundle_Ex;

                FileStream fs2 = File.OpenRead(filename);
                if (fs2 != null)
                {
                    if (sizeOfeHeader < 0 || sizeOfeHeader > fs2.Length || sizeOfeHeader > int.MaxValue)
                    {
                        fs2.Close();
                        throw new InvalidDataException(string.Format("DLC header size {0} does not fit {1}", sizeOfeHeader, filename));
                    }

                    byte[] temp = new byte[sizeOfeHeader];
                    fs2.Read(temp, 0, (int)sizeOfeHeader);
                    // Uses a separate stream from offset 0, because fs was already closed.
                    loaded_assetBundle = AssetBundle.LoadFromMemory(temp);
                    fs2.Close();
                }

                // load the preview asset, each header asset bundle has the preview images in it
                if (loaded_assetBundle != null)
                {
                    Debug.Log("Asset bundle loaded...");
                    foreach (DLCTrack.DLCEntry entry in retPack.entries)
                    {
                        TrackDatabase.TrackEntry newTrackEntry = CreateTrackEntry(catalogue.packageNumber, loaded_assetBundle, entry);
                        Platform.AddDLCTrack(newTrackEntry);
                    }

                    // Unload(false) frees the bundle but keeps the sprites already loaded into the
                    // track entries.
                    loaded_assetBundle.Unload(false);
                }
            }
            else
            {
                fs.Close();
            }

            return retPack;
        }

        /// <summary>
        /// Copies the display and star fields; the sprite is looked up in the bundle by the name
        /// stored when the entry was serialised.
        /// </summary>
        public static TrackDatabase.TrackEntry CreateTrackEntry(int packNumber, AssetBundle previewAssetBundle, DLCTrack.DLCEntry dlcEntry)
        {
            TrackDatabase.TrackEntry newTrackEntry = new TrackDatabase.TrackEntry();
            newTrackEntry.trackName = dlcEntry.trackName;
            newTrackEntry.trackID = dlcEntry.trackID;

            newTrackEntry.trackArtist = dlcEntry.trackArtist;
            newTrackEntry.packNumber = packNumber;

            newTrackEntry.runningOrderNumber = dlcEntry.runningOrderNumber;
            newTrackEntry.trackSceneName = dlcEntry.trackSceneName;

            newTrackEntry.starsForNormal = dlcEntry.starsForNormal;
            newTrackEntry.starsForAdvanced = dlcEntry.starsForAdvanced;
            newTrackEntry.starsForMaster = dlcEntry.starsForMaster;

            newTrackEntry.previewImage = previewAssetBundle.LoadAsset<Sprite>(dlcEntry.previewImageName);


            return newTrackEntry;
        }
    }
}
