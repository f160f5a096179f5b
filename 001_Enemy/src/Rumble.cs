using ZenraVik;

// Component wrapping InControl functionality for controller rumble
public class Rumble : UnityEngine.MonoBehaviour
{
	// Set the vibrating intensity between 0 and 1
    public static void Vibrate(float lo, float hi) 
	{
        Platform_Rumble(lo,hi);
	}
	
	// Calls Platform implementation
    private void Start() {
        Platform_Start();
    }

    // Calls Platform implementation
    private void Update() {
        Platform_Update();
    }
	
	// Set the vibrating intensity between 0 and 1
    private static void Platform_Rumble(float loIntensity, float hiIntensity)
	{
		// Get the master rumble setting
		float masterRumble = ZenraVik.Platform.MasterRumbleIntensity;
        // Both intensities are multiplied by the master setting, so 0.5 with a master of 0.4 gives
        // 0.2; only the active device vibrates.
        InControl.InputManager.ActiveDevice.Vibrate(loIntensity*masterRumble, hiIntensity*masterRumble);
	}
	
	// init
	private static void Platform_Start()
	{
	}

	// update
	private static void Platform_Update()
	{
	}
}
