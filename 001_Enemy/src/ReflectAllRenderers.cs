using UnityEngine;

// if you can't be bothered to name your reflection report live add it to this.
public class ReflectAllRenderers : MonoBehaviour
{
	// Use this for initialization
  public float reflectY;
  
  Renderer[] theRenderers;
  
	void Start ()
  {
    // Destroy is deferred to the end of the frame, so the rest of Start still runs; this makes it
    // a one-shot setup.
    Destroy(this);
    enabled = false;
    
    //for each child
    theRenderers = GetComponentsInChildren<Renderer>();
    if(theRenderers != null)
    {
      //get each child's renderer
      GameObject parent = new GameObject();
      // The break means only the first renderer found is copied.
      foreach(Renderer r in theRenderers)
      {
        parent.name = "Reflected copy of object";
        //make a copy of the renderedered object under this object's parent
        GameObject tempGO = (GameObject)Instantiate(r.gameObject);
        tempGO.transform.parent = parent.transform;
        tempGO.name = r.name + " [Reflected]";
        parent.transform.parent = transform;
        Quaternion localQuat = transform.localRotation;
        Quaternion localQuatInv = Quaternion.Inverse(localQuat);
        // Divides by the x scale only, assuming the scale is uniform.
        parent.transform.localPosition = localQuat * transform.localPosition + localQuatInv * new Vector3(0.0f, this.reflectY / transform.localScale.x, 0.0f);
        parent.transform.localRotation = localQuatInv;
        // Flipping Y mirrors the copy; dividing by the parent's scale cancels it out.
        parent.transform.localScale = new Vector3(1.0f, -1.0f, 1.0f) / transform.localScale.x;
        break;
      }
    }
	}
	
	// Update is called once per frame
	void Update ()
  {
	  
	}
}
