using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Fires its events after delayTime seconds each time the object is enabled. This uses unscaled
/// game time, not music time.
/// </summary>
public class OnActivateDelayEventTrigger : MonoBehaviour
{

    [Tooltip("Events that will be triggered once the timer has elapsed.")]
    public UnityEvent eventsToTrigger;
    float timer;
    bool triggered;
    [Tooltip("Delay before action is triggered")]
    public float delayTime = 1.0f;

    // Use this for initialization
	void Start ()
    {
	}
	
    void OnEnable()
    {
        timer = this.delayTime;
        triggered = false;
    }

	// Update is called once per frame
	void Update ()
    {
        // A zero or negative delayTime still fires once, on the first frame.
        if (timer > 0 || ((this.delayTime <= 0) && (triggered == false)))
        {
            timer -= Time.deltaTime;
            if (timer <= 0)
            {
                this.eventsToTrigger.Invoke();
                triggered = true;
            }
        }
	}
}
