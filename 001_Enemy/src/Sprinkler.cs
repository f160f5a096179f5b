using UnityEngine;

/// <summary>
/// Holds scatter settings only: target meshes, radius, item count and object palette.
/// </summary>
public class Sprinkler : MonoBehaviour {

    public MeshFilter[] receivingMeshes;
    public float radius = 100f;
    public int numberOfItems = 10;
    public Object[] objectPalette;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
