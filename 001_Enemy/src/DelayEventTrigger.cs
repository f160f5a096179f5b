/*
 * Fires a UnityEvent once, after a delay set by one of the StartTimer calls, counting down only
 * while the track is not paused. The delay is either a bar-time span or a bar fraction, converted
 * through the track's tempo map from the current bar position, or raw milliseconds or seconds.
 * Until a GameTrack is found and reports initialised, Update retries Initialise each frame and
 * does nothing else.
 */
using UnityEngine;
using UnityEngine.Events;

[AddComponentMenu("Scripts/ZenraVik/SceneAnimation/DelayEventTrigger")]
public class DelayEventTrigger : MonoBehaviour
{
    [Header("Values used for StartTimer_Using functions")]
    [Tooltip("Bar time duration of the delay, only used if called with: StartTimer_UsingBarTime()")]
    public MIDITools.BarTime barTime = new MIDITools.BarTime(1, 1, 0.0f);
    [Tooltip("Bar fraction of delay, only used if called with: StartTimer_UsingBarFraction()")]
    public MIDITools.EBarFraction barFraction = MIDITools.EBarFraction.quarter;

    GameTrack gameTrack;
    [Tooltip("Events that will be triggered once the timer has elapsed.")]
    public UnityEvent eventsToTrigger;
    float timer;
    bool triggeredFlag;

    bool initialised;

    /// <summary>
    /// Clears the fired flag and the timer on every call, so a timer started before the track is
    /// ready is wiped by each retry until initialisation succeeds.
    /// </summary>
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
        }

        return this.initialised;
    }

    void Start()
    {
        Initialise();
    }

    public void StartTimer_UsingBarTime()
    {
        StartTimer(this.barTime);
    }

    public void StartTimer_UsingBarFraction()
    {
        StartTimer(this.barFraction);
    }

    void StartTimer(MIDITools.BarTime barTime)
    {
        // The current bar time is passed so the span is measured from where the track is now;
        // dividing by 1000 gives seconds for the Time.deltaTime countdown.
        timer = this.gameTrack.tempoMap.GetDeltaTimeMS(gameTrack.GetBarTime(), barTime) / 1000.0f;
    }

    void StartTimer(MIDITools.EBarFraction barFraction)
    {
        timer = this.gameTrack.tempoMap.GetFractionMillisecondDuration(gameTrack.GetBarTime(),barFraction) / 1000.0f;
    }

    public void StartTimer(int milliseconds)
    {
        timer = milliseconds / 1000.0f;
    }

    public void StartTimer(float seconds)
    {
        timer = seconds;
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

        // A positive timer is the armed state. StartTimer does not clear triggeredFlag, so after
        // one firing, later StartTimer calls set the timer but nothing is invoked.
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
