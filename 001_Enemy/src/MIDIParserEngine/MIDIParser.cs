/*
 * Reads a Standard MIDI File from disk into a flat list of events, then derives note timings from
 * those events. ProcessMIDI drives every step: it opens the file, checks the MThd tag and header,
 * and reads each track's events through GetNextEvent. GetNextEvent hands each event to
 * HandleMetaEvent or HandleEvent and keeps the running status and the track's tick total in shared
 * fields. Events from all tracks are then merged by tick, and ComputeEventTimes turns ticks into
 * milliseconds in place. Only after that do DetermineNoteDurations and DetermineUniqueNotes build
 * their lists, because both read MIDITicks as milliseconds. All big-endian reads go through Read8
 * on one BinaryReader, so they must happen in file order.
 */
using System.Collections.Generic;
using System.Linq;

using System.IO;

using UnityEngine;

namespace MIDIParserEngine
{
	/// <summary>
	/// Fields of the MThd chunk, filled by ReadMainHeader in file order. Only uTrackCount and
	/// uDeltaTicksOerQuarterNote are read later: the first bounds the track loop and the second is
	/// the tick divisor in ComputeEventTimes.
	/// </summary>
	class MIDIHeader
	{
		public uint		uSizeInBytes = 0;
		public ushort	uTrackLayout = 0;
		public ushort	uTrackCount = 0;
		public ushort	uDeltaTicksOerQuarterNote = 0;
		
	}

	/// <summary>
	/// One instance is reused for every track. ReadTrackHeader resets uTrackTicks to zero for each
	/// MTrk chunk, GetNextEvent adds each delta to it, and any time-signature meta event overwrites
	/// uNotesPerBar and uCurrentDenominator.
	/// </summary>
	class MIDITrackHeader
	{
		public uint	uFourCC = 0;
		public uint	uTrackBytes = 0;
		public uint	uTrackTicks = 0;
		public uint	uNotesPerBar = 0;
		public uint	uCurrentDenominator = 0;
	}
	
	/// <summary>
	/// One parsed event. uCommand holds the status byte for channel events but the meta type byte
	/// for meta events, because HandleMetaEvent overwrites it. MIDITicks holds the absolute track
	/// tick until ComputeEventTimes replaces it with milliseconds.
	/// </summary>
	[System.Serializable]
	public class MIDIEvent
	{
		public const byte MIDI_SET_TEMPO = 0x51;
		public const byte MIDI_SET_TIME_SIG = 0x58;

		public byte		uCommand = 0;
		public int		MIDITicks = 0;
		/// <summary>
		/// Note number for note and aftertouch events; for a tempo meta event it holds the 24-bit
		/// microseconds per quarter note instead.
		/// </summary>
		public int		note = 0;
		public bool 	bOn = false;
		/// <summary>
		/// True only for note-on and note-off; a note-on with velocity 0 is stored with bOn false,
		/// as a note-off.
		/// </summary>
		public bool		bNote = false;
		public byte		uVelocity = 0;
		
		public			byte[] 	acData = null;
	}

	/// <summary>
	/// For each note number, how many note-on events DetermineUniqueNotes counted.
	/// </summary>
	[System.Serializable]
	public class MIDIUniqueNote
	{
		public byte note = 0;
		public int occurances = 0;
	}

	/// <summary>
	/// A matched note-on/note-off pair; all times are milliseconds from the start of the file, as
	/// set by ComputeEventTimes.
	/// </summary>
	[System.Serializable]
	public class MIDINote
	{
		public byte note = 0;
		public byte velocity = 0;
		public int startTimeMS = 0;
		public int durationMS = 0;
		
		public int endTimeMS { get{ return startTimeMS + durationMS; } }
	}


	[System.Serializable]
	public class MIDIParser
	{
		private const uint MIDI_FOUR_CC	= 0x4D546864;
		private const uint MIDI_TRACK_4CC = 0x4D54726B;
		
		MIDIHeader				header = null;
		MIDITrackHeader			currentTrackHeader = null;
		MIDIEvent				currentEvent = null;
		FileStream				fileStream = null;
		BinaryReader			binaryReader = null;
		/// <summary>
		/// Last channel status byte read; an event whose first byte is below 0x80 reuses it. Meta
		/// and sys-ex events leave it unchanged.
		/// </summary>
		byte					runningStatus = 0;
		
		public List<MIDIEvent> eventList = null;
		public List<MIDIUniqueNote> uniqueNotes = null;
		public List<MIDINote> noteDurations = null;
		
		public int NumEvents
		{
			get
			{ 
				if(eventList!=null)
					return eventList.Count;
				else
					 return 0;
			}
		}

		public int NumUniqueNotes
		{
			get
			{ 
				if(uniqueNotes!=null)
					return uniqueNotes.Count;
				else
					 return 0;
			}
		}
		
		/// <summary>
		/// Linear search; returns 0 for a note never played or before any file has been processed.
		/// </summary>
		public int NumNoteOccurances( byte note )
		{
			int count = 0;
			if(uniqueNotes!=null)
			{
				foreach( MIDIUniqueNote mun in uniqueNotes )
				{
					if(note == mun.note)
					{
						count = mun.occurances;
						break;
					}
				}
			}
			return count;
		}
		
		public int NumNoteDurations
		{
			get
			{ 
				if(noteDurations!=null)
					return noteDurations.Count;
				else
					 return 0;
			}
		}
		
		/// <summary>
		/// Returns false without touching the disk for an empty name. On success the stream and
		/// reader stay open in fields until ProcessMIDI closes them.
		/// </summary>
		bool Open( string filename )
		{
			bool success = false;
			if(filename.Length>0)
			{
				fileStream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read );
				if(fileStream!=null)
				{
					binaryReader = new BinaryReader(fileStream);
					if(binaryReader!=null)
					{
						success = true;
					}
					else
					{
						fileStream.Close();
					}
				}
			}
			return success;
		}
		
		/// <summary>
		/// Replaces each event's tick count with milliseconds, starting at defaultBPMToUse until a
		/// tempo event changes it. Ticks must be ascending across the list, so ProcessMIDI sorts the
		/// events of all tracks by tick first.
		/// </summary>
		void ComputeEventTimes( int defaultBPMToUse)
		{
			// A zero here, or a zero defaultBPMToUse, throws DivideByZeroException, which
			// ProcessMIDI catches and reports as false.
			uint ticksPerQuarter = header.uDeltaTicksOerQuarterNote;
			
			// (microseconds per minute) / (quart notes per minute) = microseconds per quarter note
			uint microsecondsPerQNote = (uint)(60000000/defaultBPMToUse);
			// Despite the name this accumulates microseconds; it is divided by 1000 only when
			// written back to each event, so the millisecond rounding of one event does not carry
			// into the next.
			uint delta_ms = 0;
			int priorTicks = 0;
			for( int i=0; i<NumEvents; i++ )
			{
				MIDIEvent ev = eventList[i];
				// Times are built from deltas because the tempo can change between events; each
				// delta is scaled by the tempo in force since the previous event.
				int deltaTicks = ev.MIDITicks - priorTicks;

				// Example: 480 ticks per quarter at a default of 120 BPM gives 500000 microseconds
				// per quarter, so a delta of 960 ticks adds 960 * 500000 / 480 = 1000000
				// microseconds, which is 1000 ms.
				ulong timeInMicroseconds = (ulong)deltaTicks * microsecondsPerQNote;
				timeInMicroseconds /= ticksPerQuarter;
				delta_ms += (uint)timeInMicroseconds;

				priorTicks = ev.MIDITicks;
				ev.MIDITicks = (int)(delta_ms/1000);

				// The tempo switches after this event's own time is computed, so it only affects
				// later events. Events at the same tick keep the order the tracks were read in,
				// because the sort before this call is stable.
				if( ev.uCommand == 0x51 )
				{									
					microsecondsPerQNote = (uint)ev.note;
					
					int bpm = (int)(60000100/microsecondsPerQNote);
					
					Debug.Log( "MIDI - BPM is " + bpm );
				}
			}
		}
		
		/// <summary>
		/// Returns true only when every stage succeeds. Each call replaces the previous lists with
		/// new ones, so results from an earlier file are lost even if this one fails, and after a
		/// failure the lists may hold partial data.
		/// </summary>
		public bool ProcessMIDI( string filename, int defaultBPM )
		{
			bool processed = false;
			if( Open(filename) == true )
			{
				if(uniqueNotes != null)
				{
					uniqueNotes.Clear();
					uniqueNotes = null;
				}
				if(noteDurations != null)
				{
					noteDurations.Clear();
					noteDurations = null;
				}
				if(eventList!=null)
				{
					eventList.Clear();
					eventList = null;
				}
				header = null;
				currentTrackHeader = null;
				currentEvent = null;
			
				currentTrackHeader = new MIDITrackHeader();
				header = new MIDIHeader();
				
				eventList = new List<MIDIEvent>();
				noteDurations = new List<MIDINote>();
				uniqueNotes = new List<MIDIUniqueNote>();
				
				// main header
				if( CheckFourCC() == true && ReadMainHeader() == true )
				{
					bool aborted = false;
					
					// The track length is not used to skip ahead. Each track is read event by
					// event up to its end-of-track meta event, so the next MTrk header must follow
					// directly.
					for( int i=0; i<header.uTrackCount; i++ )
					{
						// read track header
						if( ReadTrackHeader() == false ) {
							aborted = true;
							break;
						}
						
						// cmds list
						{
							EMIDIEventType type = EMIDIEventType.eMIDIEvent_MAX;
							
							// Running out of bytes makes BinaryReader.ReadByte throw
							// EndOfStreamException, which lands in this catch.
							try{ // detect any kind of error during parsing
								do {
									type = GetNextEvent();
									
									// Sys-ex and end-of-track results are not stored.
									if( type == EMIDIEventType.eMIDIEvent_Normal )
									{
										eventList.Add(currentEvent);
									}
									else if( type == EMIDIEventType.eMIDIEvent_Meta )
									{
										eventList.Add(currentEvent);
									}
								}
								while( type != EMIDIEventType.eMIDIEvent_MAX && type != EMIDIEventType.eMIDIEvent_EndOfTrack );
							}
							catch{
								aborted = true; 
							}
						}
					}
					
					if(aborted == false)
					{
						try
						{
							// Merges all tracks into one time line; Enumerable.OrderBy is stable,
							// so events at the same tick keep their read order.
							eventList = eventList.OrderBy( ev => ev.MIDITicks ).ToList();
							// The order of these calls matters: DetermineNoteDurations reads
							// MIDITicks as milliseconds, which holds only after ComputeEventTimes.
							ComputeEventTimes(defaultBPM);
							DetermineNoteDurations( );
							DetermineUniqueNotes();
							processed = true;
						}
						catch
						{
							// leave processed as false
						}
					}
				}
			
				binaryReader.Close();
				fileStream.Close();
	
			}
			return processed;
		}
		
		/// <summary>
		/// Besides answering, it increments the matching entry's count, so DetermineUniqueNotes
		/// adds a new entry only when this returns false.
		/// </summary>
		bool HasNoteAlreadyBeenFound(byte note)
		{
			bool hasAlreadyBeenFound = false;
			if(uniqueNotes!=null)
			{
				for( int v=0;v<NumUniqueNotes;v++)
				{
					MIDIUniqueNote foundNote = uniqueNotes[v];
					
					if(foundNote.note == note)
					{
						foundNote.occurances++;
						hasAlreadyBeenFound = true;
						break;
					}
				}
			}
			return hasAlreadyBeenFound;
		}

		/// <summary>
		/// Counts note-on events per note number, with entries in order of first occurrence.
		/// Note-offs, including velocity-0 note-ons, are skipped.
		/// </summary>
		void DetermineUniqueNotes()
		{
			if(eventList!=null)
			{
				for(int v=0; v<NumEvents; v++)
				{
					MIDIEvent ev = eventList[v];
					if(ev.bNote == true && ev.bOn == true)
					{
						if(!HasNoteAlreadyBeenFound((byte)ev.note))
						{
							MIDIUniqueNote newNote = new MIDIUniqueNote();
							newNote.note = (byte)ev.note;
							newNote.occurances = 1;
							uniqueNotes.Add(newNote);
						}
					}
				}
			}
		}

		/// <summary>
		/// Pairs each note-on with the next note-off of the same note number, ignoring the channel.
		/// Example: note 60 on at 1000 ms and off at 1500 ms gives startTimeMS 1000 and durationMS
		/// 500. A second note-on while that note is open is logged and dropped. A note-off with no
		/// open note is logged. Notes still open at the end are discarded.
		/// </summary>
		void DetermineNoteDurations( )
		{
			if(eventList!=null)
			{
				List<MIDINote> midiTimings = new List<MIDINote>( );
				MIDINote currentMIDITiming = null;
				
				for( int i=0; i<NumEvents; i++ )
				{
					MIDIEvent ev = eventList[i];
					if( ev.bNote == true )
					{
						bool found = false;
						for( int j=0; j<midiTimings.Count; j++ )
						{
							// After the break, currentMIDITiming still refers to the matching
							// entry, which the note-off branch below relies on.
							currentMIDITiming = midiTimings[j];
							if( currentMIDITiming.note == (byte)ev.note )
							{
								found = true;
								break;
							}
						}
						
						if(found == true)
						{
							if( ev.bOn == false )
							{
								currentMIDITiming.durationMS = ev.MIDITicks - currentMIDITiming.startTimeMS;
								noteDurations.Add( currentMIDITiming );
								midiTimings.Remove( currentMIDITiming );
							}
							else
							{
								Debug.LogWarning( "MIDI file contains a note on but the note is already on... possibly corrupt?" );
							}
						}
						else
						{
							if( ev.bOn == false )
							{
								Debug.LogWarning( "MIDI file contains a note off that doesn't match a note on... possibly corrupt?" );
							}
							else
							{
								MIDINote midiTiming = new MIDINote();
								midiTiming.note =(byte)ev.note;
								midiTiming.durationMS = 0;
								midiTiming.startTimeMS = ev.MIDITicks;
								midiTiming.velocity = ev.uVelocity;
								midiTimings.Add( midiTiming );
							}
						}
					}
				}

				if(midiTimings.Count>0)
				{
					midiTimings.Clear();
					Debug.LogWarning( "There are still open notes in the MIDI file, this could indicate corruption." );
				}
				midiTimings = null;
			}
		}

		/// <summary>
		/// Reads a variable-length quantity of at most four bytes: 7 bits per byte, most
		/// significant first, with the high bit meaning another byte follows. Example: 0x81 then
		/// 0x00 gives 1, shifted to 128, then OR 0, so 128.
		/// </summary>
		uint ReadVarLength()
		{
			uint value = 0;
			byte c = 0x7F;
			
			for( int i=0; i<4; i++ )
			{
				byte uRead = Read8();
				value |= ((uint)uRead & c);
				
				if( uRead < 128 ){ break; }
				
				value <<= 7;
			}
			return value;
		}
		
		
		void HandleSysexEvent( )
		{
			// sys-ex events carry no data that is kept
		}
		
		bool HandleMetaEvent( )
		{
			// general "meta" event
			bool handled = true;
			// The 0xFF already read by GetNextEvent is replaced with the meta type, which is the
			// value ComputeEventTimes tests against 0x51.
			currentEvent.uCommand = Read8();
			
			// The value read here is the byte length of the meta data; the fixed-size cases below
			// ignore it and read their own byte counts.
			uint type = ReadVarLength();
			
			switch( currentEvent.uCommand )
			{
			case 0x00:	// sequence number
				{
					currentEvent.acData = binaryReader.ReadBytes((int)type);
				}
				break;
				
			case 0x01:	// text event
				{
					currentEvent.acData = binaryReader.ReadBytes((int)type);
				};
				break;
				
			case 0x02:	// copyright
				{
					currentEvent.acData = binaryReader.ReadBytes((int)type);
				}
				break;
				
			case 0x03:	// sequence/track name
				{
					currentEvent.acData = binaryReader.ReadBytes((int)type);
				}
				break;
				
			case 0x04:	// instrument name
				{
					currentEvent.acData = binaryReader.ReadBytes((int)type);
				}
				break;
				
			case 0x05:	// lyrics
				{
					currentEvent.acData = binaryReader.ReadBytes((int)type);
				}
				break;
				
			case 0x06:	// marker
				{
					currentEvent.acData = binaryReader.ReadBytes((int)type);
				}
				break;
				
			case 0x07:	// cue point
				{
					currentEvent.acData = binaryReader.ReadBytes((int)type);
				}
				break;
				
			case 0x20:	// MIDI channel prefix
				{
					Read8();
				}
				break;
				
			// Returning false makes GetNextEvent report end of track, which ends the loop for this
			// track without storing the event.
			case 0x2F:	// end of track
				{
					handled = false;
				}
				break;
				
			// The tempo is stored in note, which is where ComputeEventTimes reads it.
			case 0x51: // set tempo(in microseconds per MIDI quart note)
				{
					// tempo map
					currentEvent.note = (int)Read24();
				}
				break;
				
			case 0x54:	// SMPTE offset
				{
					currentEvent.acData = binaryReader.ReadBytes(5);
				}
				break;
				
			case 0x58: // time signature
				{
					currentEvent.acData = new byte[4]; // read 4 bytes
					
					currentEvent.acData[0] = Read8();
					// Example: a numerator of 6 and an exponent of 3 store 6 and 8, a 6/8 bar.
					byte c = Read8();
					
					// denominator is stored as a power of two
					currentEvent.acData[1] = (byte)( 1 << c );
					
					currentEvent.acData[2] = Read8();
					currentEvent.acData[3] = Read8();
					
					// store the time signature
					currentTrackHeader.uNotesPerBar = (uint)( (int)currentEvent.acData[0] );
					// The track header is shared, so a later time signature, even one in another
					// track, overwrites this one.
					currentTrackHeader.uCurrentDenominator = (uint)( (int)currentEvent.acData[1] );
				}
				break;
				
			case 0x59: // key signature
				{
					currentEvent.acData = new byte[2];	// read 2 bytes
					
					currentEvent.acData[0] = Read8();
					currentEvent.acData[1] = Read8();
				}
				break;
				
			case 0x7F: // sequencer specific.. don't care
				{
					currentEvent.acData = binaryReader.ReadBytes((int)type);
				}
				break;
				
			default:
				{
					// Unknown meta types are skipped by their length.
					currentEvent.acData = binaryReader.ReadBytes((int)type);
					handled = true;
				}
				break;
			}
			
			return handled;
		}
		
		/// <summary>
		/// Reads the data bytes for a channel message selected by the high nibble of the status
		/// byte. Running status is resolved by GetNextEvent, which passes the last status byte.
		/// </summary>
		bool HandleEvent( byte command )
		{
			// midi event
			bool handled = true;
			uint c = 0x0f;
			// The low nibble is the channel and is discarded, so events from all channels are
			// treated alike.
			switch( ( ( (uint)command >> 4 ) & c ) )
			{
			case 0x08:	// 8x (note off)
				{
					currentEvent.bNote = true;
					currentEvent.bOn = false;
					currentEvent.note = Read8();
					currentEvent.uVelocity = Read8();
				}
				break;
				
			case 0x09:	// 9x (note on)
				{
					currentEvent.bNote = true;
					currentEvent.note = Read8();
					currentEvent.uVelocity = Read8();
					// A note-on with velocity 0 acts as a note-off, as in the MIDI standard.
					currentEvent.bOn = currentEvent.uVelocity != 0;
				}
				break;
				
			// bNote stays false here, so aftertouch never enters the note pairing.
			case 0x0A:	// ax (note aftertouch)
				{
					// note aftertouch
					currentEvent.note = Read8();
					currentEvent.uVelocity = Read8();
				}
				break;
				
			case 0x0B:	// bx (controller)
				{
					currentEvent.acData = new byte[2]; // read 2 bytes
					
					currentEvent.acData[0] = Read8();
					currentEvent.acData[1] = Read8();
				}
				break;
				
			case 0x0C:	// cx (program change)
				{
					currentEvent.acData = new byte[1]; // read 1 byte
					
					currentEvent.acData[0] = Read8();
				}
				break;
				
			case 0x0D:	// dx (channel after-touch)
				{
					currentEvent.acData = new byte[1]; // read 1 byte
					
					currentEvent.acData[0] = Read8();
				}
				break;
				
			case 0x0E:	// ex (pitch wheel change)
				{
					currentEvent.acData = new byte[2]; // read 2 bytes
					
					currentEvent.acData[0] = Read8();
					currentEvent.acData[1] = Read8();
				}
				break;
				
			// Status bytes with high nibble 0xF that GetNextEvent does not handle as meta or
			// sys-ex land here and read no data bytes.
			default:
				{
					handled = false;
				}
				break;
			}
			
			return handled;
		}
		
		/// <summary>
		/// Reads one delta time and one event into currentEvent and returns its kind. The tick
		/// stamped on the event is the running total of deltas since ReadTrackHeader last reset it.
		/// </summary>
		EMIDIEventType GetNextEvent( )
		{
			EMIDIEventType type = EMIDIEventType.eMIDIEvent_MAX;
			
			uint uDeltaVar = ReadVarLength();
			currentTrackHeader.uTrackTicks += uDeltaVar;
			
			currentEvent = new MIDIEvent();
			currentEvent.uCommand = Read8();
			
			currentEvent.MIDITicks = (int)currentTrackHeader.uTrackTicks;
			currentEvent.bNote = false;
			
			if( currentEvent.uCommand == 0xff )
			{
				type = EMIDIEventType.eMIDIEvent_Meta;
				if( HandleMetaEvent() == false )
				{
					type = EMIDIEventType.eMIDIEvent_EndOfTrack;
				}
			}
			else if( currentEvent.uCommand == 0xf0 || currentEvent.uCommand == 0xf7 )
			{
				type = EMIDIEventType.eMIDIEvent_SysEx;
				// The sys-ex payload is skipped using its length.
				binaryReader.ReadBytes( (int)ReadVarLength() );
				HandleSysexEvent();
			}
			else if( (( currentEvent.uCommand >> 4 ) & 0x0f) >= 0x08 )
			{
				type = EMIDIEventType.eMIDIEvent_Normal;
				runningStatus = currentEvent.uCommand;
				HandleEvent( currentEvent.uCommand );
			}
			else if( runningStatus >= 0x80 )
			{
				// Running status: reuse the last status byte and read this byte again as data.
				binaryReader.BaseStream.Seek( -1, SeekOrigin.Current );
				currentEvent.uCommand = runningStatus;
				type = EMIDIEventType.eMIDIEvent_Normal;
				HandleEvent( currentEvent.uCommand );
			}
			else
			{
				// A data byte with no earlier status reaches here and is stored as nothing, so
				// following bytes may be misread.
				type = EMIDIEventType.eMIDIEvent_SysEx;
				HandleSysexEvent();
			}
			
			return type;
		}
		
		/// <summary>
		/// Must run first, because it consumes the first four bytes of the file.
		/// </summary>
		bool CheckFourCC( )
		{
			uint uCheckFourCC = Read32(); // MThd
			if( uCheckFourCC != MIDI_FOUR_CC ) 
			{
				return false;
			}
			
			return true;
		}
		
		/// <summary>
		/// Reads exactly six bytes after the size field, whatever uSizeInBytes says, and always
		/// returns true.
		/// </summary>
		bool ReadMainHeader( )
		{
			bool b = true;
			
			// fourcc passed
			header.uSizeInBytes = Read32();
			header.uTrackLayout = Read16();
			header.uTrackCount = Read16();
			header.uDeltaTicksOerQuarterNote = Read16();
			
			return b;
		}
		
		/// <summary>
		/// Returns false, without reading the length, when the next four bytes are not the MTrk
		/// tag; ProcessMIDI then aborts.
		/// </summary>
		bool ReadTrackHeader( )
		{
			bool b = false;
			
			// read track header
			currentTrackHeader.uFourCC = Read32();
			if( currentTrackHeader.uFourCC == MIDI_TRACK_4CC ) // MTrk
			{
				currentTrackHeader.uTrackBytes = Read32();
				currentTrackHeader.uTrackTicks = 0;
				b = true;
			}

			return b;
		}
		
		/// <summary>
		/// Big-endian: the first byte read ends up in the top eight bits, which is how MIDI files
		/// store multi-byte numbers.
		/// </summary>
		uint Read32()
		{
			uint uRead = 0;
			
			uRead |= Read8();
			uRead <<= 8;
			uRead |= Read8();
			uRead <<= 8;
			uRead |= Read8();
			uRead <<= 8;
			uRead |= Read8();
			
			return uRead;
		}
		
		uint Read24()
		{
			uint uRead = 0;
			
			uRead |= Read8();
			uRead <<= 8;
			uRead |= Read8();
			uRead <<= 8;
			uRead |= Read8();
			
			return uRead;
		}
		
		ushort Read16()
		{
			ushort uRead = 0;
			
			uRead |= Read8();
			uRead <<= 8;
			uRead |= Read8();
			
			return uRead;
		}
		
		/// <summary>
		/// Every read goes through here; BinaryReader.ReadByte throws EndOfStreamException past the
		/// end of the file.
		/// </summary>
		byte Read8()
		{
			byte uRead = binaryReader.ReadByte();
			return uRead;
		}
		
	}
}
