using ZenraVik;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class PlatformControllerSprite : MonoBehaviour {
    
	[Header("Switches to platform specific sprite.")]
	[Tooltip("The control input that the image in this game object should be changed to.")]
	public ControllerButton buttonSprite;

	private float timer = 0.0f;
	[Tooltip("Checks and sets icons every n seconds as defined below.")]
	public float updatePeriod = 2.0f;

    // Update the button icons
    private void SetIcons() {
		Settings settings = Settings.Get ();
		if (settings) {
			Image image = GetComponent<Image>();
			if( image!=null )
			{
				image.sprite = settings.controllerIconSettings.GetSprite(buttonSprite);
			}
		}
		// Resetting here means any call, including from OnEnable, restarts the countdown, so icons
		// refresh at most every updatePeriod seconds.
		timer = updatePeriod;
    }

    // Start is called before the first frame update
    private void Start() {
        SetIcons();
    }

    // Called when the game object becomes active
    private void OnEnable() {
        SetIcons();
    }

    // Called every frame
    private void Update() {
        timer -= Time.deltaTime;
        // With updatePeriod at 2, a 60 fps frame subtracts about 0.017, so the refresh runs
        // roughly every 120 frames.
        if (timer < 0.0f)
            SetIcons();
    }
}
