/*
 * Switches groups of scene objects on and off as music time passes through a list of named zones.
 * Initialise waits for an initialised GameTrack, converts each zone's bar time to milliseconds,
 * sorts the zones by that time, then parents every ZoneTag object under a ZoneGroup with exactly
 * the same zone-name list, creating groups as needed. Update moves the current zone forward by at
 * most one per frame and activates only the groups whose names include that zone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ZenraVik;

public class ZoneManager : MonoBehaviour
{
	public ZoneDefinition[] zones;

	private GameTrack gameTrack;
	private List<ZoneGroup> zoneGroups;
	private int currentZoneIndex = -1;
	private bool initialised;
	public bool IsInitialised
	{
		get { return initialised; }
	}

	/// <summary>
	/// Order matters: tags that list the same names in a different order end up in separate groups.
	/// </summary>
	private bool ZoneGroupSameAsZoneTag(ZoneGroup zg, ZoneTag zt)
	{
		bool bIsSame = true;
		if (zt.zoneNames.Length == zg.zoneNames.Count)
		{
			for (int i = 0; i < zt.zoneNames.Length; ++i)
			{
				if (String.Compare(zt.zoneNames[i], zg.zoneNames[i]) != 0)
				{
					bIsSame = false;
					break;
				}
			}
		}
		else
		{
			bIsSame = false;
		}
		return bIsSame;
	}
	
	private bool Initialise ()
	{
		gameTrack = GameTrack.Get();

		if (gameTrack && gameTrack.IsInitialised && zones.Length > 0)
		{
			foreach (ZoneDefinition z in zones)
			{
				z.startTimeMS = gameTrack.tempoMap.GetMillisecondTimeFromBarTime(z.startTime);
			}

			if (zones.Length > 1)
			{
				// Sorting is needed because Update only ever compares music time against the next
				// zone in the array.
				System.Array.Sort(zones, (ZoneDefinition zd1, ZoneDefinition zd2) => zd1.startTimeMS.CompareTo(zd2.startTimeMS));
			}
			zoneGroups = new List<ZoneGroup>();
			ZoneTag[] tags = FindObjectsOfType<ZoneTag>() as ZoneTag[];
			foreach (ZoneTag zt in tags)
			{
				bool bFound = false;
				if (zoneGroups.Count > 0)
				{
					foreach (ZoneGroup zg in zoneGroups)
					{
						if (ZoneGroupSameAsZoneTag(zg, zt))
						{
							zt.transform.parent = zg.gameObject.transform;
							bFound = true;
							break;
						} else
						{
							bFound = false;
						}
					}
				} else
				{
					bFound = false;
				}
				
				if (!bFound)
				{
					GameObject newObj = new GameObject();
					newObj.name = "Zones: ";
					ZoneGroup zdNew = newObj.AddComponent<ZoneGroup>();
					foreach (string s in zt.zoneNames)
					{
						zdNew.zoneNames.Add(s);
						newObj.name += " " + s;
					}
					zdNew.gameObject.transform.parent = this.transform;
					zt.transform.parent = zdNew.gameObject.transform;
					zoneGroups.Add(zdNew);
				}
			}
			currentZoneIndex = -1;
			initialised = true;
		}
		return initialised;
	}
		
	void Start ()
	{
		gameTrack = GameTrack.Get();
		Initialise();
	}
	
	private bool IsZoneInGroup(ZoneGroup zg, string zoneName)
	{
		bool bFound = false;
		foreach (string s in zg.zoneNames)
		{
			if (String.Compare(s, zoneName) == 0)
			{
				bFound = true;
				break;
			}
		}
		return bFound;
	}

	void Update ()
	{
		if (!initialised && !Initialise())
			return;
		
		// Moves forward by at most one zone per frame, so if time jumps past several start times
		// the index catches up over the following frames.
		if (currentZoneIndex  + 1< zones.Length && gameTrack.musicTime >= zones[currentZoneIndex+1].startTimeMS)
		{
			currentZoneIndex ++;
		}
		// Before the first zone starts, groups are left as they are.
		if (currentZoneIndex >= 0)
		{
			foreach (ZoneGroup zoneGroup in zoneGroups)
			{
				if (IsZoneInGroup(zoneGroup, zones[currentZoneIndex].name))
				{
					zoneGroup.gameObject.SetActive(true);
				} else {
					zoneGroup.gameObject.SetActive(false);
				}
			}
		}
	}
}
