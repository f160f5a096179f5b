using UnityEngine;

using ZenraVik;

/// <summary>
/// Has no behaviour of its own yet.
/// </summary>
public class VisibilityNode : MonoBehaviour
{
    public VisibilityNode()
    {
    }
    	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
}
