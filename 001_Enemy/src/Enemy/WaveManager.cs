/*
 * Ties a MIDI note to a game-wide retreat signal and passes the player to enemy movement. On Start
 * it subscribes Retreat to the sequencer entry for retreatNote, so that note's on or off event
 * raises AllEnemiesRetreat for every listener. It then looks up the parent PlacementTool, the
 * GameTrack and, if none is assigned, player one's PlayerMovement. Finally it hands that player to
 * every BaseMovement beneath this object.
 */
using UnityEngine;
using System;
using MIDI;

namespace Enemy {
    [System.Serializable]
    public class WaveManager : MonoBehaviour {
        private GameTrack gameTrack;
        public PlayerMovement playerMovement;
        public MIDISequencer sequencer;
        public byte retreatNote;
        public MIDIEvent eventType;

        #region Retreat
	    public delegate void AllEnemiesRetreatDelegate(); //the event callback
	    public event AllEnemiesRetreatDelegate AllEnemiesRetreat; //the event itself, hook anybody onto that
        /// <summary>
        /// Raises AllEnemiesRetreat only when at least one handler is attached, because invoking a
        /// null event delegate would throw.
        /// </summary>
        private void Retreat(){ //this is the event, just have a function with the same signature
            if (AllEnemiesRetreat != null) {
                AllEnemiesRetreat();
            }
        }
        #endregion

        #region Events
        private PlacementTool placementTool;

        void Start() {
            if (sequencer) {
                MIDIEntry entry = sequencer.GetEntry(retreatNote);
                if (entry != null) {
                    // Switch Events
                    switch (eventType) {
                        case MIDIEvent.MIDI_NoteOn:
                            entry.NoteOn += Retreat;
                            break;
                        case MIDIEvent.MIDI_NoteOff:
                            entry.NoteOff += Retreat;
                            break;
                    }
                }
            }

            gameTrack = GameTrack.Get();

            //get a pointer to our parent, to get a pointer to its track!
            if (placementTool == null) {
                placementTool = this.GetComponentInParent<PlacementTool>();
                if (placementTool == null) {
                    Debug.LogError("DroneWaveManager can't find it's parent DronePlacementTool object.");
                }
            }

            if (gameTrack != null) {
                // The player is looked up only when a track exists, so without a GameTrack an
                // unassigned playerMovement stays null.
                if (playerMovement == null) {
                    playerMovement = PlayerMovement.FindPlayerMovement(PlayerNumber.playerOne);
                    if (playerMovement == null) {
                        Debug.LogError("PlayerMovement could not be found in WaveManager! " + name);
                    }
                }
            } else {
                Debug.LogError("Track object not assigned, please add a track!");
            }

            //find and setup all movement components
            var allMovementScripts = GetComponentsInChildren<BaseMovement>(true);
            foreach (var movement in allMovementScripts) {
                movement.ThePlayer = playerMovement;
            }
        }
        #endregion
        
        void Update () {

        }
    }
}
