/*
 * Turns music-timed keyframes into a current offset and rotation for one animation channel. A
 * channel first waits for the game track to report it is initialised, then converts each entry's
 * bar time to milliseconds through the track's tempo map and sorts both entry arrays by that time.
 * On each Update it finds the entries either side of the current music time, eases between them
 * using the later entry's curve, and stores the translation as direction times magnitude and the
 * rotation as an angle about an axis. The owner must call Start and Update itself.
 */
using System;
using UnityEngine;

[Serializable ()]
public class AnimCurve
{
	[Tooltip("Should smoothstep be applied first")]
	public bool smoothstep = false;

	[Tooltip("Exponent of interpolator")]
	public float exponent = 1.0f;

	public AnimCurve(bool applySmoothstep, float exp)
	{
		smoothstep = applySmoothstep;
		exponent = exp;
	}

	public AnimCurve()
	{
		smoothstep = false;
		exponent = 1.0f;
	}

	/// <summary>
	/// Applies the optional smoothstep first and then the exponent; for example, with smoothstep on
	/// and exponent 2, t of 0.25 becomes 0.15625 and then about 0.0244.
	/// </summary>
	public float Apply(float t)
	{
		if (smoothstep)
		{
			t = Mathf.SmoothStep(0.0f, 1.0f, t);
		}

		t = Mathf.Pow(t, exponent);

		return t;
	}
}

/// Multiple instances of this class encapsulate the continuous position or rotation data for 
/// one channel of animation.

[Serializable ()]
public class XFormModifierChannel
{
	public string name = "Name this channel";
	public XFormEntry[] translationEntryArray;
	public XFormEntry[] rotationEntryArray;

	[Tooltip("Should this channel's transforms influence the camera's lookat node?")]
	public bool applyToCamera = false;

	private Vector3 currentTranslation;
	private Quaternion currentRotation;
	private GameTrack gameTrack;
	private bool initialised;

	public Vector3 CurrentTranslation { get { return currentTranslation ; } }
	public Quaternion CurrentRotation { get { return currentRotation; } }

	private bool Initialise()
	{
		gameTrack = GameTrack.Get();
		if ( gameTrack != null && gameTrack.IsInitialised )
		{
			currentTranslation = Vector3.zero;
			currentRotation = Quaternion.identity;

			foreach ( XFormEntry entry in translationEntryArray)
			{
				entry.millisecondTime =  gameTrack.tempoMap.GetMillisecondTimeFromBarTime ( entry.timeOfCompletion );
			}

			foreach ( XFormEntry entry in rotationEntryArray)
			{
				entry.millisecondTime =  gameTrack.tempoMap.GetMillisecondTimeFromBarTime ( entry.timeOfCompletion );
			}

			// Ordering events correctly 
			Array.Sort( translationEntryArray, delegate(XFormEntry e1, XFormEntry e2)
				{
					// Sorting by millisecond time lets GetEntries stop scanning at the first entry
					// after the current time.
					return e1.millisecondTime.CompareTo(e2.millisecondTime);
				});

			Array.Sort( rotationEntryArray, delegate(XFormEntry e1, XFormEntry e2)
				{
					return e1.millisecondTime.CompareTo(e2.millisecondTime);
				});


			initialised = true;
		}
		return initialised;
	}

	// \Brief This is the serialisable data for a position or orientation event in a bar
	[Serializable()]
	public class XFormEntry
	{
		[Tooltip("Event's name, to make the array more readable")]
		public string name;

		[HideInInspector]
		public int millisecondTime;

		[Tooltip("Direction of translation or axis of rotation")]
		public Vector3 dirOrAxis = Vector3.left;

		[Tooltip("Magnitude of translation or angle of rotation around axis")]
		public float magOrAng = 1.0f;

		[Tooltip("The definition of the curve of how to apply the motion, defaults to linearly")]
		public AnimCurve curve = new AnimCurve(false, 1.0f);

		[Tooltip("")]
		public MIDITools.BarTime timeOfCompletion = new MIDITools.BarTime(1, 1, 0.0f);
	}

	/// Should be called externally by the owner, before the first Update.
	public void Start()
	{
		Initialise();
	}

	/// This fetches the position or orientation data for the specified channel at the specified time.
	private void GetEntries(int musicTime, ref XFormEntry[] array,  out Vector3 direction, out float magnitude)
	{
		XFormEntry last = null;
		XFormEntry next = null;
		int i;
		// Because the array is sorted, last ends up as the latest entry at or before musicTime and
		// next as the first entry after it.
		for(i = 0; i < array.Length; i++)
		{
			if (array[i].millisecondTime <= musicTime)
			{
				last = array[i];
			}
			else
			{
				next = array[i];
				break;
			}
		}

		Vector3 dir1 = Vector3.zero;
		float mag1 = 0.0f;
		Vector3 dir2 = Vector3.zero;
		float mag2 = 0.0f;
		float t = 1.0f;

		if (last == null && next == null)
		{
			// Nothing to do, since it has no entries in this channel.
		}
		else if (last == null && next != null)
		{
			// Before the first entry, motion eases from zero to that entry. For example, musicTime
			// 500 with next at 2000 gives t = curve(0.25). The guard keeps t at 1 instead of
			// dividing by zero.
			if (next.millisecondTime > 0)
			{
				t = next.curve.Apply((float)musicTime/(float)next.millisecondTime);
			}
			dir2 = next.dirOrAxis;
			mag2 = next.magOrAng;
		}
		else if (last != null && next != null)
		{
			float t0 = musicTime - last.millisecondTime;
			float dt = next.millisecondTime - last.millisecondTime;
			// With entries at 1000 and 3000 and musicTime 1500, t0 is 500, dt is 2000 and t =
			// curve(0.25).
			if (dt > 0)
			{
				t = next.curve.Apply(t0/dt);
			}

			dir1 = last.dirOrAxis;
			mag1 = last.magOrAng;
			dir2 = next.dirOrAxis;
			mag2 = next.magOrAng;
		}
		else
		{
			// After the final entry, the value holds at that entry, since both ends are the same.
			dir1 = dir2 = last.dirOrAxis;
			mag1 = mag2 = last.magOrAng;
		}

		// Direction and magnitude are interpolated separately, and the direction is not
		// normalised.
		direction = Vector3.Lerp(dir1, dir2, t);
		magnitude = Mathf.Lerp(mag1, mag2, t);
	}

	/// Should be called externally by the owner.
	public void Update()
	{
		// If the class has not been initialised, re-try every frame.
		if ( !initialised )
		{
			// Until the game track is ready, Update leaves the previous translation and rotation
			// unchanged.
			if ( !Initialise() )
				return;
		}

		int musicTime = gameTrack.musicTime;

		Vector3 sourceDir = Vector3.zero;
		float sourceMag = 0.0f;
		GetEntries(musicTime, ref translationEntryArray, out sourceDir, out sourceMag);

		Vector3 axis = Vector3.zero;
		float ang = 0.0f;
		GetEntries(musicTime, ref rotationEntryArray, out axis, out ang);

		currentTranslation = sourceDir * sourceMag;
		currentRotation = Quaternion.AngleAxis(ang, axis);
	}
}
