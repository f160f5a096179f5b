/*
 * Types for placing things on a musical time line. BarTime is a bar, beat and fraction position
 * with ordering, formatting and clamping helpers. TimingEvent carries tempo and position data, and
 * OffsetBarTime pairs a bar time with an add-or-subtract choice. MIDITrigger is a component that
 * holds one trigger position, converts it to milliseconds through the GameTrack tempo map once
 * GameTrack is ready (retrying from Update until then), and reports how far GameTrack's music time
 * has moved past it.
 */
using UnityEngine;

namespace MIDITools
{
	[System.Serializable]
	public class TimingEvent
	{
		public int microsecondsPerQtrNote;
		public int eventTimeMS;
		public int currentBarZeroBased;
		public int currentBeatZeroBased;
		public int currentTimeSignatureNoteCount;
		public int currentTimeSignatureNoteFraction;
		
		/// <summary>
		/// Integer division: 500000 microseconds per quarter gives 120, and a zero tempo throws.
		/// </summary>
		public int BPM
		{
			get
			{
				return (60000100 / microsecondsPerQtrNote);
			}
		}
		
	}
	[System.Serializable]
	public class OffsetBarTime
	{
		public bool enabled 		= false;
		public EBarArithmetic addOrSubtract = EBarArithmetic.addBarTime;
		public BarTime barTime;
	}
	
	[System.Serializable]
	public class BarTime
	{
		public int bar = 0;
		public int beat = 0;
		public float frac = 0f;
		
		/// <summary>
		/// Bars and beats count from 1 here, and MIDITrigger treats a zero bar or beat as invalid.
		/// </summary>
		public BarTime( int ibar = 1, int ibeat = 1, float ffrac = 0f )
		{
			bar = ibar;
			beat = ibeat;
			frac = ffrac;
		}
		private void Set( int ibar, int ibeat, float ffrac = 0f )
		{
			bar = ibar;
			beat = ibeat;
			frac = ffrac;
		}

		/// <summary>
		/// Compares bar, then beat, then frac; for two equal times this returns false.
		/// </summary>
		public bool IsBefore(BarTime time)
		{
			if(bar < time.bar)
				return true;
				
			if(bar > time.bar)
				return false;
				
			if(beat < time.beat)
				return true;
				
			if(beat > time.beat)
				return false;
				
			if(frac < time.frac)
				return true;
			else
			if(frac > time.frac)
				return false;
			else
				return false;
		}
		/// <summary>
		/// Equal times count as after, because this is just the negation of IsBefore.
		/// </summary>
		public bool IsAfter(BarTime time)
		{
			return !IsBefore(time);
		}
		public string  BarTimeString
		{
			get
			{
				// frac is truncated to thousandths and zero-padded, so bar 2, beat 3, frac 0.05
				// gives "2.3.050".
				return bar+"."+beat+"."+string.Format("{0,3:D3}", (int)(frac*1000));
			}
		}
		public override string  ToString()
		{
			return BarTimeString;
		}

		
		/// <summary>
		/// Converts all three values to microseconds through the tempo map, clamps them there, and
		/// converts the clamped value back to a BarTime through the same map.
		/// </summary>
		public static BarTime Clamp(BarTime value, BarTime minimum, BarTime maximum, TempoMap tempoMap)
		{
			int valueMS 		= tempoMap.GetMicrosecondTimeFromBarTime(value);
			int minimumMS 	= tempoMap.GetMicrosecondTimeFromBarTime(minimum);
			int maximumMS 	= tempoMap.GetMicrosecondTimeFromBarTime(maximum);
			
			valueMS 		= Mathf.Clamp(valueMS, minimumMS, maximumMS);
			
			return tempoMap.GetBarTimeAtMicroseconds(valueMS);
		}
		
		/// <summary>
		/// Returns an independent copy, so later edits to the source do not move a trigger that
		/// stored the copy.
		/// </summary>
		public BarTime CopyOf(){
			BarTime valueToReturn 	= new BarTime(1,1);
			valueToReturn.bar 		= bar;
			valueToReturn.beat 		= beat;
			valueToReturn.frac 		= frac;
			return valueToReturn;
		}
	};
	public class MIDITrigger : MonoBehaviour{
		
		#region Properties
		public BarTime eventTriggerTime;
		/// <summary>
		/// Millisecond cache of eventTriggerTime, valid once initialised is true; SetTriggerTime
		/// refreshes it.
		/// </summary>
		int eventTriggerTimeMS;
		
		

		bool initialised = false;
		bool initialised_EDITOR = false;
		
		
		
		GameTrack gameTrack;

		#endregion
		
		#region Methods
		/// <summary>
		/// Copies the time and recomputes the cached milliseconds, but does not change the
		/// initialised flag.
		/// </summary>
		public void SetTriggerTime(BarTime eventTimeIN){
			Debug.Log ("Setting trigger time to: "+eventTimeIN +" for "+name);
			gameTrack 			= GameTrack.Get();			
			eventTriggerTime 	= eventTimeIN.CopyOf();
			eventTriggerTimeMS 	= gameTrack.tempoMap.GetMillisecondTimeFromBarTime(eventTriggerTime);
		}
		
		/// <summary>
		/// Converts both the trigger and the trigger shifted by offsetToAdd to milliseconds through
		/// the tempo map and returns the gap between them.
		/// </summary>
		public int GetMillisecondsOffsetTime( BarTime offsetToAdd){
			
			BarTime newTime 		= gameTrack.tempoMap.AddBarTimeToBarTime(eventTriggerTime, offsetToAdd);
			int distanceInMS 	= gameTrack.tempoMap.GetMillisecondTimeFromBarTime(newTime);
			return distanceInMS - GetEventTimeMS();
		}
		
		
		/// <summary>
		/// Before initialisation it converts on every call instead of using the cache.
		/// </summary>
		public int GetEventTimeMS( ){
			if(initialised == true)
				return eventTriggerTimeMS;
				
			return gameTrack.tempoMap.GetMillisecondTimeFromBarTime(eventTriggerTime);
		}
		
		
		public bool IsInitialised{ get{ return initialised; } }
		public bool IsInitialised_EDITOR{ get{ return initialised_EDITOR; } }
		
		/// <summary>
		/// Returns false and leaves the trigger uninitialised until GameTrack exists and reports
		/// itself initialised. A zero bar or beat is logged but still converted and accepted.
		/// </summary>
		public bool Initialise()
		{
			// failsafes.. given high risk for crashing out later as a result of no data set..
			if(eventTriggerTime == null)
				eventTriggerTime = new BarTime(1,1,0f);
			
			gameTrack = GameTrack.Get();
			if(gameTrack != null && gameTrack.IsInitialised == true)
			{
				if( eventTriggerTime.bar == 0 || eventTriggerTime.beat == 0 )
				{
					Debug.LogError("MIDI Trigger: "+ this.name+" has an invalid BarTime (either Bar or Beat is zero!)");
				}
					
				eventTriggerTimeMS 	= gameTrack.tempoMap.GetMillisecondTimeFromBarTime(eventTriggerTime);
				initialised 		= true;
			}
			
			return initialised;
		}

		
		/// <summary>
		/// Same as Initialise except that it waits for GameTrack's editor-side flag; it sets the
		/// same initialised flag.
		/// </summary>
		public bool Initialise_EDITOR()
		{
			// failsafes.. given high risk for crashing out later as a result of no data set..
			if(eventTriggerTime == null)
				eventTriggerTime = new BarTime(1,1,0f);
			
			gameTrack = GameTrack.Get();
			if(gameTrack != null && gameTrack.IsInitialised_EDITOR == true)
			{
				if( eventTriggerTime.bar == 0 || eventTriggerTime.beat == 0 )
				{
					Debug.LogError("MIDI Trigger: "+ this.name+" has an invalid BarTime (either Bar or Beat is zero!)");
				}
					
				eventTriggerTimeMS 	= gameTrack.tempoMap.GetMillisecondTimeFromBarTime(eventTriggerTime);
				initialised 		= true;
			}
			
			return initialised;
		}
		
		
		/// <summary>
		/// Returns -1 until initialised. After that the result is negative before the trigger time
		/// plus the offset and positive after it. Example: a trigger at 4000 ms, an offset of 100
		/// and music time 4500 give 400.
		/// </summary>
		public int GetEventTimeElapsedMS(int timingOffsetMS)
		{
			int timeInMSSinceTrigger = -1;
			if(initialised == true)
			{
				int musicTimeMS 	= gameTrack.musicTime;
				timeInMSSinceTrigger 	= musicTimeMS - (GetEventTimeMS() + timingOffsetMS);
			}
			
			return timeInMSSinceTrigger;

		}
	#endregion
	
	#region Unity Internals
		void Start()
		{
			Initialise();
		}
		
		/// <summary>
		/// Retries every frame, because GameTrack may not be ready when Start runs.
		/// </summary>
		void Update()
		{
			if(initialised == false)
			{
				Initialise();
			}
		}
	#endregion
	};
}
