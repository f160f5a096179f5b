using UnityEngine;

// allows for culling of objects without necessarily doing the normal camera culling,
// for instances where it is still active and visible but improves performance to switch off.

public class SceneHexCulling : MonoBehaviour
{
  [Tooltip("Range from the camera beyond which the renderers are turned off")]
  public float visibilityRange = 1000.0f;
  
  [Tooltip("Override global scene culling range value")]
  public bool overrideGlobal = false;
  
  Renderer[] allRenderers;
  bool renderersVisible = true;
  Vector3 centrePosition = Vector3.zero;
  
	// Use this for initialization
	void Start ()
  {
    // Only this object's own renderers, not the children's.
    allRenderers = this.GetComponents<Renderer>();
    renderersVisible = true;

    // Without the name pattern the centre stays at the world origin.
    if(name.Contains("Mesh centre at ((") == true)
    {
      string centrePos = name.Remove(0, "Mesh centre at ((".Length);
      // IndexOf returns -1 if the closing marker is missing, and Remove then throws.
      centrePos = centrePos.Remove(centrePos.IndexOf("))"));
      string[] centrePositions = centrePos.Split(new char[]{','});
      if(centrePositions.Length > 2)
      {
        // float.Parse follows the current culture, so names written with decimal points can fail
        // or misread on a comma-decimal locale.
        centrePosition.x = float.Parse(centrePositions[0]);
        centrePosition.y = float.Parse(centrePositions[1]);
        centrePosition.z = float.Parse(centrePositions[2]);
      }
    }
	}

	// Update is called once per frame
	void Update ()
  {
    bool visible = true;

    if(overrideGlobal == false)
    {
      Settings settings = Settings.Get();
      visibilityRange = settings.visibilityRange;
    }

    Vector3 cameraPos = Camera.main.transform.position;

    // if we are very close to the camera, we don't bother culling
    // as there is an extremely high chance we're supposed to be able to see this object
    // running into/out of culling and being forced to cull by hand ends up looking worse
    // than just offloading it to the automatic calculations of Unity.

    if((centrePosition - cameraPos).sqrMagnitude > visibilityRange*visibilityRange)
    {
      visible = false;
    }

    if(visible == true && renderersVisible == false)
    {
      foreach(Renderer r in allRenderers)
        r.enabled = true;
      renderersVisible = true;
    }
    else if(visible == false && renderersVisible == true)
    {
      foreach(Renderer r in allRenderers)
        r.enabled = false;
      renderersVisible = false;
    }
	}
}
