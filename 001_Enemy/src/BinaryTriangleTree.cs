/*
 * Adaptively tessellates one ground triangle toward a spline as a binary triangle tree. Each node
 * keeps its three corners, each corner's horizontal distance to the spline and nearest spline
 * parameter, and L, R and B neighbour links; nodes are numbered heap-style (root 1, children 2n
 * and 2n+1) so a node's level follows from its index. Tessellate repeatedly splits leaves from
 * splitList, first those flagged by CalculateHeuristic and then coarse ones. Split keeps
 * neighbouring triangles matched by dividing a node together with its base neighbour as a diamond,
 * which may belong to another tree linked through SetNeighbours. HexGrid supplies the depth limit
 * and per-level distance thresholds.
 */
using UnityEngine;
using System.Collections.Generic;


[System.Serializable]
public class BinaryTriangleTree {

    /// <summary>
    /// One triangle of the tree: vA is the apex and vB–vC the base, and the d and tf values follow
    /// the same corner order; L lies across edge vA–vB, R across vC–vA and B across the base vB–vC.
    /// </summary>
    [System.Serializable]
    public class TriNode
    {
        /// <summary>
        /// Heap position; GetLevelForIndex derives the level from it, e.g. index 5 is on level 3.
        /// </summary>
        public int index;
        public BinaryTriangleTree myTree;
        public TriNode L, R, B;
        
        public float dA, dB, dC;
        public float tfA, tfB, tfC;
        
        /// <summary>
        /// 1 when the nearest corner is inside this level's threshold, else 0; Tessellate splits
        /// flagged nodes first.
        /// </summary>
        public float divideHeuristic;
        
        public Vector3 vA, vB, vC;

        public TriNode(BinaryTriangleTree theTree)
        {
            myTree = theTree;
        }

        /// <summary>
        /// If the given node is neither L nor R, B is replaced without checking that it matches.
        /// </summary>
        public void ReplaceNeighbour(TriNode neighbour, TriNode newNeighbour)
        {
            if(L == neighbour)
            {
                L = newNeighbour;
            }
            else if(R == neighbour)
            {
                R = newNeighbour;
            }
            else
            {
                B = newNeighbour;
            }
        }
    }

    /// <summary>
    /// Current leaf triangles of this tree; each split removes a node and adds its children, and
    /// the list is re-sorted to choose the next split.
    /// </summary>
    private List<TriNode> splitList;
    private CurvySpline theSpline;
	private TriNode rootNode;

    /// <summary>
    /// Maximum level: nodes only split while their level is below it.
    /// </summary>
    public int depth;
    public float size;

	public Vector3 vA, vB, vC;
	public float dA, dB, dC, tfA, tfB, tfC; // 'd' for distance, 'tf' for time fraction

	/// <summary>
	/// Counts GetSplineDistance calls; reset by Tessellate and reported through its out parameter.
	/// </summary>
	int heuristicTally;
	float heuristicTime;

    public BinaryTriangleTree(int index_in, HexGrid theGrid, CurvySpline spline, Vector3 apex, Vector3 left, Vector3 right)
    {
		theSpline = spline;
		depth = theGrid.depth;
		vA = apex;
		vB = left;
		vC = right;

		// Corner distances are computed once here and copied into the root by Initialise.
		dA = GetSplineDistance(vA, out tfA);
		dB = GetSplineDistance(vB, out tfB);
		dC = GetSplineDistance(vC, out tfC);

        Initialise(theGrid);
	}

	public List<TriNode> GetTriList()
	{
		return splitList;
	}

    /// <summary>
    /// Finds the spline parameter nearest the point, evaluates the spline there with y dropped, and
    /// returns the distance to the point; points are expected on the y = 0 plane, and one more than
    /// 0.1 off it is logged but still measured.
    /// </summary>
    float GetSplineDistance(Vector3 point, out float tf)
	{
		heuristicTally++;
        
        tf = theSpline.GetNearestPointTF(point);

        Vector3 ret = theSpline.Interpolate(tf);
        ret.y = 0f;

        if(point.y > 0.1f || point.y < -0.1f)
        {
            Debug.LogError("Point has non-zero y value!");
        }

        return (ret - point).magnitude;
	}
    
	float CalculateHeuristic(TriNode node, float [] thresholds)
	{
        float heuristicResult = 0f;

		float pulse = Time.realtimeSinceStartup;
		
        float minDistance = Mathf.Min(node.dA, node.dB, node.dC);
		// Level minus one gives a 0-based threshold slot: the root uses thresholds[0], a level-13
		// node thresholds[12], and deeper nodes, or arrays with fewer than 13 entries, leave the
		// result 0.
		int nodeLevel = GetLevelForIndex(node.index) - 1;
		
        if(thresholds != null && thresholds.Length > 12)
		{
            if(nodeLevel < 13)
            {
                heuristicResult = (minDistance < thresholds[nodeLevel]) ? 1 : 0;
            }
		}
		
		heuristicTime += Time.realtimeSinceStartup - pulse;

        return heuristicResult;
    }

	public TriNode Root()
	{
		return rootNode;
	}

	/// <summary>
	/// Rebuilds the tree as a single root with the stored corners and distances and no neighbours,
	/// so links set by SetNeighbours are lost if this runs after them.
	/// </summary>
	public void Initialise(HexGrid theGrid)
	{
		heuristicTime = 0;

		splitList = new List<TriNode>();

		rootNode = new TriNode(this);

        rootNode.index = 1;
		rootNode.L = null;
		rootNode.R = null;
		rootNode.B = null;

		rootNode.vA = vA;
		rootNode.vB = vB;
		rootNode.vC = vC;

        rootNode.dA = dA;
		rootNode.dB = dB;
		rootNode.dC = dC;

        rootNode.tfA = tfA;
		rootNode.tfB = tfB;
		rootNode.tfC = tfC;

        rootNode.divideHeuristic = CalculateHeuristic(rootNode, theGrid.tessellationThresholds);

		splitList.Add(rootNode);

		size = (vA - vB).magnitude;
	}

	public int Size()
	{
		int returnValue = 0;

		if(splitList != null)
		{
			returnValue = splitList.Count;
		}

		return returnValue;
	}

	/// <summary>
	/// Orders nodes by divideHeuristic, highest first, so flagged nodes come to the front;
	/// List.Sort is unstable, so the order among equal values is not kept.
	/// </summary>
	public void SortByProximity()
	{
		splitList.Sort(delegate(TriNode t1, TriNode t2) {
			if(t1.divideHeuristic == t2.divideHeuristic)
			{
				return 0;
			}
			else if(t1.divideHeuristic < t2.divideHeuristic)
			{
				return 1;
			}
			else
			{
				return -1;
			}
		});
	}

	/// <summary>
	/// Orders nodes by their nearest corner's spline distance, farthest first.
	/// </summary>
	public void SortBySize()
	{
		splitList.Sort(delegate(TriNode t1, TriNode t2) {
			float minDist1 = Mathf.Min(t1.dA, t1.dB, t1.dC);
			float minDist2 = Mathf.Min(t2.dA, t2.dB, t2.dC);
			
			if(minDist1 == minDist2)
			{
				return 0;
			}
			else if(minDist1 < minDist2)
			{
				return 1;
			}
			else
			{
				return -1;
			}
		});
	}

	/// <summary>
	/// Each pass splits at most one chosen node, plus any base neighbours Split forces, then
	/// re-sorts. It first takes the first flagged node below depth; failing that, it sorts
	/// farthest-first and splits the first node whose level is under both depth and 5, so leaves
	/// keep splitting until all reach level 5 or depth, whichever is smaller. It stops when a pass
	/// splits nothing or this tree's list reaches 2048 triangles.
	/// </summary>
	public void Tessellate(out int numberOfHeuristicCalls_out, HexGrid theGrid )
	{
		heuristicTally = 0;
        
        bool heuristicSuccess = true;

        while(heuristicSuccess == true && splitList.Count > 0 && splitList.Count < 2048)
        {
            heuristicSuccess = false;

            foreach (TriNode node in splitList)
            {
                if (GetLevelForIndex(node.index) < depth && node.divideHeuristic > 0.5f)
                {
                    heuristicSuccess = Split(node, theGrid);

                    // Split edits splitList, so the loop must leave at once; continuing the
                    // enumeration would throw.
                    break;
                }
            }

            if (heuristicSuccess)
            {
                SortByProximity();
            }
            else
            {
                SortBySize();

                foreach (TriNode node in splitList)
                {
                    int temp = GetLevelForIndex(node.index);

                    if (temp < depth && temp < 5)
                    {
                        heuristicSuccess = Split(node, theGrid);

                        break;
                    }
                }
            }
        }
        
		numberOfHeuristicCalls_out = heuristicTally;
	}

    /// <summary>
    /// Links the root to neighbouring TriNodes, possibly in other trees, so diamond splits can
    /// cross tree boundaries; call it after construction, because Initialise clears these links.
    /// </summary>
    public void SetNeighbours(TriNode L, TriNode R, TriNode B)
    {
        rootNode.L = L;
        rootNode.R = R;
        rootNode.B = B;
    }

	public static int GetParentIndex(int nodeIndex)
	{
		return nodeIndex >> 1;
	}

	public static int GetLeftChildIndex(int nodeIndex)
	{
        if (nodeIndex < 1)
            return 0;

		return nodeIndex << 1;
	}

	public static int GetRightChildIndex(int nodeIndex)
	{
        if (nodeIndex < 1)
            return 0;

		return 1 + (nodeIndex << 1);
	}

	/// <summary>
	/// Level is 1 + floor(log2 index): index 1 gives level 1, index 3 level 2, index 5 level 3.
	/// </summary>
	public static int GetLevelForIndex(int nodeIndex)
	{
		return 1 + Mathf.Max(0, (int)Mathf.Log((float)nodeIndex, 2));
    }

    static bool SameLevel(TriNode A, TriNode B)
    {
        return (GetLevelForIndex(A.index) == GetLevelForIndex(B.index));
    }

    // Idea is that the parent triangle will become the left child...
    // ...when a node is divided it will not be the right
    // ...child of its base/bottom/B neighbour - but each of its
    // ...children will,- so nothing gets changed there.
    static void DivideNode(TriNode node, HexGrid theGrid)
    {
        // Used when the node has no base neighbour: the base vB–vC is halved, and its midpoint
        // becomes the shared apex of two children that replace the node in its tree's list.
        BinaryTriangleTree parentTree = node.myTree;

        parentTree.splitList.Remove(node);

        int leftChildIndex = GetLeftChildIndex(node.index);
		int rightChildIndex = GetRightChildIndex(node.index);

        TriNode leftChild = new TriNode(parentTree);
        TriNode rightChild = new TriNode(parentTree);

        leftChild.index = leftChildIndex;
        rightChild.index = rightChildIndex;

        Vector3 newApex = (node.vB + node.vC) * 0.5f;
        
        float newTFApex = 0f;
        float neighbourDistance;

        // Below level 20 the new apex is measured against the spline; deeper, the base corners'
        // distances are averaged and its tf stays 0.
        if(GetLevelForIndex(node.index) < 20)
        {
            neighbourDistance = parentTree.GetSplineDistance(newApex, out newTFApex);
        }
        else
        {
            neighbourDistance = (node.dB + node.dC) * 0.5f;
        }

        // Outer neighbours are repointed to the child that takes over their shared edge: the left
        // child inherits edge vA–vB, the right child edge vC–vA.
        if (node.L != null)
        {
            node.L.ReplaceNeighbour(node, leftChild);
        }

        if (node.R != null)
        {
            node.R.ReplaceNeighbour(node, rightChild);
        }

        // The children face each other across the new bisector; their remaining side faces node.B,
        // which is null whenever this method is reached from Split.
        leftChild.L = rightChild;
        leftChild.R = node.B;
        leftChild.B = node.L;

        leftChild.vA = newApex;
        leftChild.vB = node.vA;
        leftChild.vC = node.vB;

        leftChild.dA = neighbourDistance;
        leftChild.tfA = newTFApex;
        leftChild.dB = node.dA;
        leftChild.tfB = node.tfA;
        leftChild.dC = node.dB;
        leftChild.tfC = node.tfB;

        rightChild.L = node.B;
        rightChild.R = leftChild;
        rightChild.B = node.R;

        rightChild.vA = newApex;
        rightChild.vB = node.vC;
        rightChild.vC = node.vA;

        rightChild.dA = neighbourDistance;
        rightChild.tfA = newTFApex;
        rightChild.dB = node.dC;
        rightChild.tfB = node.tfC;
        rightChild.dC = node.dA;
        rightChild.tfC = node.tfA;

        leftChild.divideHeuristic = parentTree.CalculateHeuristic(leftChild, theGrid.tessellationThresholds);
        rightChild.divideHeuristic = parentTree.CalculateHeuristic(rightChild, theGrid.tessellationThresholds);

        parentTree.splitList.Add(leftChild);
        parentTree.splitList.Add(rightChild);
    }

    // A bit trickier, because we need to get neighbours of
    // two nodes (quad) each being two triangles, and attached
    // by their common base/bottom.
    static void DivideDiamond(TriNode node, HexGrid theGrid)
    {
        // Splits node and its base neighbour together so the shared base gets one midpoint in
        // both; leftNode may belong to another tree, and each pair of children goes into its own
        // tree's list. Both nodes must be on the same level, which Split arranges.
        TriNode leftNode = node.B;
        
        BinaryTriangleTree tree0 = node.myTree;
        BinaryTriangleTree tree1 = leftNode.myTree;
        
        tree0.splitList.Remove(node);
        tree1.splitList.Remove(leftNode);

        int leftChildIndex = GetLeftChildIndex(node.index);
		int rightChildIndex = GetRightChildIndex(node.index);
        
        int leftChildIndexOfLeft = GetLeftChildIndex(leftNode.index);
		int rightChildIndexOfLeft = GetRightChildIndex(leftNode.index);

        TriNode leftChild = new TriNode(tree0);
        TriNode rightChild = new TriNode(tree0);

        TriNode leftChildLeft = new TriNode(tree1);
        TriNode rightChildLeft = new TriNode(tree1);

        leftChild.index = leftChildIndex;
        rightChild.index = rightChildIndex;

        leftChildLeft.index = leftChildIndexOfLeft;
        rightChildLeft.index = rightChildIndexOfLeft;

        // The midpoint, distance and tf are taken once from node's base and reused for all four
        // children.
        Vector3 newApex = (node.vB + node.vC) * 0.5f;
        
        float newTFApex = 0f;
        float neighbourDistance;

        if(GetLevelForIndex(node.index) < 20)
        {
            neighbourDistance = tree0.GetSplineDistance(newApex, out newTFApex);
        }
        else
        {
            neighbourDistance = (node.dB + node.dC) * 0.5f;
        }

        if(node.L != null)
        {
            node.L.ReplaceNeighbour(node, leftChild);
        }
        
        if(node.R != null)
        {
            node.R.ReplaceNeighbour(node, rightChild);
        }
        
        if (leftNode.L != null)
        {
            leftNode.L.ReplaceNeighbour(leftNode, leftChildLeft);
        }
        
        if (leftNode.R != null)
        {
            leftNode.R.ReplaceNeighbour(leftNode, rightChildLeft);
        }

        // Across the split line each child faces the partner tree's child on the same side:
        // leftChild with rightChildLeft, rightChild with leftChildLeft.
        leftChild.L = rightChild;
        leftChild.R = rightChildLeft;
        leftChild.B = node.L;

        leftChild.vA = newApex;
        leftChild.vB = node.vA;
        leftChild.vC = node.vB;
        
        leftChild.dA = neighbourDistance;
        leftChild.tfA = newTFApex;
        leftChild.dB = node.dA;
        leftChild.tfB = node.tfA;
        leftChild.dC = node.dB;
        leftChild.tfC = node.tfB;

        rightChild.L = leftChildLeft;
        rightChild.R = leftChild;
        rightChild.B = node.R;

        rightChild.vA = newApex;
        rightChild.vB = node.vC;
        rightChild.vC = node.vA;

        rightChild.dA = neighbourDistance;
        rightChild.tfA = newTFApex;
        rightChild.dB = node.dC;
        rightChild.tfB = node.tfC;
        rightChild.dC = node.dA;
        rightChild.tfC = node.tfA;

        leftChildLeft.L = rightChildLeft;
        leftChildLeft.R = rightChild;
        leftChildLeft.B = leftNode.L;

        leftChildLeft.vA = newApex;
        leftChildLeft.vB = leftNode.vA;
        leftChildLeft.vC = leftNode.vB;

        leftChildLeft.dA = neighbourDistance;
        leftChildLeft.tfA = newTFApex;
        leftChildLeft.dB = leftNode.dA;
        leftChildLeft.tfB = leftNode.tfA;
        leftChildLeft.dC = leftNode.dB;
        leftChildLeft.tfC = leftNode.tfB;

        rightChildLeft.L = leftChild;
        rightChildLeft.R = leftChildLeft;
        rightChildLeft.B = leftNode.R;

        rightChildLeft.vA = newApex;
        rightChildLeft.vB = leftNode.vC;
        rightChildLeft.vC = leftNode.vA;

        rightChildLeft.dA = neighbourDistance;
        rightChildLeft.tfA = newTFApex;
        rightChildLeft.dB = leftNode.dC;
        rightChildLeft.tfB = leftNode.tfC;
        rightChildLeft.dC = leftNode.dA;
        rightChildLeft.tfC = leftNode.tfA;

        leftChild.divideHeuristic = tree0.CalculateHeuristic(leftChild, theGrid.tessellationThresholds);
        rightChild.divideHeuristic = tree0.CalculateHeuristic(rightChild, theGrid.tessellationThresholds);
        leftChildLeft.divideHeuristic = tree1.CalculateHeuristic(leftChildLeft, theGrid.tessellationThresholds);
        rightChildLeft.divideHeuristic = tree1.CalculateHeuristic(rightChildLeft, theGrid.tessellationThresholds);

        tree0.splitList.Add(leftChild);
        tree0.splitList.Add(rightChild);
        tree1.splitList.Add(leftChildLeft);
        tree1.splitList.Add(rightChildLeft);
    }

    /// <summary>
    /// Splits only below depth, and returns true whenever it tried, even if a forced neighbour
    /// split was refused; nodeIndex holds the level, not the index.
    /// </summary>
    static bool Split(TriNode node, HexGrid theGrid)
    {
        bool returnValue = false;

        BinaryTriangleTree theTree = node.myTree;

        int nodeIndex = GetLevelForIndex(node.index);

        if (nodeIndex < theTree.depth)
        {
            if(node.B == null)
            {
                DivideNode(node, theGrid);
            }
            else
            {
                if(SameLevel(node,node.B))
                {
                    DivideDiamond(node,theGrid);
                }
                else
                {
                    // When the base neighbour is on another level it is split first, recursively
                    // if needed; if node is one of its L/R links, that split repoints node.B to a
                    // child so the diamond can follow.
                    Split(node.B,theGrid);
                    DivideDiamond(node,theGrid);
                }
            }

            returnValue = true;
        }

        return returnValue;
    }
}
