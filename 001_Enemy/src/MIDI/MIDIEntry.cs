/*
 * Tracks one MIDI note number against a millisecond clock, and raises NoteOn, NoteOff and
 * VelocityChange as the time enters and leaves that note's events in noteList. A cursor,
 * currentIndex, is kept between Update calls, so each search starts where the last one ended and
 * walks forward or backward from there. This relies on noteList being ordered by time. While an
 * event is active, velocity ramps from the previous event's velocity towards this one's.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MIDI
{
	[Serializable]
	public class MIDIEntry
	{

		#region Public Interface

		// Events {
		public delegate void MIDINoteOff();
		public delegate void MIDIVelocityChange();
		public delegate void MIDINoteOn();
		
		public event MIDINoteOn		 NoteOn       	= null; 
		public event MIDINoteOn		 NoteOff       	= null; 
		public event MIDIVelocityChange VelocityChange	= null; 

		public byte 	note;
		public byte		velocity;
		/// <summary>
		/// Cursor into noteList kept across Update calls. Reset sets it to 0.
		/// </summary>
		private int		currentIndex;
		public float	fraction;
		public bool		on;

		public List< MIDIParserEngine.MIDINote >		noteList;
		
		// Constructors {

		public MIDIEntry (byte theNote)
		{
			note = theNote;
			Reset ();
		}

		public MIDIEntry()
		{
			Reset ();
		}
		
		// Eventing Methods {
		
		private bool IsNoteActive( MIDIParserEngine.MIDINote note, int timeMS )
		{
			// The bounds are strict, so a time exactly equal to startTimeMS or endTimeMS counts as
			// inactive and is treated as a gap, which turns the entry off.
			if (timeMS > note.startTimeMS && timeMS < note.endTimeMS) {
				return true;
			}

			return false;
		}

		private bool IsNoteBefore( MIDIParserEngine.MIDINote note, int timeMS )
		{
			return note.endTimeMS < timeMS;
		}

		private bool IsNoteAfter( MIDIParserEngine.MIDINote note, int timeMS )
		{
			return note.startTimeMS > timeMS;
		}

		private void TurnedOff(int timeMS)
		{
			// The on flag makes NoteOff fire once per transition rather than on every frame spent
			// in a gap.
			if (on) {
				on = false;

				velocity = noteList[currentIndex].velocity;

				if (NoteOff != null) {
					NoteOff ();
				}
				if (VelocityChange != null) {
					VelocityChange ();
				}
			}
		}

		private void TurnedOn(int timeMS)
		{
			if (!on) {
				on = true;
				if (NoteOn != null) {
					NoteOn ();
				}
			}
		}

		private void ProcessNote( int timeMS )
		{
			// NoteOn fires only on the first frame of an event; later frames only refresh fraction
			// and velocity.
			TurnedOn (timeMS);

			int prevIndex = currentIndex - 1;
			int prevVelocity = 1;

			if (prevIndex >= 0) {
				prevVelocity = noteList[prevIndex].velocity;
			}

			fraction = (float)(timeMS - noteList[currentIndex].startTimeMS)/(float)(noteList[currentIndex].durationMS);

			// Example: start 1000, duration 500 and time 1250 give a fraction of 0.5; a previous
			// velocity of 40 and this event's 100 then give 70. The first event ramps from 1, and
			// Mathf.Lerp clamps the fraction to 0..1.
			velocity = (byte)(Mathf.Lerp (prevVelocity, noteList [currentIndex].velocity, fraction));

			if (VelocityChange != null) {
				VelocityChange ();
			}

		}

		
		// Game Update happens here
		public void Update(int timeMS)
		{
			if (noteList == null) {
				return;
			}

			MIDIParserEngine.MIDINote note = noteList [currentIndex];

			bool noteFound = false;


			if( IsNoteActive(note, timeMS ) )
			{

				noteFound = true;
				ProcessNote( timeMS );


			} else if (IsNoteBefore (note, timeMS)) {

				// search forward
				while( IsNoteBefore( note, timeMS ) && (currentIndex < noteList.Count-1) )
				{
					note = noteList[ ++currentIndex ];

					if( IsNoteActive( note, timeMS ) )
					{
						noteFound = true;
						ProcessNote( timeMS );
						break;
					}

					if( IsNoteAfter( note, timeMS ) )
					{
						break;
					}
				}

			} else {

				// search backwards
				while( IsNoteAfter( note, timeMS ) && (currentIndex > 0) )
				{
					note = noteList[ --currentIndex ];

					if( IsNoteActive( note, timeMS ) )
					{
						noteFound = true;
						ProcessNote( timeMS );
						break;
					}

					if( IsNoteBefore( note, timeMS ) )
					{
						break;
					}
				}
				
			}


			// Reached when the cursor ends in a gap between events or past either end of the list.
			if (!noteFound) {
				TurnedOff (timeMS);
			}
		}

		public void Reset()
		{
			on = false;
			currentIndex = 0;
			fraction = 0.0f;
			velocity = 1;
		}

		#endregion
  	}
}
