/*
 * Maps MIDI note numbers to prefabs and placement flags for one group of track objects.
 * ProcessMIDIFile parses the group's MIDI file, builds one entry per unique note, carries over
 * settings from old entries with the same note, and sorts the list by note. The lookup methods
 * then search that list by note. Notes that have left the file lose their settings, and new notes
 * start with defaults.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TrackObjectsEngine
{
    [System.Serializable]
    public class ObjectReference
    {
        /// <summary>
        /// The lookups below use the first entry whose value matches.
        /// </summary>
        public byte uNoteAssignment;
        public string description; //This mirrors the textname in the Object-Entry Table
        [SerializeField] public Object prefabObject;
        public bool bRandomVerticalRotation = false; // allows this object to be randomised on the Y axis (up-down) on instantiation
        public bool bMaintainUpright = false; // prevents this object from obeying any twisting
    }

    [System.Serializable]
    public class ObjectManager
    {
        public string groupName = "New group";
        public int noteRangeMin = 1;
        public int noteRangeMax = 255;
        public bool conformToTunnel = false;
        public bool bExpanded = false;
        public bool bNotesExpanded = false;
        public string midiFilePath;
        [SerializeField] public MIDIParserEngine.MIDIParser midiParser;
        [SerializeField] public List<ObjectReference> listOfObjects;

        public ObjectManager()
        {

        }

        /// <summary>
        /// Does nothing for a null or empty path. The path is appended directly to
        /// Application.dataPath, so any separator must be part of midiFilePath.
        /// </summary>
        public void ProcessMIDIFile(GameTrack gameTrack)
        {
            if (midiFilePath != null && midiFilePath.Length > 0)
            {
                if (midiParser == null)
                {
                    midiParser = new MIDIParserEngine.MIDIParser();
                }
                midiParser.ProcessMIDI(Application.dataPath + midiFilePath, gameTrack.defaultBPM);
                
                // create new note info
                List<ObjectReference> newList = new List<ObjectReference>();
                for (int i = 0; i < midiParser.NumUniqueNotes; i++)
                {
                    ObjectReference newObject = new ObjectReference();
                    MIDIParserEngine.MIDIUniqueNote unote = midiParser.uniqueNotes[i];
                    newObject.uNoteAssignment = unote.note;
                    newList.Add(newObject);
                }

				// compare with orig list-of-objects, hopefully retaining the information
                if (listOfObjects != null)
                {
                    // For each old entry, only the first new entry with the same note receives its
                    // settings; if the old list held a note twice, the later old entry wins.
                    foreach (ObjectReference oldObject in listOfObjects)
                    {
                        foreach (ObjectReference newObject in newList)
                        {
                            if (newObject.uNoteAssignment == oldObject.uNoteAssignment)
                            {
                                newObject.description = oldObject.description;
                                newObject.prefabObject = oldObject.prefabObject;
                                newObject.bRandomVerticalRotation = oldObject.bRandomVerticalRotation;
                                newObject.bMaintainUpright = oldObject.bMaintainUpright;
                                break;
                            }
                        }
                    }
                }

                // sort the notes into order
                newList.Sort(delegate(ObjectReference or1, ObjectReference or2)
                {
                    return or1.uNoteAssignment.CompareTo(or2.uNoteAssignment);
                });
                listOfObjects = newList;
            }
        }


        /// <summary>
        /// Matching entries with no prefab are skipped, so a later duplicate that has a prefab can
        /// still be returned; returns null if none has one.
        /// </summary>
        public Object GetPrefabForNote(byte noteIndex)
        {
            Object ret = null;

            for (int i = 0; i < listOfObjects.Count; i++)
            {
                ObjectReference or = listOfObjects[i];
                if (noteIndex == or.uNoteAssignment && or.prefabObject != null)
                {
                    ret = or.prefabObject;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Unlike GetPrefabForNote, the first matching entry decides even when it has no prefab;
        /// unknown notes give false, and ShouldRemainUpright works the same way.
        /// </summary>
        public bool ShouldRandomiseYAxisRotation(byte noteIndex)
        {
            foreach (ObjectReference note in listOfObjects)
            {
                if (noteIndex == note.uNoteAssignment)
                {
                    return note.bRandomVerticalRotation;
                }
            }

            return false;
        }

        public bool ShouldRemainUpright(byte noteIndex)
        {
            foreach (ObjectReference note in listOfObjects)
            {
                if (noteIndex == note.uNoteAssignment)
                {
                    return note.bMaintainUpright;
                }
            }

            return false;
        }
    }
}
