/*
 * Maps MIDI note numbers to enemy prefabs for wave placement. ProcessMIDIFile parses a layout MIDI
 * file, rebuilds listOfObjects with one entry per unique note, keeps the settings of entries whose
 * note survives, and sorts the list by note. GetPrefabForNote then looks up a prefab by note from
 * that list.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Enemy
{
    [System.Serializable]
    public class EnemyWaveReference
    {
        /// <summary>
        /// Key of the entry: GetPrefabForNote matches on it, and ProcessMIDIFile uses it to carry
        /// old settings into the rebuilt list.
        /// </summary>
        public byte uNoteAssignment;

        [SerializeField]
        public UnityEngine.Object prefabObject;
        public string description;
        /// <summary>
        /// Copied across rebuilds together with description and prefabObject; nothing in this class
        /// reads it otherwise.
        /// </summary>
        public bool bExpanded;
    }

    // Routine to handle the placement of enemies
    public class PlacementTool : MonoBehaviour
    {

        public string layoutMIDIFile;

        public MIDIParserEngine.MIDIParser droneMIDI;

        public List<EnemyWaveReference> listOfObjects;


        public bool bNotesExpanded;


        /// <summary>
        /// Scans in list order and returns the first entry whose note matches and whose prefab is
        /// set, so a matching entry with a null prefab is passed over. Returns null when no entry
        /// qualifies.
        /// </summary>
        public Object GetPrefabForNote( byte noteIndex )
        {
            Object o = null;

            for ( int i = 0; i < listOfObjects.Count; ++i )
            {
                EnemyWaveReference obj = listOfObjects[i];

                if ( noteIndex == obj.uNoteAssignment )
                {
                    if ( obj.prefabObject != null )
                    {
                        o = obj.prefabObject;

                        break;
                    }
                }
            }

            return o;
        }


        /// <summary>
        /// Does nothing when layoutMIDIFile is null or empty, leaving the current list as it is.
        /// </summary>
        public void ProcessMIDIFile( GameTrack gameTrack )
        {
            if ( layoutMIDIFile != null && layoutMIDIFile.Length > 0 )
            {
                if ( droneMIDI == null )
                    droneMIDI = new MIDIParserEngine.MIDIParser();


                // The path is joined with no separator, so layoutMIDIFile must begin with one,
                // e.g. "/Layouts/wave.mid".
                droneMIDI.ProcessMIDI( Application.dataPath + layoutMIDIFile, gameTrack.defaultBPM );

                List<EnemyWaveReference> newList = new List<EnemyWaveReference>();

                // Reconstruct the object list...
                for ( int i = 0; i < droneMIDI.NumUniqueNotes; ++i )
                {
                    // Fresh entries start collapsed, with no description or prefab, until the
                    // merge below fills them.
                    EnemyWaveReference newRef = new EnemyWaveReference();

                    // Retrieve the info from the MIDI note...
                    MIDIParserEngine.MIDIUniqueNote uniqueNote = droneMIDI.uniqueNotes[i];


                    newRef.bExpanded = false;
                    newRef.uNoteAssignment = uniqueNote.note;


                    newList.Add( newRef );
                }

                // Each old entry copies its settings into the first new entry with the same note.
                // Notes that are no longer in the file are dropped. If two old entries share a
                // note, the later one overwrites the earlier.
                if ( listOfObjects != null )
                {
                    foreach (EnemyWaveReference ref1 in listOfObjects)
                    {
                        foreach ( EnemyWaveReference ref2 in newList )
                        {
                            if ( ref2.uNoteAssignment == ref1.uNoteAssignment )
                            {
                                ref2.bExpanded = ref1.bExpanded;
                                ref2.description = ref1.description;
                                ref2.prefabObject = ref1.prefabObject;
                                break;
                            }
                        }
                    }
                }

                // Now sort the list into order...
                newList.Sort( delegate( EnemyWaveReference dr1, EnemyWaveReference dr2)
                {
                    // Ascending by note, e.g. 42, 36, 38 becomes 36, 38, 42.
                    return dr1.uNoteAssignment.CompareTo( dr2.uNoteAssignment );
                } 
                );


                // The old list is discarded here, so entries not merged above are lost.
                listOfObjects = newList;
            }
        }


        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }
    }
}
