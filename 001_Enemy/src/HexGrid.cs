/*
 * Holds inspector settings for terrain building: MIDI source, material, elevation, noise and
 * tunnel values, and the tessellation controls read by BinaryTriangleTree.
 */
using UnityEngine;

public class HexGrid : MonoBehaviour {
	public Hexagon rootHex;
	public string filenameMIDI;
	public MIDIParserEngine.MIDIParser parserMIDI;
	public Material defaultMaterial;
	/// <summary>
	/// Per-level distance limits; CalculateHeuristic uses them only when the array has at least 13
	/// entries.
	/// </summary>
	public float[] tessellationThresholds;
	
	public float minTerrainElevation = -2f;
	public float maxTerrainElevation = 5f;
	public float noiseHeightMin = 0.2f;
	public float noiseHeightMax = 4f;
	public float roughness = 1f;
	public float tunnelRadius = 1.5f;
	public bool showLabels = false;
	public float dishValue = 80f;


	public int depth = 10;
    public float intersectThreshold = 3f;

    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
