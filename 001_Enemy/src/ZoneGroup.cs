using UnityEngine;
using System.Collections.Generic;
using ZenraVik;

/// <summary>
/// Created by ZoneManager for each distinct list of zone names. Tags are parented under it so the
/// whole group can be toggled at once.
/// </summary>
public class ZoneGroup : MonoBehaviour
{
	public List<string> zoneNames;
        
    /// <summary>
    /// The list is filled in the constructor so ZoneManager can add names right after AddComponent.
    /// </summary>
    public ZoneGroup()
    {
        zoneNames = new List<string>();
    }
    	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
}
