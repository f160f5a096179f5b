/*
 * Serializable zone entry: a name and a bar-time start, with a millisecond start and a GameObject
 * hidden from the inspector.
 */
using System;
using UnityEngine;

[System.Serializable]
public class ZoneDefinition
{
	public string name;
	public MIDITools.BarTime startTime;

	[HideInInspector]
	public int startTimeMS;

	[HideInInspector]
	public GameObject gameObject;

	public ZoneDefinition()
	{
		name = "new zone";
		startTime = new MIDITools.BarTime(1, 1, 0.0f);
	}
}
