/*
 * A component that fades a colour over a span of musical time. SetEventTime converts the start and
 * length, given as bar times, into milliseconds through the GameTrack tempo map. Each ProcessEvent
 * call compares GameTrack's music time against that window. The first call inside the window only
 * raises NewlyActived. Later calls lerp from the value given to SetStartingValue toward
 * colourAtEnd and return true, and any call outside the window returns false with black.
 */
using UnityEngine;

namespace MIDITools
{
	public class MIDIControlColour : MonoBehaviour
	{
		public BarTime eventStart;
		public BarTime duration;
		int startTimeMS = 0;
		int durationMS = 0;
		public Color colourAtEnd;
		Color colourAtStart = new Color(0,0,0);
		BarTime eventEnd = new BarTime();
		
		GameTrack gameTrack;

		bool processing = false;
		bool newlyActived = false;

		public BarTime EventStart{ get{ return eventStart; } }
		public BarTime EventEnd{ get{ return eventEnd; } }
		public int StartTimeMS{ get{ return startTimeMS; } }
		public int DurationMS{ get{ return durationMS; } }
		public Color ValueAtEnd{ get{ return colourAtEnd; } }
		public bool NewlyActived{ get{ return newlyActived; } }

		public void SetStartingValue( Color startCol )
		{
			colourAtStart = startCol;
		}
		
		public void SetEventTime( BarTime eventTimeIN, BarTime durationIN, Color colourIN )
		{
			gameTrack 			= GameTrack.Get();
			eventStart 			= eventTimeIN;
			duration 			= durationIN;
			colourAtEnd			= colourIN;
			startTimeMS 		= gameTrack.tempoMap.GetMillisecondTimeFromBarTime(eventStart);
			eventEnd			= gameTrack.tempoMap.AddBarTimeToBarTime( eventStart, duration );
			durationMS			= gameTrack.tempoMap.GetMillisecondTimeFromBarTime(eventEnd) - startTimeMS;

			processing			= false;
			newlyActived		= false;
		}

		public bool ProcessEvent( out Color interpolatedOUT )
		{
			gameTrack 		= GameTrack.Get();
			int m 			= gameTrack.musicTime;
			int timeElapsed = m - StartTimeMS;

			interpolatedOUT 	= Color.black;
			
			// The window covers elapsed times from 0 through DurationMS - 1, so a zero duration
			// never activates. Example: start 2000, duration 1000 and music time 2500 give a
			// percent of 0.5.
			if( timeElapsed > -1 && timeElapsed < DurationMS )
			{
				if( processing == false && newlyActived == false )
				{
					newlyActived = true;
				}
				else
				if( newlyActived == true )
				{
					processing = true;
					newlyActived = false;
				}
	
				// do the stuff you need to do
				if( processing )
				{
					float percent 	= (float)timeElapsed / (float)DurationMS;
					interpolatedOUT = Color.Lerp( colourAtStart, colourAtEnd, percent);
				}
			}
			else
			{
				processing = false;
			}
			
			return processing;
		}

	}
}
