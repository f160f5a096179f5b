/*
 * Spawns hexagonal water cells as child objects, each given a WaterSurface configured for a level
 * of detail and built at once.
 */
using UnityEngine;

public class Ocean : MonoBehaviour {

    public Material oceanMaterial;
	
    [Tooltip("")]
	public float cellRadius = 150f;
	public float coverageRange = 250f;
	public float lodFalloffRange = 150f;
	public int subdivisionLevels = 4;
	public float waveHeight = 1f;
	public float waveSpeed = 1f;
	public float waveFreq = 1.84f;
	public float sceneCullingRange = 500f;
    
    public void AddCell(Vector2 position2D, int LOD)
    {
        Vector3 newCellPosition = new Vector3(position2D.x, 0f, position2D.y);

        GameObject g = new GameObject();
        g.name = "Ocean cell - " + newCellPosition;

        g.transform.parent = this.transform;
        g.transform.localPosition = newCellPosition;

        WaterSurface ws = g.AddComponent<WaterSurface>();

        float hexagonRadius = cellRadius;
        // Cells with LOD above zero are enlarged by 10% and set 0.5 units below the cell plane.
        if (LOD > 0)
        {
            hexagonRadius *= 1.1f;
            g.transform.localPosition += Vector3.down * 0.5f;
        }

        // Each LOD step removes one subdivision level (never below 0), adds half the base wave
        // height and adds 2 to the frequency; with the defaults, LOD 2 gives 2 levels, height 2
        // and frequency 5.84.
        int subdLevels = Mathf.Max(0, subdivisionLevels - LOD);
        float waveHeightForLOD = waveHeight + 0.5f * waveHeight * LOD;
        float waveFreqForLOD = waveFreq + LOD * 2;

        ws.SetParams(sceneCullingRange, subdLevels, waveHeightForLOD, waveSpeed, waveFreqForLOD, hexagonRadius, 1 + LOD * 2, oceanMaterial);
        ws.BuildGeometry();
    }

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
