/*
 * Spreads a wave's units evenly around the holding path and makes them bob in place, applying the
 * intro and outro paths as offsets from each unit's own holding slot. After base.Update it
 * optionally snaps the wave object to the camera track each frame. For every unit not driven
 * externally, it computes the slot from the unit's index, a sine wobble and
 * unitStartOffsetFraction, then builds a position and rotation for the unit's phase. These are
 * passed on unless the unit is destroyed but still performing an action. While the wave is
 * inactive, started units that are not destroyed are marked missed.
 */
using UnityEngine;
using MIDITools;


namespace Enemy
{
    public class Loiter : Enemy.BaseMovement
    {
        /// <summary>
        /// Sets the size of both the wobble along the path and the extra 3D bob; a value of 0 or
        /// below turns both off.
        /// </summary>
        public float idleMovementAmount = 0.1f;



        void Update()
        {

            base.Update();
            if (IsInitialised == false) return;

            if (IsActive)
            {
                if (pathMode == SplineType.followCameraPath)
                {
                    transform.rotation = gameTrack.GetCurrentOrientation();
                    transform.position = gameTrack.GetCurrentPosition();
                }


                // Perform the compute step for each unit in the conga...

                foreach (var unit in units)
                {
                    if (unit.IsBeingExternallyDriven == false)
                    {
                        float phaseFraction;
                        MovementPhase phase = GetMovementPhase(unit.UnitIndex, out phaseFraction);

                        // Evenly spaced slot: with 4 assignments, index 1 and an offset of 0.1,
                        // the slot is 0.25 + 0.1 = 0.35 before the wobble is added.
                        float indexFrac = ((float)unit.UnitIndex / (float)unitAssignments.Length);
                        indexFrac += unitStartOffsetFraction;

                        // Beat duration in seconds from the tempo map at the current music time;
                        // it scales the wobble's phase against real time.
                        float bpm = gameTrack.tempoMap.GetBeatDurationAtTimeMS(gameTrack.musicTime) / 1000.0f;
                        float now = Time.realtimeSinceStartup * Mathf.PI * bpm;

                        if (idleMovementAmount > 0.0f)
                        {
                            indexFrac += idleMovementAmount * Mathf.Sin(now);
                        }

                        // Wrapping keeps the slot in 0–1 after the offset or wobble pushes it past
                        // either end.
                        indexFrac = Mathf.Repeat(indexFrac, 1.0f);

                        Vector3 holdPosition = holdingPathInstance.GetPositionEx(indexFrac);
                        if (idleMovementAmount > 0.0f)
                        {
                            // Adds a bob on x, y and z at 2×, 3× and 1× the same phase, with half
                            // the amount.
                            holdPosition += new Vector3(Mathf.Cos(2.0f * now), Mathf.Sin(3.0f * now), Mathf.Sin(now)) * idleMovementAmount * 0.5f;
                        }

                        Vector3 localPos = Vector3.zero;
                        Quaternion rotation = Quaternion.identity;

                        unit.Phase = phase;

                        switch (phase)
                        {
                            case (MovementPhase.intro):
                                {
                                    Vector3 introEndPosition = introPathInstance.GetPositionEx(1.0f);
                                    Vector3 bottomGap = introPathInstance.GetPositionEx(phaseFraction) - introEndPosition;


                                    // The intro's offset from its own end is added to the slot, so
                                    // each unit's intro finishes exactly on its holding position.
                                    localPos = holdPosition + bottomGap;
                                    rotation = introPathInstance.GetOrientationEx(phaseFraction);

                                    unit.SetVulnerable();
                                    unit.DurationTillExit = (int)((1.0f - phaseFraction) * introDurationMS) + holdingDurationMS;
                                }
                                break;
                            case (MovementPhase.holding):
                                {
                                    // Position comes from the slot, not from phaseFraction;
                                    // phaseFraction only drives the path orientation and
                                    // DurationTillExit here.
                                    localPos = holdPosition;

                                    if (unit.rotateToFacePlayer)
                                    {
                                        // This resolves to local −Z, the same facing Conga uses,
                                        // eased 10% of the way each frame.
                                        Vector3 tempDir = -(Quaternion.Inverse(transform.rotation) * transform.forward);

                                        rotation = (Quaternion.Slerp(unit.gameObject.transform.localRotation, Quaternion.LookRotation(tempDir, Vector3.up), .1f));
                                    }
                                    else
                                        rotation = holdingPathInstance.GetOrientationEx(phaseFraction);

                                    unit.SetVulnerable();
                                    unit.DurationTillExit = (int)((1.0f - phaseFraction) * holdingDurationMS);
                                }
                                break;
                            case (MovementPhase.outro):
                                {
                                    Vector3 outroStartPosition = outroPathInstance.GetPositionEx(0.0f);

                                    Vector3 topGap = outroPathInstance.GetPositionEx(phaseFraction) - outroStartPosition;

                                    // The outro's offset from its own start is added to the slot,
                                    // so each unit leaves from the place where it held.
                                    localPos = holdPosition + topGap;

                                    if (unit.rotateToFacePlayer)
                                    {
                                        rotation = (Quaternion.Slerp(unit.gameObject.transform.localRotation, outroPathInstance.GetOrientationEx(phaseFraction), .1f));
                                    }
                                    else
                                        rotation = outroPathInstance.GetOrientationEx(phaseFraction);


                                    unit.SetVulnerable();
                                    unit.DurationTillExit = (0);

                                    if ((phaseFraction > 0.99f) && (unit.IsDestroyed() == false))
                                    {
                                        unit.Missed();
                                    }
                                }
                                break;

                            case (MovementPhase.completed):
                                {
                                    localPos = new Vector3(0.0f, 0.0f, -10000.0f);
                                    unit.Missed();
                                }
                                break;

                            default:
                                {
                                    localPos = new Vector3(0.0f, 0.0f, -10000.0f);
                                }
                                break;

                        }
                        if (unit.IsDestroyedButPerformingAction())
                        {
                            // The unit is being controlled by another script for destroyed movement...
                        }
                        else
                        {
                            unit.SetDesiredLocalPosition(localPos);
                            unit.SetDesiredLocalRotation(rotation);
                        }
                    }
                }

            }
            else // Check if any units are left on the path
            {
                // Keep track of units which are outside the active range at the end of the song - these could have also been destroyed by the player... 
                foreach (var unit in units)
                {
                    // Units still in not_yet_active are left alone.
                    if ((unit.IsDestroyed() == false) && (unit.Phase != MovementPhase.not_yet_active))
                    {
                        unit.Missed();
                    }
                }
            }
        }

    }
}
