/*
 * Fires a UnityEvent once, a fixed bar-time span after the GameTrack first reports initialised.
 * The countdown runs only while the track is not paused.
 */
using UnityEngine;
using UnityEngine.Events;

[AddComponentMenu("Scripts/ZenraVik/SceneAnimation/DelayThenTrigger")]
public class DelayThenTrigger : MonoBehaviour
{
    [Header("Values used for StartTimer_Using functions")]
    [Tooltip("Bar time duration of the delay, only used if called with: StartTimer_UsingBarTime()")]
    public MIDITools.BarTime barTime = new MIDITools.BarTime(1, 1, 0.0f);

    GameTrack gameTrack;
    [Tooltip("Events that will be triggered once the timer has elapsed.")]
    public UnityEvent eventsToTrigger;
    float timer;
    bool triggeredFlag;

    bool initialised;

    bool Initialise()
    {
        this.triggeredFlag = false;
        this.timer = 0;

        if (this.gameTrack == null)
        {
            this.gameTrack = GameTrack.Get();
        }

        if ((this.gameTrack != null) && (this.gameTrack.IsInitialised))
        {
            this.initialised = true;
            // The countdown starts when initialisation succeeds and is measured from the bar
            // position at that moment, so a track that becomes ready later shifts the whole delay
            // later.
            StartTimer(this.barTime);
        }

        return this.initialised;
    }

    void Start()
    {
        Initialise();
    }

    void StartTimer(MIDITools.BarTime barTime)
    {
        timer = this.gameTrack.tempoMap.GetDeltaTimeMS(gameTrack.GetBarTime(), barTime) / 1000.0f;
    }

    void Update()
    {
        if (this.initialised == false)
        {
            if (Initialise() == false)
            {
                return;
            }
        }

        // A zero-length span leaves the timer at 0, so the events never fire. After firing,
        // triggeredFlag keeps the component silent for good.
        if ((this.eventsToTrigger != null) && (this.triggeredFlag == false) && (this.gameTrack.IsPaused() == false) && (timer > 0))
        {
            timer -= Time.deltaTime;
            if (timer <= 0)
            {
                this.eventsToTrigger.Invoke();
                this.triggeredFlag = true;
            }
        }
    }


}
