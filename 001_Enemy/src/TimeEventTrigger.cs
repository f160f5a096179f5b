/*
 * Fires its UnityEvent when the music time first reaches a bar time, which is converted to
 * milliseconds once the GameTrack is ready. The flag re-arms whenever the music time is back
 * before the trigger, and a track-reset callback also clears it, so seeking back or restarting
 * lets it fire again.
 */
using UnityEngine;
using UnityEngine.Events;

[AddComponentMenu("Scripts/ZenraVik/SceneAnimation/TimeEventTrigger")]
public class TimeEventTrigger : MonoBehaviour
{
    public MIDITools.BarTime triggerTime;
    int triggerTimeMS;

    GameTrack gameTrack;
    public UnityEvent eventsToTrigger;
    bool triggeredFlag;

    bool initialised;

    public void ResetTrigger()
    {
        this.triggeredFlag = false;
    }

    bool Initialise()
    {
        if (this.gameTrack == null)
        {
            this.gameTrack = GameTrack.Get();
        }

        if ((this.gameTrack != null) && (this.gameTrack.IsInitialised))
        {
            this.gameTrack.InstallTrackResetCallback(ResetTrigger);
            this.triggerTimeMS = gameTrack.tempoMap.GetMillisecondTimeFromBarTime(triggerTime);
            this.initialised = true;
        }

        // Runs even when initialisation fails, so the flag stays clear while waiting for the
        // track.
        ResetTrigger();

        return this.initialised;
    }

    void Start()
    {
        Initialise();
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

        // Using >= means a trigger time of 0 fires on the first ready frame.
        if ((this.gameTrack.musicTime >= this.triggerTimeMS) && (this.triggeredFlag == false))
        {
            this.triggeredFlag = true;
            if (this.eventsToTrigger != null)
            {
                this.eventsToTrigger.Invoke();
            }
        }
        else if (this.gameTrack.musicTime < this.triggerTimeMS)
        {
            this.triggeredFlag = false;
        }
    }
}
