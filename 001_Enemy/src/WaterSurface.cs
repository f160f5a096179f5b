/*
 * Builds a flat hexagonal water mesh: six triangles fanning from the centre to the corners are
 * each split into four, level by level, up to subdivisionLevels, and the leaves become a mesh with
 * three unshared vertices per triangle, all with up normals. SetParams must run before
 * BuildGeometry, since the subdivision count and radius it stores drive construction;
 * BuildGeometry then runs BuildDataStructure followed by GenerateRealGeometry, which consumes the
 * construction list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;



[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(SceneCulling))]
public class WaterSurface : MonoBehaviour {

    [System.Serializable]
    public class MasterVertex
    {
        public Vector3 vertexData;
        public int[] triangleIndices;
        public int[] vertexIndices;

        public List<int> childVertexIndices_Construct;
        public List<int> triangleIndices_Construct;

        public MasterVertex(Vector3 pos)
        {
            vertexData = pos;
            Init();
        }

        public MasterVertex()
        {
            Init();
        }

        private void Init()
        {
            childVertexIndices_Construct = new List<int>();
            triangleIndices_Construct = new List<int>();
        }
    }

    /// <summary>
    /// Construction-time triangle: vertices_Construct holds the corners until GenerateRealGeometry
    /// copies them out and clears it, after which vertexAndNormalIndices point into the flat
    /// arrays.
    /// </summary>
    [System.Serializable]
    public class Triangle
    {
        public int[] vertexAndNormalIndices;
        public Vector3 normal;
        public Vector3[] vertices_Construct;

        public int level;
        public bool dirty;

        public Triangle(Vector3 A, Vector3 B, Vector3 C, int newLevel)
        {
            Init();

            vertices_Construct = new Vector3[3];

            vertices_Construct[0] = A;
            vertices_Construct[1] = B;
            vertices_Construct[2] = C;

            level = newLevel;
            normal = Vector3.up;
            dirty = false;
        }

        private void Init()
        {
            vertexAndNormalIndices = new int[3];
        }
    }

    MeshFilter mf;

    Mesh mesh;
    
    Stack<Triangle> triangleStack_Construct;
    List<Triangle> triangleList_Construct;
    public Triangle[] triangleArray;

    public Vector3 [] vertices;
    public Vector3 [] normals;
    public int [] triangleVertexIndices;

    [Range(0,5)]
    public int subdivisionLevels = 4;
    public float hexagonRadius = 100;

    /// <summary>
    /// Pops one triangle; at the target level it moves to the finished list, otherwise four
    /// children built from its edge midpoints take its place on the stack, each keeping the
    /// parent's vertex order so all faces wind the same way.
    /// </summary>
    void SplitNextTriangle()
    {
        int count = triangleStack_Construct.Count;

        Triangle triangle = null;

        if (count > 0)
        {
            triangle = triangleStack_Construct.Pop();
        }
        else
        {
            return;
        }

        if (triangle.level >= subdivisionLevels)
        {
            triangleList_Construct.Add(triangle);
            return;
        }

        int newLevel = triangle.level + 1;

        Vector3 A = triangle.vertices_Construct[0];
        Vector3 B = triangle.vertices_Construct[1];
        Vector3 C = triangle.vertices_Construct[2];

        Vector3 a = (A + B) * 0.5f;
        Vector3 b = (B + C) * 0.5f;
        Vector3 c = (C + A) * 0.5f;

        Triangle AaC = new Triangle(A, a, c, newLevel);
        Triangle aBb = new Triangle(a, B, b, newLevel);
        Triangle abc = new Triangle(a, b, c, newLevel);
        Triangle cbC = new Triangle(c, b, C, newLevel);

        triangleStack_Construct.Push(AaC);
        triangleStack_Construct.Push(aBb);
        triangleStack_Construct.Push(abc);
        triangleStack_Construct.Push(cbC);
    }
    
    public void BuildDataStructure()
    {
        triangleList_Construct = new List<Triangle>();
        triangleStack_Construct = new Stack<Triangle>();

        Vector3 [] vertices = new Vector3 [7];
        Triangle[] startTreeArray = new Triangle[6];

        vertices[0] = Vector3.zero;
        
        float angle = 0;
        for(int i=1; i<7; i++)
        {
            // Corners start on +x and advance 60° each toward -z; each fan triangle is the centre,
            // corner z+1, then the next corner, wrapping from 6 back to 1.
            vertices[i] = new Vector3(Mathf.Cos(angle), 0, -Mathf.Sin(angle)) * hexagonRadius;
            angle += Mathf.PI / 3;
        }

        for (int z = 0; z < 6; z++)
        {
            startTreeArray[z] = new Triangle(vertices[0], vertices[1 + z], vertices[1 + (1 + z) % 6], 0);

            triangleStack_Construct.Push(startTreeArray[z]);
        }
        
        // Draining the stack completes the subdivision: a hexagon ends with 6·4^L leaf triangles,
        // e.g. 1536 at the default L = 4.
        while(triangleStack_Construct.Count > 0)
        {
            SplitNextTriangle();
        }
    }

    public Mesh GenerateRealGeometry()
    {
        triangleArray = triangleList_Construct.ToArray();
        triangleList_Construct = null;
        
        int triangleCount = triangleArray.Length;

        // Vertices are not shared, so there are three per triangle: at the clamped maximum L = 5
        // that is 6144 triangles and 18432 vertices.
        int vertexCount = triangleCount * 3;

        vertices = new Vector3[vertexCount];
        normals = new Vector3[vertexCount];
        triangleVertexIndices = new int[vertexCount];

        int count = 0;

        foreach (Triangle tri in triangleArray)
        {
            for (int i = 0; i < 3; i++)
            {
                vertices[count] = tri.vertices_Construct[i];
                normals[count] = tri.normal;

                tri.vertexAndNormalIndices[i] = count;
                triangleVertexIndices[count] = count;

                count++;
            }

            // Corner copies are released once written to the flat arrays.
            tri.vertices_Construct = null;
        }

        mesh = new Mesh();
        mesh.name = "TriMesh";
        mesh.vertices = vertices;
        mesh.normals = normals;
        mesh.triangles = triangleVertexIndices;

        return mesh;
    }

    public void SetParams(float sceneCullingRange, int subdivisionLevelsIN, float waveHeightIN, float waveSpeedIN,
        float waveFreqIN, float hexagonRadiusIN, int process1InIN, Material material)
    {
        // Subdivision is clamped to 0..5 like the inspector range; the SceneCulling and renderer
        // settings are applied only when those components are present.
        subdivisionLevels = Mathf.Clamp(subdivisionLevelsIN, 0, 5);
        hexagonRadius = hexagonRadiusIN;

        SceneCulling sc = GetComponent<SceneCulling>();

        if(sc != null)
        {
            sc.visibilityRange = sceneCullingRange;
            sc.overrideGlobal = true;
        }

        MeshRenderer mr = GetComponent<MeshRenderer>();

        if (mr != null)
        {
            mr.material = material;

            mr.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            mr.receiveShadows = false;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }
    }

    public void BuildGeometry()
    {
        mf = GetComponent<MeshFilter>();

        BuildDataStructure();
        // The generated mesh replaces whatever mesh the MeshFilter held.
        mf.mesh = GenerateRealGeometry();
    }

    // Use this for initialization
    void Start () {
        mf = GetComponent<MeshFilter>();
        mesh = mf.mesh;
    }
}
