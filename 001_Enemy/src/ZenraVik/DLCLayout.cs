/*
 * Defines the records stored in a DLC file and how BinaryFormatter writes and reads them. A
 * DLCTrack wraps one DLCEntry, the only part it serialises, and each DLCEntry can later load its
 * scene asset bundle from a byte range of the file. DLCCatalogue is the pack header. Reads go
 * through DLCLayoutBinder, so a stream that names any other type fails.
 */
using UnityEngine;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace ZenraVik
{
    // *******************
    // Track Entry Classes
    // *******************
    [System.Serializable]
    public class DLCTrack
    {
        public DLCTrack()
        {
            dlcEntry = new DLCEntry();
        }

        /// <summary>
        /// Reads one DLCEntry from the stream's current position and leaves the stream just after
        /// it, so repeated calls walk consecutive entries.
        /// </summary>
        public static DLCEntry DeserialiseFromFileStream(FileStream fs)
        {
            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new DLCLayoutBinder();
            return (DLCEntry)bf.Deserialize(fs);
        }

        /// <summary>
        /// Only dlcEntry is written. The sprite's name is copied in first so the preview can be
        /// found by name after loading.
        /// </summary>
        public byte[] SerialiseToByteArray()
        {
            if (previewImage != null)
            {
                dlcEntry.previewImageName = previewImage.name;
            }

            byte[] retArray = null;

            BinaryFormatter bf = new BinaryFormatter();
            using (MemoryStream ms = new MemoryStream())
            {
                bf.Serialize(ms, dlcEntry);
                retArray = ms.ToArray();
            }

            return retArray;
        }

        [System.Serializable]
        public class DLCEntry
        {
            public DLCEntry()
            {
                trackName = "New Track";
                trackArtist = "New Artist";
                trackSceneName = "D0??_??????";

                createRequest = null;
                assetBundle = null;
            }

            /// <summary>
            /// Starts loading only once per entry: while createRequest is set, later calls only
            /// reset the progress estimate to 0. The byte range given by offset and size must lie
            /// inside masterFile; otherwise the stream is closed and InvalidDataException is
            /// thrown.
            /// </summary>
            public void LoadAssetBundle_Async(string masterFile)
            {
                fakePercent = 0;
                if (createRequest == null)
                {
                    FileStream fs = File.OpenRead(masterFile);
                    if (fs != null)
                    {
                        // Comparing the offset with Length minus size avoids the overflow that
                        // offset + size could reach.
                        if (offsetToSceneAssetBundle_Ex < 0 || sizeOfSceneAssetBundle < 0 ||
                            sizeOfSceneAssetBundle > int.MaxValue ||
                            offsetToSceneAssetBundle_Ex > fs.Length - sizeOfSceneAssetBundle)
                        {
                            fs.Close();
                            throw new InvalidDataException(string.Format("Scene asset bundle of {0} lies outside of {1}", trackName, masterFile));
                        }

                        byte[] buffer  = new byte[sizeOfSceneAssetBundle];
                        fs.Seek(offsetToSceneAssetBundle_Ex, SeekOrigin.Begin);
                        fs.Read(buffer, 0, (int)sizeOfSceneAssetBundle);

                        // The result stays in createRequest; assetBundle is not set here.
                        createRequest = AssetBundle.LoadFromMemoryAsync(buffer);

                        fs.Close();
                    }
                }
            }

            /// <summary>
            /// Returns 0 before loading starts and 100 once the request is done. In between, an
            /// estimate grows by 6 per second of frame time and stops at 99; for example, it reads
            /// 30 after 5 seconds. The estimate advances on every call, so two calls in one frame
            /// add twice.
            /// </summary>
            public int PercentageLoaded()
            {
                int ret = 0;
                if (createRequest != null)
                {
                    if (createRequest.isDone)
                    {
                        ret = 100;
                    }
                    else 
                    {
                        fakePercent += Time.deltaTime * 6f;
                        ret = (int) Mathf.Min(99, fakePercent);
                    }
                }
                return ret;
            }

            public string trackName;
            public int trackID;
            public string trackArtist;
            public string trackSceneName; // this must be in the format: D0??_???????? (where ? is upper case alphanumerical) in order to support high score accomplishments

            [HideInInspector]
            public string previewImageName;

            public int runningOrderNumber;

            public int starsForNormal;
            public int starsForAdvanced;
            public int starsForMaster;

            /// <summary>
            /// Byte position of this track's scene bundle in the DLC file. Together with
            /// sizeOfSceneAssetBundle it marks the range LoadAssetBundle_Async reads.
            /// </summary>
            [HideInInspector]
            public long offsetToSceneAssetBundle_Ex;

            [HideInInspector]
            public long sizeOfSceneAssetBundle;

            /// <summary>
            /// The non-serialised fields are runtime state only and hold their defaults after
            /// deserialising.
            /// </summary>
            [System.NonSerialized]
            public AssetBundle assetBundle;

            [System.NonSerialized]
            public AssetBundleCreateRequest createRequest;

            [System.NonSerialized]
            public bool owned;

            private float fakePercent;
        }

        [SerializeField]
        public DLCEntry dlcEntry;
        public Sprite previewImage;
        public string sceneAssetBundleFilename;
    }

    [System.Serializable]
    public class DLCCatalogue
    {
        public DLCCatalogue()
        {
        }

        /// <summary>
        /// Serialises the whole catalogue; DeserialiseFromStream reads it back from the stream's
        /// current position.
        /// </summary>
        public byte[] SerialiseToByteArray()
        {
            byte[] retArray = null;

            BinaryFormatter bf = new BinaryFormatter();
            using (MemoryStream ms = new MemoryStream())
            {
                bf.Serialize(ms, this);
                retArray = ms.ToArray();
            }

            return retArray;
        }

        public static DLCCatalogue DeserialiseFromStream(FileStream fs)
        {
            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new DLCLayoutBinder();
            return (DLCCatalogue)bf.Deserialize(fs);
        }

        public int numberOfEntries;
        public int packageNumber;
        public uint steamAppID;
    }

    // Only the DLC layout types may be read back from a DLC file.
    internal sealed class DLCLayoutBinder : SerializationBinder
    {
        /// <summary>
        /// Compares only the full type name and ignores the assembly name.
        /// </summary>
        public override System.Type BindToType(string assemblyName, string typeName)
        {
            if (typeName == typeof(DLCCatalogue).FullName) return typeof(DLCCatalogue);
            if (typeName == typeof(DLCTrack.DLCEntry).FullName) return typeof(DLCTrack.DLCEntry);
            throw new SerializationException(string.Format("Unexpected type in DLC file: {0}", typeName));
        }
    }
}
