/*
 * Holds the settings for a terrain built along a spline: the spline, a MIDI file name and parser,
 * a default material, elevation and noise ranges, roughness, tunnel radius and a dish value;
 * nothing is generated here, since Start and Update are empty.
 */
using UnityEngine;

namespace BelbeLix
{
    public class SplineTerrain : MonoBehaviour {
    	public CurvySpline theSpline;
    	public string filenameMIDI;
    	public MIDIParserEngine.MIDIParser parserMIDI;
    	public Material defaultMaterial;

    	public float minTerrainElevation = 1, maxTerrainElevation = 5;
    	public float noiseHeightMin = 0.1f;
    	public float noiseHeightMax = 3f;
    	public float roughness = 0.5f;
    	public float tunnelRadius = 1.5f;
    	public float dishValue = 100;
    	public int version = 0;
    	
    	public SplineTerrain(SplineTerrain other)
    	{
    		CopyFrom(other);
    	}
    	
    	/// <summary>
    	/// Copies every field from other except version, which keeps its current value.
    	/// </summary>
    	public void CopyFrom(SplineTerrain other)
    	{
    		theSpline = other.theSpline;
    		filenameMIDI = other.filenameMIDI;
    		parserMIDI = other.parserMIDI;
    		defaultMaterial = other.defaultMaterial;
    		
    		minTerrainElevation = other.minTerrainElevation;
    		maxTerrainElevation = other.maxTerrainElevation;
    		noiseHeightMin = other.noiseHeightMin;
    		noiseHeightMax = other.noiseHeightMax;
    		roughness = other.roughness;
    		tunnelRadius = other.tunnelRadius;
    		dishValue = other.dishValue;
    	}
	    
        // Use this for initialization
	    void Start () {
		
	    }
	
	    // Update is called once per frame
	    void Update () {
		
	    }
    }
}
