/*
 * Each frame, turns every camera found under this object when it started to face the target;
 * nothing moves while target is unset.
 */
using UnityEngine;

public class CamerasLookAtThis : MonoBehaviour
{
    public Transform target;

    Camera[] theCameras;

    // Use this for initialization
    void Start ()
    {
        // Gathered once, so cameras added as children later are never turned.
        theCameras = GetComponentsInChildren<Camera>();
    }

    // Update is called once per frame
    void Update ()
    {
        if (theCameras != null)
        {
            if (target)
            {
                foreach (Camera theCamera in theCameras)
                {
                    if (theCamera != null)
                    {
                        theCamera.transform.LookAt(target);
                    }
                }
            }
        }
    }
}
