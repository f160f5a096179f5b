/*
 * A component that interpolates a float across a span of musical time. SetEventTime turns the
 * bar-time start and length into a millisecond window using the GameTrack tempo map. Each
 * ProcessEvent call checks GameTrack's music time against that window. The first call inside it
 * only sets NewlyActived. Later calls return true with a Mathf.Lerp from the SetStartingValue
 * value to valueAtEnd, and any call outside returns false with an output of 0.
 */
using UnityEngine;

namespace MIDITools
{
	public class MIDIControlFloat : MonoBehaviour
	{
		public BarTime eventStart;
		public BarTime duration;
		int startTimeMS = 0;
		int durationMS = 0;
		public float valueAtEnd = 0;
		float valueAtStart = 0f;
		BarTime eventEnd = new BarTime();
		
		GameTrack gameTrack;

		bool processing = false;
		bool newlyActived = false;

		public BarTime EventStart{ get{ return eventStart; } }
		public BarTime EventEnd{ get{ return eventEnd; } }
		public int StartTimeMS{ get{ return startTimeMS; } }
		public int DurationMS{ get{ return durationMS; } }
		public float ValueAtEnd{ get{ return valueAtEnd; } }
		public bool NewlyActived{ get{ return newlyActived; } }

		public void SetStartingValue( float startVal )
		{
			valueAtStart = startVal;
		}
		
		public void SetEventTime( BarTime eventTimeIN, BarTime durationIN, float valueIN )
		{
			gameTrack 			= GameTrack.Get();
			eventStart 			= eventTimeIN;
			duration 			= durationIN;
			valueAtEnd			= valueIN;
			startTimeMS 		= gameTrack.tempoMap.GetMillisecondTimeFromBarTime(eventStart);
			eventEnd			= gameTrack.tempoMap.AddBarTimeToBarTime( eventStart, duration );
			durationMS			= gameTrack.tempoMap.GetMillisecondTimeFromBarTime(eventEnd) - startTimeMS;

			processing			= false;
			newlyActived		= false;
		}

		public bool ProcessEvent( out float interpolatedOUT )
		{
			gameTrack 		= GameTrack.Get();
			int m 			= gameTrack.musicTime;
			int timeElapsed = m - StartTimeMS;

			interpolatedOUT 	= 0f;
			
			// Elapsed times from 0 through DurationMS - 1 count as inside. Example: start 1000,
			// duration 500 and music time 1125 give a percent of 0.25.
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
					interpolatedOUT = Mathf.Lerp( valueAtStart, valueAtEnd, percent);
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
