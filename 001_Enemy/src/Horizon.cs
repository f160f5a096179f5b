using UnityEngine;

public class Horizon : MonoBehaviour
{
  public float catchupFactor = 0.999f;
	// Use this for initialization
	void Start ()
  {
	}
  
  // because the camera is only translated in FixedUpdate and the background in Update,
  // the speed of the background appears to vary, and when sitting on a track, you can see the
  // moon move even though its feandering is identical.
  // Therefore we offset by the actual vector rather than a speed multiplier and
  // only update in LateUpdate to ensure we get our camera twins looking at the right background positions.
  
  void LateUpdate ()
  {
    if(Camera.main != null)
    {
      Vector3 a = Camera.main.transform.position;
      // A factor of 1 pins it to the camera; e.g. 0.999 lets it lag 1 unit per 1000 travelled.
      transform.position = a*catchupFactor;
    }
	}
}
