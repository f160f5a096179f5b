/*
 * Holds one MIDIEntry per distinct note and advances them all each frame using the game track's
 * music time. BuildEntryList creates the entries from the parser's data. Start then fetches the
 * GameTrack, and Update does nothing until that has succeeded. Other components look up entries by
 * note number through GetEntry, VelocityForNote and IsNoteOn.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MIDI
{
	public class MIDISequencer : MonoBehaviour
	{
		
		public string filename;
		[SerializeField] public MIDIParserEngine.MIDIParser parser = null;
		
		[SerializeField] private List< MIDIEntry >	activeEntries;

		private GameTrack gameTrack;
		
		private bool initialised;

		public int VelocityForNote( byte note )
		{
			// Returns 0 when no entry exists for the note.
			int velocity = 0;
			
			MIDIEntry entry = GetEntry( note );
			if (entry != null) {
				velocity = entry.velocity;
			}
			
			return velocity;
		}
		
		public bool IsNoteOn( byte note )
		{
			bool on = false;
			
			MIDIEntry entry = GetEntry( note );
			if (entry != null) {
				on = entry.on;
			}
			
			return on;
		}
		
		public int NumEntries
		{
			get{
				if (activeEntries != null) {
					return activeEntries.Count;
				}
				return 0;
			}
		}
		
		#region Initialisation
		
		bool Initialise()
		{
			if (activeEntries == null) {
				Debug.LogError ("You haven't set up and assigned the MIDI file for this sequencer...");
			} else if (gameTrack == null)
			{
				gameTrack = GameTrack.Get ();
				
				// initialised is set only on the path that fetches the GameTrack. With no entry
				// list it stays false.
				initialised = true;
			}
			
			return initialised;
		}
		
		private void ResetEntries()
		{
			if (activeEntries != null) {
				if (activeEntries.Count > 0) {
					foreach (MIDIEntry entry in activeEntries) {
						entry.Reset ();
					}
				}
			}
		}
		
		public void BuildEntryList()
		{
			if (parser != null) {
				if (activeEntries == null) {
					activeEntries = new List< MIDIEntry > ();
				}
				else {
					activeEntries.Clear ();
				}

				// Each unique note gets an entry whose noteList holds that note's events from
				// noteDurations, kept in the parser's order. That order is what MIDIEntry.Update
				// searches through.
				foreach (MIDIParserEngine.MIDIUniqueNote uniqueNote in parser.uniqueNotes) {
					MIDIEntry entry = new MIDIEntry( uniqueNote.note );
					entry.noteList = new List<MIDIParserEngine.MIDINote>();

					foreach( MIDIParserEngine.MIDINote note in parser.noteDurations )
					{
						if( note.note == uniqueNote.note )
						{
							entry.noteList.Add( note );
						}
					}

					activeEntries.Add (entry);
				}
			}

			Debug.Log ("List building completed.");
		}
		
		#endregion


		// Use this for initialization
		void Start ()
		{
			if (!initialised) {
				if( !Initialise() )
				{
					return;
				}
			}
		}
		
		public MIDIEntry GetEntry( byte note )
		{
			
			// Linear search that returns the first entry with a matching note number.
			foreach (MIDIEntry entry in activeEntries) {
				if (entry.note == note) {
					return entry;
				}
			}
			
			return null;
		}

		// Update is called once per frame
		void Update ()
		{
			if (gameTrack) {
				
				int timeMS = gameTrack.musicTime;

				for (int i=0; i < activeEntries.Count; ++i) {
					MIDIEntry entry = activeEntries [i];


					if (entry != null) {
						entry.Update (timeMS);
					}
				}
			}
		}

	}
}
