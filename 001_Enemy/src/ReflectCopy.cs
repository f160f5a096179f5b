using UnityEngine;

public class ReflectCopy : MonoBehaviour
{
  Renderer theRenderer;
  
	// Use this for initialization
	void Start () {
    // Deferred removal; the copy below still runs in this Start call.
    Destroy(this);
    
    // copy it and set its scaling to be inverted
    theRenderer = GetComponent<Renderer>();
    if(theRenderer != null)
    {
      // The copy's own instance of this component is removed at once so it does not copy again.
      GameObject tempGO = (GameObject)Instantiate(theRenderer.gameObject);
      DestroyImmediate(tempGO.GetComponent<ReflectCopy>());
      tempGO.transform.parent = transform.parent;
      Vector3 v = theRenderer.gameObject.transform.position;
      // Mirrors about the plane y = -6, e.g. y = 0 goes to -12.
      v.y = -(v.y + 6.0f) - 6.0f;
      tempGO.transform.position = v;
      tempGO.transform.localRotation = theRenderer.gameObject.transform.localRotation;
      Vector3 cS = theRenderer.gameObject.transform.localScale;
      cS.y = cS.y * -1.0f;
      tempGO.transform.localScale = cS;
      tempGO.name = theRenderer.name + " [Reflected]";
    }
	}
	
	// Update is called once per frame
	void Update ()
  {
	  
	}
}
