/*
 * Flies an enemy unit along a three-point spline into the player over a tempo-derived duration
 * and, if it arrives, destroys the player's ship and the unit. Start adds the spline and marks the
 * unit aggressive. Trigger sizes the timer, anchors the start at the unit's local position, bends
 * the mid point sideways, plays the animation and scream, registers a hazard and takes over
 * positioning. Update re-aims the end point at the player each frame until the timer expires, or
 * completes early if the unit is destroyed or leaves holding. OnGUI draws a threat icon over the
 * unit while the hazard sounds play.
 */
using MIDITools;
using UnityEngine;

namespace Enemy
{
    public class KamikazeAttackAction : BaseAction
    {
        public EBarFraction attackDuration;

        float attackDurationS = 1.0f;
        float attackTimerS = 1.0f;
        MF_Spline thePath;
        /// <summary>
        /// Progress along the spline, from 0 at the start point to 1 at the player.
        /// </summary>
        float attackAmount;
        /// <summary>
        /// Local position captured at trigger time; it is re-added to the parent's current position
        /// each frame so the start point moves with the parent.
        /// </summary>
        Vector3 attackSourcePosition;

        [Tooltip("Name of the animation to trigger when the unit starts their Kamikaze attack!")]
        public string attackAnimation = "Shoot";
        [Tooltip("Damage dealt to player in damage points on laser contact.")]
        [Range(1, 100)]
        public int damageToPlayer = 3;

        public override void Start()
        {
            //Set initial action state
            base.Start();
            //Get the InterpolationPath component...
            thePath = gameObject.AddComponent<MF_Spline>();
            // Three control points: start, bent mid point and player position.
            thePath.CreateFromScratch(3, false);
            // make sure player knows enemy is shooting
            theEnemyUnit.SetAggressive();
        }
        public override void Trigger()
        {
            //Acquire game timing element...
            GameTrack track = GameTrack.Get();
            if (track)
            {
                // Duration is measured from the current bar time rather than a trigger event time.
                attackDurationS = track.tempoMap.GetFractionMillisecondDuration(track.GetBarTime(), attackDuration) / 1000f;
                attackTimerS = attackDurationS;
                attackSourcePosition = transform.localPosition;
                Vector3 startPoint = (transform.parent.position + attackSourcePosition);
                Vector3 endPoint = theEnemyUnit.GetPlayer().GetPlayerPosition();
                //Calculate position offset in sideways direction...
                float xDif = endPoint.x - startPoint.x;
                Vector3 newMidPoint = (endPoint - startPoint);
                float dist = newMidPoint.magnitude;
                Vector3 diff = endPoint - startPoint;
                // The bend is the cross product of the direction and up, scaled by the x gap, the
                // arc setting and the distance. For a horizontal direction with xDif 2, distance
                // 10 and arc amount 0.1 it has length 2; with xDif 0 the path is straight.
                Vector3 offset = Vector3.Cross(diff.normalized, Vector3.up) * xDif * Settings.Get().playerOne.missileArcAmount * dist;
                thePath.SetControlPoint(0, startPoint);
                thePath.SetControlPoint(1, ((endPoint + startPoint) * 0.5f) - offset);
                thePath.SetControlPoint(2, endPoint);
                theEnemyUnit.PlayAnimation(attackAnimation, true);
            }
            Settings _s = Settings.Get();
            if (_s.enemySettings.attackScream != null)
            {
                _s.enemySettings.attackScream.Play();
            }
            base.Trigger();
            // Clears any hazard already registered for this object before registering the attack's
            // own.
            theEnemyUnit.GetPlayer().CancelHazardFrom(this.gameObject, false);
            theEnemyUnit.GetPlayer().TriggerHazard(this.gameObject, true);
            // From here the unit follows the desired positions set in Update.
            theEnemyUnit.IsBeingExternallyDriven = true;
        }

        private void OnGUI()
        {
            GameTrack track = GameTrack.Get();
            if (track != null)
            {
                //Only show GUI if we aren't paused...
                if (IsRunning && !track.IsPaused())
                {
                    //Only show if timer is running, and if there is a hazard incoming GUI overlay present in the settings and running alerts sound (else these would be redundant!)
                    Settings _s = Settings.Get();
                    if (_s && _s.hazardSettings.incomingThreatOverlay != null)
                    {
                        bool bValid = true;
                        // An assigned alert or inform sound that is not playing hides the icon,
                        // while an unassigned sound does not block it; the inform sound is only
                        // checked when the alert sound is unassigned or playing.
                        if (_s.hazardSettings.hazardAlertSound && _s.hazardSettings.hazardAlertSound.isPlaying == false)
                        {
                            bValid = false;
                        }
                        else if (_s.hazardSettings.hazardInformSound && _s.hazardSettings.hazardInformSound.isPlaying == false) //Use informSound as well
                        {
                            bValid = false;
                        }
                        if (bValid)
                        {
                            //Get position of enemy unit...
                            Rect spritePos = new Rect();
                            Vector2 screenPos = ZenraVik.Platform.WorldToScreenForGUI(transform.position);
                            //Use height as size as screensize 'was' 640x480, Aspect ratio driven now...
                            float boxSize = (Screen.height / 10f);
                            spritePos.height = boxSize;
                            spritePos.width = boxSize;
                            spritePos.center = screenPos;
                            GUI.DrawTexture(spritePos, _s.hazardSettings.incomingThreatOverlay);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Reached when the attack timer runs out with the unit still holding: the ship and then
        /// the unit are destroyed.
        /// </summary>
        public void PlayerDestroyed()
        {
            theEnemyUnit.GetPlayer().ShipDestroyed();
            actionState = ActionState.completedAction;
            theEnemyUnit.Destroyed(theEnemyUnit.GetComponent<Target>());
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
                Settings _s = Settings.Get();
                //Check if running and we don't have a destruty status, or aren't running
                if (!theEnemyUnit.IsDestroyed() && theEnemyUnit.Phase == MovementPhase.holding && !theEnemyUnit.IsDestroyedButPerformingAction())
                {
                    attackTimerS -= Time.deltaTime;
                    attackAmount = 1;
                    Vector3 endPoint = theEnemyUnit.GetPlayer().GetPlayerPosition();
                    // The end point tracks the player every frame, so the dive homes in.
                    thePath.SetControlPoint(2, endPoint);
                    if (attackTimerS > 0)
                    {
                        //Get position of start and end of swoop...
                        attackAmount = Mathf.Clamp01(1.0f - attackTimerS / attackDurationS);
                        Vector3 startPoint = transform.parent.position + attackSourcePosition;
                        //Calculate position offset in sideways direction...
                        float xDif = endPoint.x - startPoint.x;
                        Vector3 diff = endPoint - startPoint;
                        float dist = diff.magnitude;
                        Vector3 offset = Vector3.Cross((endPoint - startPoint).normalized, Vector3.up) * xDif * Settings.Get().playerOne.missileArcAmount * dist;
                        thePath.SetControlPoint(0, startPoint);
                        thePath.SetControlPoint(1, ((endPoint + startPoint) * 0.5f) - offset);
                        // The spline gives a world position, so the parent position is subtracted
                        // to get the local target.
                        theEnemyUnit.SetDesiredLocalPosition(thePath.GetPosition(attackAmount) - transform.parent.position);
                        theEnemyUnit.SetDesiredLocalRotation(thePath.GetOrientation(attackAmount));
                    }
                    else
                    {
                        PlayerDestroyed();
                    }
                }
                else
                {
                    // Leaving the dive early completes the action without harming the player.
                    actionState = ActionState.completedAction;
                    //Stop the attack scream when destroyed...
                    if (_s.enemySettings.attackScream && _s.enemySettings.attackScream.isPlaying)
                    {
                        _s.enemySettings.attackScream.Stop();
                    }
                    return;
                }
            }
        }
    }
}
