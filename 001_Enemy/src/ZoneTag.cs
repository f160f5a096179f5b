using System;
using UnityEngine;
using ZenraVik;

/// <summary>
/// Lists the zones this object belongs to. The order matters for grouping.
/// </summary>
public class ZoneTag : MonoBehaviour
{
	public String[] zoneNames;
        
    public ZoneTag()
    {
    }
    	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
}
