/*
 * Builds a table of tempo and time-signature changes from a parsed MIDI event list, and converts
 * between absolute times and positions held as BarTime (one-based bar and beat plus a fraction of
 * a beat). Create must run first. Each lookup scans timingList backwards for the latest entry at
 * or before the query, so entries must stay in the ascending order they had in the event list.
 * Each entry stores its own starting bar and beat, so a query extrapolates from one entry instead
 * of summing over earlier ones.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MIDITools
{
    [System.Serializable]
    public class TempoMap
    {
        /// <summary>
        /// Scratch value that GetBarTimeAtMicroseconds overwrites on every call to build its
        /// result.
        /// </summary>
        private BarTime bbRet;
        /// <summary>
        /// The bar and beat stored on each entry are zero-based, while BarTime values passed in and
        /// out are one-based.
        /// </summary>
        public List<TimingEvent> timingList;
		
		public TempoMap()
		{
			
		}
		
		public void Create(List<MIDIParserEngine.MIDIEvent> eventList, int defaultBPM)
		{
			bbRet = new BarTime(1, 1, 0);
			TimingEvent currentTiming = new TimingEvent();
			// Starting entry at bar zero, beat zero, in 4/4 at defaultBPM; it is the "previous"
			// timing for the first event and the only entry if none arrive.
			currentTiming.microsecondsPerQtrNote = 60000100/defaultBPM;
			currentTiming.eventTimeMS = 0;
			currentTiming.currentBarZeroBased = 0;
			currentTiming.currentBeatZeroBased = 0;
			currentTiming.currentTimeSignatureNoteCount = 4;
			currentTiming.currentTimeSignatureNoteFraction = 4;
			// A beat is a quarter note scaled by 4 over the signature's lower number: 500000 per
			// quarter gives 500000 in 4/4 and 250000 in 6/8.
			int beatDurationUS = (currentTiming.microsecondsPerQtrNote * 4) / currentTiming.currentTimeSignatureNoteFraction;
			
			if (timingList == null)
			{
				timingList = new List<TimingEvent>();
			}
			// Create rebuilds from scratch, so calling it again replaces every earlier entry.
			timingList.Clear();
			
			foreach (MIDIParserEngine.MIDIEvent currentEvent in eventList)
			{
				if ((currentEvent.uCommand == MIDIParserEngine.MIDIEvent.MIDI_SET_TEMPO) || 
					(currentEvent.uCommand == MIDIParserEngine.MIDIEvent.MIDI_SET_TIME_SIG))
				{
					TimingEvent newTiming = new TimingEvent();
					newTiming.eventTimeMS = currentEvent.MIDITicks;
					if (currentEvent.uCommand == MIDIParserEngine.MIDIEvent.MIDI_SET_TEMPO)
					{
						newTiming.microsecondsPerQtrNote = currentEvent.note;
						newTiming.currentTimeSignatureNoteCount = currentTiming.currentTimeSignatureNoteCount;
						newTiming.currentTimeSignatureNoteFraction = currentTiming.currentTimeSignatureNoteFraction;
					}
					else
					{
						newTiming.microsecondsPerQtrNote = currentTiming.microsecondsPerQtrNote;
						newTiming.currentTimeSignatureNoteCount = currentEvent.acData[0];
						newTiming.currentTimeSignatureNoteFraction = currentEvent.acData[1];
					}
					int deltaMS = 1000 * (newTiming.eventTimeMS - currentTiming.eventTimeMS);
					// Bar and beat advance with the timing that was active before this event, so
					// beatDurationUS must only be updated after this step. The count starts from the
					// previous event's beat within its bar.
					int deltaBeat = currentTiming.currentBeatZeroBased + deltaMS/beatDurationUS;
					// Example in 4/4 at 500000 per beat: previous entry on zero-based beat 2 and
					// an event-time gap of 1500 gives deltaMS 1500000, which is 3 beats, so
					// deltaBeat is 5, one bar forward, residual beat 1.
					int deltaBar = deltaBeat/currentTiming.currentTimeSignatureNoteCount;
					int residualBeat = deltaBeat - (deltaBar * currentTiming.currentTimeSignatureNoteCount);
					
					newTiming.currentBarZeroBased = currentTiming.currentBarZeroBased + deltaBar;
					newTiming.currentBeatZeroBased = residualBeat;
					timingList.Add(newTiming);
					
					currentTiming = newTiming;
					
					beatDurationUS = (currentTiming.microsecondsPerQtrNote * 4) / currentTiming.currentTimeSignatureNoteFraction;
				}
			}
			
			// With no timing events the default entry is kept, so lookups still have a base at
			// time zero.
			if (timingList.Count == 0)
			{
				timingList.Add(currentTiming);
			}
		}
		
		/// <summary>
		/// The advance happens in bars and beats first, so a delta that crosses a signature change
		/// gets the later bar length.
		/// </summary>
		public int GetDeltaTimeMS(BarTime time, BarTime delta)
		{
            BarTime ret = AddBarTimeToBarTime(time, delta); // get the new bartime
            int retTimeMS = GetMillisecondTimeFromBarTime(ret);
            return retTimeMS - GetMillisecondTimeFromBarTime(time);
		}

        public int GetBackwardsDeltaTimeMS(BarTime endTime, BarTime delta)
        {
            BarTime ret = SubtractBarTimeFromBarTime(endTime, delta); // get the new bartime
            int retTimeMS = GetMillisecondTimeFromBarTime(ret);
            return GetMillisecondTimeFromBarTime(endTime) - retTimeMS;
        }

        /// <summary>
        /// Changes source in place; beats per bar come from the signature at source's own time, so
        /// after beat 4 in 4/4 it moves to beat 1 of the next bar; frac is untouched.
        /// </summary>
        public void BarTimeIncrementBeats(BarTime source)
        {
            int bpBeat = GetBeatPerBarAtTime(GetMillisecondTimeFromBarTime(source));
            if (++source.beat > bpBeat)
            {
                source.bar++;
                source.beat = 1;
            }
        }


        /// <summary>
        /// Going below beat 1 moves to the last beat of the previous bar, and the bar never drops
        /// below 1.
        /// </summary>
        public void BarTimeDecrementBeats(BarTime source)
        {
            int bpBeat = GetBeatPerBarAtTime(GetMillisecondTimeFromBarTime(source));
            if (--source.beat <= 0)
            {
                source.bar = Mathf.Max(1, source.bar - 1);
                source.beat = bpBeat;
            }
        }

        /// <summary>
        /// Only a fraction within 0.005 of a whole beat changes: above 0.995 it rolls to the next
        /// beat, below 0.005 it becomes zero, anything between is left as it is.
        /// </summary>
        public void SnapTo(BarTime source, EBarFraction fraction)
        {
            if (source.frac > 0.995f)
            {
                source.frac = 0;
                BarTimeIncrementBeats(source);
            }
            else
            if (source.frac < 0.005f)
            {
                source.frac = 0;
            }
        }

        public bool IsBarTimeAfterOffsetTime(BarTime testValue, BarTime time, BarTime offset)
        {
            BarTime ret = AddBarTimeToBarTime(time, offset); // get the new bartime
            return testValue.IsAfter(ret);
        }

        public bool IsBarTimeBeforeOffsetTime(BarTime testValue, BarTime time, BarTime offset)
        {
            BarTime ret = AddBarTimeToBarTime(time, offset); // get the new bartime
            return testValue.IsBefore(ret);
        }

        /// <summary>
        /// Works on a copy. The duration's beats are added one at a time, so each bar rollover uses
        /// the signature in force at that point; its bars are then added directly, and its frac is
        /// not used.
        /// </summary>
        public BarTime AddBarTimeToBarTime(BarTime source, BarTime duration)
        {
            // create a new bartime
            BarTime ret = source.CopyOf();
            int step = duration.beat;
            while (step-->0) // add beats
            {
                BarTimeIncrementBeats(ret);
            }

            ret.bar += duration.bar; // add bars
            return ret;
        }

        public BarTime SubtractBarTimeFromBarTime(BarTime source, BarTime duration)
        {
            // create a new bartime
            BarTime ret = source.CopyOf();
            int step = duration.beat;
            while (step-->0) // subtract beats
            {
                BarTimeDecrementBeats(ret);
            }

            ret.bar = Mathf.Max(1, ret.bar - duration.bar); // subtract bars
            return ret;
        }

        /// <summary>
        /// Returns 4 when timingList is null or no entry starts at or before timeMS; the BPM and
        /// duration lookups below fall back to their own defaults the same way.
        /// </summary>
        public int GetBeatPerBarAtTime(int timeMS)
		{
			int currentBeatPerBar = 4;
			
			if (timingList != null)
			{
				int last = timingList.Count;
				for (int i = last-1; i >= 0; i--)
				{
					TimingEvent currentTime = timingList[i];
					if (currentTime.eventTimeMS <= timeMS)
					{
                        currentBeatPerBar = currentTime.currentTimeSignatureNoteCount;
						break;
					}
				}
			}
			return currentBeatPerBar;
		}

        public int GetBPMAtTime(int timeMS)
		{
			int currentBPM = 120;
			
			if (timingList != null)
			{
				int last = timingList.Count;
				for (int i = last-1; i >= 0; i--)
				{
					TimingEvent currentTime = timingList[i];
					if (currentTime.eventTimeMS <= timeMS)
					{
						currentBPM = (60000100 / currentTime.microsecondsPerQtrNote);
						break;
					}
				}
			}
			return currentBPM;
		}



        public int GetBeatDurationAtTimeUS(int timeMS)
        {
            int microseconds = 500000; // default
            if (timingList != null)
            {
                int last = timingList.Count;
                for (int i = last-1; i >= 0; i--)
                {
                    TimingEvent currentTime = timingList[i];
                    if (currentTime.eventTimeMS <= timeMS)
                    {
                        microseconds = (currentTime.microsecondsPerQtrNote * 4) / currentTime.currentTimeSignatureNoteFraction;
                        break;
                    }
                }
            }
            return microseconds;
        }

        public int GetBeatDurationAtTimeMS(int timeMS)
        {
            int microseconds = GetBeatDurationAtTimeUS(timeMS); // (1/1000) * (1000*1000)/(1000)
            // Adding 500 before dividing rounds to the nearest millisecond: 333333 becomes 333 and
            // 333500 becomes 334.
            return (microseconds+500)/1000;
        }

        /// <summary>
        /// Beat length times beats per bar, so 3/4 at 500000 per quarter gives 1500000.
        /// </summary>
        public int GetBarDurationAtTimeUS(int timeMS)
        {
            int microseconds = 2000000; // default
            if (timingList != null)
            {
                int last = timingList.Count;
                for (int i = last - 1; i >= 0; i--)
                {
                    TimingEvent currentTime = timingList[i];
                    if (currentTime.eventTimeMS <= timeMS)
                    {
                        microseconds = (currentTime.microsecondsPerQtrNote * 4) / currentTime.currentTimeSignatureNoteFraction;
                        microseconds *= currentTime.currentTimeSignatureNoteCount;
                        break;
                    }
                }
            }
            return microseconds;
        }

        public int GetBarDurationAtTimeMS(int timeMS)
        {
            int microseconds = GetBarDurationAtTimeUS(timeMS); // 4 * (1/1000) * (1000*1000)/(1000)
            return (microseconds+500)/1000;
        }

        /// <summary>
        /// Bar length at barTime divided by GameTrack's divisor for the fraction; EBarFraction.none
        /// yields 0.
        /// </summary>
        public int GetFractionMicrosecondDuration(BarTime barTime, EBarFraction fraction)
        {
            int microseconds = GetBarDurationAtTimeUS(GetMillisecondTimeFromBarTime(barTime));
            int divisor = GameTrack.DivisorFromFraction(fraction);
            if (fraction == EBarFraction.none) microseconds = 0;
            return microseconds / divisor;
        }

        public int GetFractionMillisecondDuration(BarTime barTime, EBarFraction fraction)
        {
            int microseconds = GetFractionMicrosecondDuration(barTime, fraction);
            return (microseconds+500)/1000; // round to nearest millisecond
        }

        /// <summary>
        /// Takes the latest entry whose start, eventTimeMS times 1000, is at or before the time. It
        /// counts whole beats and the leftover since that entry, then carries any overflow past the
        /// entry's own starting beat into bars.
        /// </summary>
        public BarTime GetBarTimeAtMicroseconds(int timeMicroseconds)
		{
			if (bbRet == null)
			{
				bbRet = new BarTime(1, 1, 0);
			}

			bbRet.bar = 1;
			bbRet.beat = 1;
			
			if (timingList == null)
			{
				return bbRet;
			}
			int last = timingList.Count;
			for (int i = last-1; i >= 0; i--)
			{
				TimingEvent currentTime = timingList[i];
				if ((currentTime.eventTimeMS*1000) <= timeMicroseconds)
				{
					int deltaMS = (timeMicroseconds - (currentTime.eventTimeMS*1000));
					int beatDurationUS = (currentTime.microsecondsPerQtrNote * 4) / currentTime.currentTimeSignatureNoteFraction;
					int deltaBeat = deltaMS/beatDurationUS;
					int residualMS = deltaMS - (deltaBeat*beatDurationUS);
					// Example in 4/4 at 500000 per beat with an entry at time 0, bar 0, beat 0:
					// 2750000 gives 5 beats plus 250000, so the result is bar 2, beat 2, frac 0.5.
					int deltaBar = (currentTime.currentBeatZeroBased + deltaBeat)/currentTime.currentTimeSignatureNoteCount;
					int residualBeat = currentTime.currentBeatZeroBased + deltaBeat - (deltaBar * currentTime.currentTimeSignatureNoteCount);
					
					bbRet.bar = 1 + currentTime.currentBarZeroBased + deltaBar;
					bbRet.beat = 1 + residualBeat;
					bbRet.frac = Mathf.Clamp(((float)residualMS / beatDurationUS), 0, 1);
					
					break;
				}
			}
			// Callers get a copy, so later calls that overwrite bbRet don't alter results already
			// handed out.
			return bbRet.CopyOf();
		}
	
		
		/// <summary>
		/// Inverse of GetBarTimeAtMicroseconds: it picks the latest entry whose bar and beat are at
		/// or before the given position and extrapolates forward from it.
		/// </summary>
		public int GetMicrosecondTimeFromBarTime(BarTime bartime)
		{
			int ret = 0;
			
			if (timingList == null)
			{
				return ret;
			}
			int last = timingList.Count;
			for (int i = last-1; i >= 0; i--)
			{
				TimingEvent timing = timingList[i];
				if ((timing.currentBarZeroBased+1) < bartime.bar || 
					((timing.currentBarZeroBased+1) == bartime.bar && (timing.currentBeatZeroBased+1) <= bartime.beat))
				{
					int beatDurationUS = (timing.microsecondsPerQtrNote * 4) / timing.currentTimeSignatureNoteFraction;
					int deltaBar = bartime.bar - (timing.currentBarZeroBased + 1);
					int deltaBeat = bartime.beat - (timing.currentBeatZeroBased + 1);
					int deltaTotalBeat = (deltaBar * timing.currentTimeSignatureNoteCount) + deltaBeat;
					int deltaMS = deltaTotalBeat * beatDurationUS;
					// Tracing the example back: bar 2, beat 2, frac 0.5 is 5 beats of 500000 plus
					// 250000, which gives 2750000; frac is clamped to 0 to 1 first.
					ret = (timing.eventTimeMS*1000) + deltaMS + (int)(Mathf.Round(Mathf.Clamp01(bartime.frac)*beatDurationUS));
					break;
				}
			}
			return ret;
		}
		
		public int GetMillisecondTimeFromBarTime(BarTime bartime)
		{
            return (GetMicrosecondTimeFromBarTime(bartime) + 500)/1000;
		}
		
		public string GetBarTimeStringAtMicroseconds(int timeMicroseconds)
		{
			BarTime bartime = GetBarTimeAtMicroseconds(timeMicroseconds);
			return bartime.BarTimeString;
		}
	}
}
