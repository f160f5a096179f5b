/*
 * Plays a unit's death fall. Trigger captures the unit's position and hands it external driving.
 * Update then eases it from that start onto a death route over fallDuration, advances along the
 * route to its end over the unit's remaining time till exit, bounces it off the floor and tumbles
 * it faster at each ground contact. Each frame it re-flags the unit as destroyed-but-acting. When
 * the delay timer expires it spawns the optional explosion and destroys the unit. Start
 * instantiates the route and the impact effect once.
 */
using UnityEngine;

namespace Enemy
{
    public class SwanDiveAction : BaseAction
    {
        float delayDurationS = 5.0f;
        float delayTimerS = 1.0f;
        public float fallDuration = 1.0f;
        public float bounceAmplitude = 4.0f;
        public float bounceFrequency = 2.0f;
        public float tumbleSpeed = 1.0f;
        public float tumbleAcceleration = 1.0f;
        public Object finaleExplosion;
        /// <summary>
        /// Counts down to zero; the fall blend is complete when it reaches zero.
        /// </summary>
        float fallTime;
        public BasePath deathRoutePrefab;
        BasePath deathRoute;
        Vector3 swanDiveLocalPositionStart;
        /// <summary>
        /// Route fraction nearest the start position; progress begins here rather than at zero.
        /// </summary>
        float deathTF;
        /// <summary>
        /// Rate at which the tumble angle accumulates, raised at ground contacts and capped at 4.
        /// </summary>
        float currentTumbleAmount;
        /// <summary>
        /// One-second cooldown so the tumble rate is raised at most once per second of contact.
        /// </summary>
        float tumbleAccelerationTimer;
        float generalTimer;

        public ParticleSystem floorImpactEffect;
        ParticleSystem floorImpact;
        /// <summary>
        /// Bounce phase captured at the end of the fall.
        /// </summary>
        float firstGroundContactTime;

        public override void Trigger()
        {
            // DurationTillExit is in milliseconds, so 3000 gives a 3 s dive.
            delayDurationS = ((theEnemyUnit.DurationTillExit / 1000f));
            delayTimerS = delayDurationS;
            swanDiveLocalPositionStart = theEnemyUnit.transform.localPosition;
            theEnemyUnit.IsBeingExternallyDriven = true;
            fallTime = fallDuration;
            deathTF = deathRoute.GetFractionAtClosestPointEx(theEnemyUnit.transform.parent.position + swanDiveLocalPositionStart);
            generalTimer = 0;
            currentTumbleAmount = 0;
            firstGroundContactTime = 0;
            base.Trigger();
        }

        public override void Start()
        {
            base.Start();
            if (deathRoutePrefab != null)
            {
                deathRoute = Object.Instantiate<BasePath>(deathRoutePrefab);
                // Reset to the origin with no rotation.
                deathRoute.transform.position = Vector3.zero;
                deathRoute.transform.rotation = Quaternion.identity;
            }
            else
            {
                Debug.LogError("The deathRoutePrefab is null!");
            }
            if (floorImpactEffect)
            {
                floorImpact = Object.Instantiate<ParticleSystem>(floorImpactEffect);
            }
        }

        public override void Update()
        {
            base.Update();
            GameTrack track = GameTrack.Get();
            if (track && track.IsPaused())
            {
                return;
            }
            if (IsRunning)
            {
                if (theEnemyUnit.IsDestroyed())
                {
                    actionState = ActionState.completedAction;
                    return;
                }
                // Reasserted every frame so the unit stays alive until the dive ends.
                theEnemyUnit.SetDestroyedButPerformingAction();
                // The tumble angle grows with elapsed time times the current tumble rate.
                generalTimer += Time.deltaTime * currentTumbleAmount;
                tumbleAccelerationTimer = Mathf.Max(0, tumbleAccelerationTimer - Time.deltaTime);
                delayTimerS -= Time.deltaTime;
                fallTime = Mathf.Max(0, fallTime - Time.deltaTime);
                if (delayTimerS > 0)
                {
                    //Get local start...
                    Vector3 localStart = theEnemyUnit.transform.parent.position + swanDiveLocalPositionStart;
                    //Get location to fly towards
                    float xMove = 1.0f - deathTF;
                    // Progress runs linearly from deathTF to 1. For example, deathTF 0.4 with half
                    // the delay gone gives 0.4 + 0.6 * 0.5 = 0.7.
                    float tf = deathTF + xMove * (1 - delayTimerS / delayDurationS);
                    //Lerp to tf...
                    if (deathRoute)
                    {
                        //Fall amount...
                        float fallAmount = 1.0f - (fallTime / fallDuration);
                        //Floor height...
                        float floorBounce = (delayTimerS * bounceFrequency * track.tempoMap.GetBarDurationAtTimeMS(track.musicTime)) / 1000f;
                        //Current bounce height...
                        float bounceHeight = 0;
                        //Check if reset required on bounce cycle...
                        if (fallTime > 0)
                        {
                            // While falling, this phase tracks floorBounce, so the sine starts
                            // from 0 when the fall ends and the first bounce begins at floor
                            // level.
                            firstGroundContactTime = (delayTimerS * bounceFrequency * track.tempoMap.GetBarDurationAtTimeMS(track.musicTime)) / 1000f;
                        }
                        else
                        {
                            // Height is capped by both the amplitude and the seconds left, so
                            // bounces die out at the end. For example, amplitude 4 with 2 s left
                            // caps at 2.
                            bounceHeight = Mathf.Min(bounceAmplitude, delayTimerS) * Mathf.Abs(Mathf.Sin(floorBounce - firstGroundContactTime));
                        }
                        //Calculate redirected position due to floor height...
                        Vector3 pos = deathRoute.GetPositionEx(tf);
                        // SmoothStep eases the move out of the start position onto the bounced
                        // route point.
                        theEnemyUnit.transform.position = Vector3.Lerp(localStart, pos + Vector3.up * bounceHeight, Mathf.SmoothStep(0, 1, fallAmount));
                        //Check for ground contact... - 1 frame exact contact looks awful...
                        if (bounceHeight < 0.5f && fallAmount > 0.99f)
                        {
                            // Contact counts within 0.5 of the floor once the fall is nearly done,
                            // which spans several frames. The effect sits half a unit below the
                            // route point.
                            if (floorImpact != null)
                            {
                                floorImpact.gameObject.SetActive(true);
                                floorImpact.Play();
                                floorImpact.transform.position = pos - Vector3.up * 0.5f;
                            }
                            if (tumbleAccelerationTimer <= 0)
                            {
                                // With acceleration 1, repeated contacts raise the rate 1, 2, 3, 4
                                // and then stop.
                                tumbleAccelerationTimer = 1;

                                currentTumbleAmount = Mathf.Min(4, currentTumbleAmount + tumbleAcceleration);
                            }
                        }
                        else
                        {
                            if (floorImpact != null)
                            {
                                floorImpact.Stop();
                            }
                        }
                    }
                    else
                    {
                        // Without a route the unit simply stays at its start position.
                        theEnemyUnit.transform.position = localStart;
                    }
                    //Rotate because we are cool!
                    Quaternion rot = Quaternion.Euler(360.0f * tumbleSpeed * generalTimer, 0, 0);
                    // For example, tumbleSpeed 1 and generalTimer 0.5 give 180 degrees about x.
                    theEnemyUnit.transform.localRotation = rot;
                }
                else
                {
                    actionState = ActionState.completedAction;

                    if (finaleExplosion != null)
                    {
                        //Place explosion...
                        Debug.Log("EXPLOSION");
                        GameObject go = (GameObject)GameObject.Instantiate(finaleExplosion);
                        // The spawned explosion is destroyed after 3 seconds.
                        Destroy(go, 3);
                        go.transform.position = theEnemyUnit.transform.position;
                    }

                    // The unit is only destroyed once the full delay has run.
                    theEnemyUnit.Destroyed(theEnemyUnit.GetComponent<Target>());
                }
            }
        }
    }
}
