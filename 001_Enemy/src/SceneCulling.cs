using UnityEngine;

// allows for culling of objects without necessarily doing the normal camera culling,
// for instances where it is still active and visible but improves performance to switch off.

public class SceneCulling : MonoBehaviour
{
  [Tooltip("Range from the camera beyond which the renderers are turned off")]
  public float visibilityRange = 1000.0f;
  
  [Tooltip("Override global scene culling range value")]
  public bool overrideGlobal = false;
  
  Renderer[] childRenderers;
  bool renderersVisible = true;
  
	// Use this for initialization
	void Start ()
  {
    // Captured once, so renderers added later are not culled.
    childRenderers = this.GetComponentsInChildren<Renderer>();
    renderersVisible = true;
	}
	
	// Update is called once per frame
	void Update ()
  {
    bool visible = true;
    
    if(overrideGlobal == false)
    {
      Settings settings = Settings.Get();
      // Unless overridden, the global setting replaces the inspector value every frame.
      visibilityRange = settings.visibilityRange;
    }
    
    Vector3 cameraPos = Camera.main.transform.position;
    
    // if we are very close to the camera, we don't bother culling
    // as there is an extremely high chance we're supposed to be able to see this object
    // running into/out of culling and being forced to cull by hand ends up looking worse
    // than just offloading it to the automatic calculations of Unity.
    
    if((transform.position - cameraPos).sqrMagnitude > visibilityRange*visibilityRange)
    {
      visible = false;
    }
    
    // Only writes renderers on a change, so the other renderers are left alone while the state
    // holds.
    if(visible == true && renderersVisible == false)
    {
      foreach(Renderer r in childRenderers)
        r.enabled = true;
      renderersVisible = true;
    }
    else if(visible == false && renderersVisible == true)
    {
      foreach(Renderer r in childRenderers)
        r.enabled = false;
      renderersVisible = false;
    }
	}
}
