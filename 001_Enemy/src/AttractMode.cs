using UnityEngine;
using ZenraVik;

public class AttractMode : MonoBehaviour
{
    public GameObject attractVideoObject;
    public float timeoutDuration = 180.0f;

    // Use this for initialization
    void Start()
    {
    }
    
    // Update is called once per frame
    void Update()
    {
        Controller player1Controller = Platform.GetPlayer1Controller();
        if (player1Controller != null)
        {
            // The timer is advanced here each frame, so attract mode only counts idle time while
            // this component runs.
            player1Controller.UpdateInactivityTimer();
            // Timeout is in seconds, 180 by default; the video is only switched on here, never
            // off.
            if (player1Controller.InactivityTimer > timeoutDuration)
            {
                // Fire off the attract mode
                if (attractVideoObject != null)
                {
                    attractVideoObject.SetActive(true);
                }
            }
        }
    }
}
