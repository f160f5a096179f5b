/*
 * Moves an Enemy.Spline object along its spline between two bar times. The first time the base
 * spline is initialised and GameTrack is ready, both bar times are converted to milliseconds once.
 * After that, each frame uses the music time's fraction of that span as the spline parameter for
 * position and rotation, and outside the span the transform is left where it was.
 */
using UnityEngine;

public class SplineFollowInTime : Enemy.Spline
{
    public MIDITools.BarTime startTime;
    public MIDITools.BarTime endTime;

    int startTimeMS;
    int endTimeMS;

    bool timesSet = false;

    // Object that moves from start to end positions of a spline within a timeframe.

    // Update is called once per frame
    public void Update()
    {
        base.Update();

        GameTrack gameTrack = GameTrack.Get();
        if (initialised && (gameTrack != null) && gameTrack.IsInitialised)
        {
            if (timesSet == false)
            {
                this.startTimeMS = gameTrack.tempoMap.GetMillisecondTimeFromBarTime(this.startTime);
                this.endTimeMS = gameTrack.tempoMap.GetMillisecondTimeFromBarTime(this.endTime);
                timesSet = true;
            }
            if (timesSet == true)
            {
                int currentTimeMS = gameTrack.musicTime;
                int timesinceStartMS = currentTimeMS - this.startTimeMS;
                int timeDeltaMS = this.endTimeMS - this.startTimeMS;

                // The comparisons are strict, so nothing is set exactly at the start or end.
                // Example: start 2000, end 6000 and music 3000 give a tween of 0.25.
                if ((timesinceStartMS > 0) && (timesinceStartMS < timeDeltaMS))
                {
                    float tween = (float)timesinceStartMS / (float)timeDeltaMS;
                    Vector3 position = Vector3.zero;
                    Quaternion orientation = Quaternion.identity;
                    base.GetPositionAndOrientation(tween, ref position, ref orientation);
                    this.transform.position = position;
                    this.transform.rotation = orientation;
                }
            }
        }
    }
}
