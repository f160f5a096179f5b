/*
 * At scene start it asks the ZenraVik platform to invalidate its controller when needed, or warns
 * when no platform is found, then installs controller callbacks either way. Each frame it passes
 * player requirement handling to the platform when one exists.
 */
using UnityEngine;

public class TestPlatform : MonoBehaviour 
{
	void Start () 
    {
        disregardLackOfPlatform = false;

        ZenraVik.Platform platform = ZenraVik.Platform.Get();
        if (platform != null)
        {
            platform.InvalidateControllerIfRequired();
        }
        else if (!disregardLackOfPlatform)
        {
            Debug.LogWarning("No platform has been detected by this scene...");
            disregardLackOfPlatform = true;
        }

        // ensure controller is installed in the game!
        ZenraVik.Controller.InstallCallbacks();
	}
	
	void Update () 
    {
        ZenraVik.Platform platform = ZenraVik.Platform.Get();
        if (platform)
        {
            platform.HandlePlayerRequirements();
        }
	}

    // private block
    private bool disregardLackOfPlatform;
}
