/*
 * Runs one boss phase in which the player paints targets onto the boss by aiming the reticle,
 * inside a music-time window starting at the MIDI trigger time. On each paintableFrequency tick,
 * the beat callback only raises a flag, and Update then raycasts the reticle against the zone
 * colliders and places one of eight pooled Target objects at the hit point. Destroying a target
 * damages the boss, raises a score event, runs the zone action and flashes the model. Targets that
 * are destroyed, missed or below ground go back to the pool. Initialise is retried each frame
 * until the boss and the game track are ready.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

using ZenraVik;
using MIDITools;

public class PaintableBossPhase : MonoBehaviour {

    /// <summary>
    /// Found in Initialise by walking up the parents, starting at the parent, so a PaintableBoss on
    /// this object itself is never used.
    /// </summary>
    PaintableBoss theBoss;

    [HideInInspector]
    public MIDITrigger eventTrigger;

    /// <summary>
    /// Length of the active window after the trigger time, in bar time; the default is two bars.
    /// </summary>
    public BarTime duration = new BarTime(2, 0, 0f);
    /// <summary>
    /// Beat subdivision at which a placement is attempted; each tick places at most one target.
    /// </summary>
    public EBarFraction paintableFrequency = EBarFraction.sixteenth;
    public EBarFraction targetLockingGranularity = EBarFraction.sixteenth;
    public EBarFraction targetExplosionGranularity = EBarFraction.quarter;
    public GameObject objectToFlash;
    public float flashDuration = 0.2f;

    [Tooltip("Height value (Y) of ground during this encounter")]
    public float groundHeight;   // Height value (Y) of ground during this encounter

    public Animator animator;


    bool callbacksInstalled;
    /// <summary>
    /// Window bounds in milliseconds of music time; both stay 0 when no MIDITrigger is found, which
    /// makes InActiveWindow always false.
    /// </summary>
    int activateTimeMS, deactivateTimeMS;
    GameTrack gameTrack;

    // Zones behaviour
    public UnityEvent[] zoneActions;

    /// <summary>
    /// Pairs a boss collider with a zone index; Process copies zoneNumber into the placed target's
    /// ZoneAssigned, and Damaged uses it to pick the entry in zoneActions.
    /// </summary>
    [System.Serializable]
    public struct BossGeometry
    {
        public Collider bossColliders;
        public int zoneNumber;
    };

    public BossGeometry[] bossZoneMap;

    public Material flashMaterial;
    public ExplosionManager explosionManager;

    /// <summary>
    /// Fixed pool of eight targets; after initialisation each one is in either
    /// availableTargetObjects or assignedTargetObjects, and Process and ReturnUsedToAvailable move
    /// them between the two lists.
    /// </summary>
    GameObject[] targetObjectArray;
    List<GameObject> availableTargetObjects;
    List<GameObject> assignedTargetObjects;

    /// <summary>
    /// Half-open interval: with bounds 4000 and 8000, 7999 ms is inside the window and 8000 ms is
    /// not.
    /// </summary>
    public bool InActiveWindow()
    {
        return ( ( gameTrack.musicTime >= activateTimeMS ) && ( gameTrack.musicTime < deactivateTimeMS ) );
    }

    /// <summary>
    /// Set by the beat callback and cleared in Update after Process runs, so placement happens in
    /// Update rather than inside the callback.
    /// </summary>
    bool flagProcess;

    bool initialised;

    public bool IsInitialised { get { return initialised; } }

    /// <summary>
    /// Returns false, without setting initialised, while the boss is missing or not yet initialised
    /// or the game track is not ready, and Update calls it again next frame. A missing boss
    /// therefore logs an error every frame.
    /// </summary>
    bool Initialise()
    {
        // Find our boss...
        Transform parent = transform;
        while ( parent != null && theBoss == null )
        {
            parent = parent.transform.parent;
            if ( parent != null )
                theBoss = parent.GetComponent<PaintableBoss>();
        }

        if ( theBoss == null )
        {
            Debug.LogError( "There's no PaintableBoss in the parent hierarchy for " + this.name );
            return false;
        }

        if ( theBoss.IsInitialised == false )
            return false;


        gameTrack = GameTrack.Get();

        if ( gameTrack && gameTrack.IsInitialised )
        {

            if ( eventTrigger == null )
                eventTrigger = GetComponent<MIDITrigger>();

            if ( eventTrigger )
            {
                activateTimeMS = gameTrack.tempoMap.GetMillisecondTimeFromBarTime( eventTrigger.eventTriggerTime );
                // The window end adds duration in bar time before converting to milliseconds, so
                // the tempo map is applied to both bounds.
                deactivateTimeMS = gameTrack.tempoMap.GetMillisecondTimeFromBarTime( gameTrack.tempoMap.AddBarTimeToBarTime( eventTrigger.eventTriggerTime, duration ) );
            }
            else
            {
                Debug.Log( "There's no MIDI Trigger specifying the trigger time! (" + this.name + ")" );
            }
                

            // Pool targets are parented here and left inactive until EnableCallbacks turns them
            // on.
            targetObjectArray = new GameObject[8];

            for ( int i = 0; i < targetObjectArray.Length; i++ )
            {
                targetObjectArray[i] = new GameObject();

                targetObjectArray[i].name = "Paintable target " + (i + 1) + " from " + this.name;
            }


            foreach ( GameObject target in targetObjectArray )
            {
                target.transform.parent = transform;

                Target targetComp = target.AddComponent<Target>();
                targetComp.thePlayer = theBoss.thePlayer;
                targetComp.designationTolerance = 128;
                targetComp.SetState( Target.TargetState.inactive );
                targetComp.shieldHitLevels = new int[0];
                targetComp.lockingGranularity = targetLockingGranularity;
                targetComp.explosionGranularity = targetExplosionGranularity;

                target.SetActive( false );
            }

            availableTargetObjects = new List<GameObject>();
            foreach ( GameObject obj in targetObjectArray )
                availableTargetObjects.Add( obj );

            assignedTargetObjects = new List<GameObject>();

            // Set only on the game-track branch, so the pool is built once and later calls return
            // early through Update's check.
            initialised = true;
        }

        return initialised;
    }


    void Start()
    {
        Initialise();
	}


    void Hit( Target target )
    {

    }


    /// <summary>
    /// Runs when a placed target is destroyed by the player; pool targets are subscribed to it only
    /// while they are assigned.
    /// </summary>
    void Damaged( Target target )
    {
        theBoss.ReduceHealth( theBoss.perShotDamage );

        // The imperfect base score is the default, and the perfect one is used only when the last
        // shot on the target was perfect.
        int shotScore = Settings.GetBaseScoreImperfect();
        if ( target && target.LastShotPerfect )
            shotScore = Settings.GetBaseScorePerfect();

        // After the hit event, the zone action runs only when ZoneAssigned is within zoneActions;
        // with three actions, zone 3 is skipped.
        theBoss.TriggerHitEvent( shotScore );

        // Zone related actions
        if ( zoneActions != null && zoneActions.Length > target.ZoneAssigned )
            zoneActions[target.ZoneAssigned].Invoke();



        // Explosions
        if ( explosionManager )
            explosionManager.CreateExplosion( target.GetPosition(), new Vector3( 0, 0, 0 ) );

        // Flash the boss's parent object
        if ( target && target.transform.parent != null )
            FlashModel.FlashObject( target.transform.parent.gameObject, flashDuration, flashMaterial );

        // Flashed in addition to the collider object that the target was attached to in Process.
        if ( objectToFlash )
            FlashModel.FlashObject( objectToFlash, flashDuration, flashMaterial );
    }


    /// <summary>
    /// Walks backwards because entries are removed from assignedTargetObjects inside the loop. A
    /// target is recycled when it is destroyed, missed, or has fallen below groundHeight, and only
    /// the fall case notifies the player of its removal.
    /// </summary>
    void ReturnUsedToAvailable()
    {
        for ( int i = assignedTargetObjects.Count - 1; i >= 0; i-- )
        {
            GameObject obj = assignedTargetObjects[i];

            Target target = obj.GetComponent<Target>();

            if ( target != null )
            {
                if ( target.State == Target.TargetState.destroyed || target.State == Target.TargetState.missed ||
                    target.transform.position.y < groundHeight )
                {

                    if ( target.transform.position.y < groundHeight )
                        target.thePlayer.TargetRemoved( target );

                    obj.transform.parent = transform;
                    target.Reset();
                    // Unsubscribing both handlers matters because Process subscribes them again on
                    // reuse; without it, Damaged would fire once for every earlier assignment.
                    target.HitByPlayerEvents -= Hit;
                    target.DestroyedByPlayerEvents -= Damaged;
                    target.SetState( Target.TargetState.inactive );
                    assignedTargetObjects.Remove( obj );
                    availableTargetObjects.Add( obj );
                }
            }
            else
            {
                Debug.LogError( "WARNING... No Target component on " + this.name );
            }
        }
    }


    /// <summary>
    /// Runs every frame after initialisation, forcing pooled targets back to inactive so a hit on
    /// one has no effect.
    /// </summary>
    void ProtectUnassignedTargets()
    {
        // Those that aren't being used set always to inactive - so that they won't do anything if hit
        foreach ( GameObject obj in availableTargetObjects )
        {
            Target target = obj.GetComponent<Target>();

            if ( target != null )
            {
                target.SetState( Target.TargetState.inactive );
            }
            else
            {
                Debug.LogError( "WARNING... No Target component on " + this.name );
            }
        }
    }


    /// <summary>
    /// Each frame, aims incoming missiles at the target's own current position, so the shot ends
    /// inside the collider, and reapplies the arc and trail overrides.
    /// </summary>
    void UpdateVictimPositions()
    {
        // Update all active targets so they point to a correct 'victim' position
        foreach ( GameObject obj in assignedTargetObjects )
        {
            Target target = obj.GetComponent<Target>();

            if ( target != null )
            {
                // Shot is going to stick in the collider....
                target.SetVictimPosition( Vector3.zero, target.transform.position );    // Missile hides inside the box

                target.OverrideMissileArc( -0.02f );
                target.OverrideMissileTrailWidth( 0.1f );
            }
            else
            {
                Debug.LogError( "WARNING... No Target component on " + this.name );
            }
        }
    }


    /// <summary>
    /// Does nothing while the reticle is hidden or the pool is empty. The first zone collider in
    /// bossZoneMap order that the ray hits within 1000 units receives the next pooled target.
    /// </summary>
    void Process()
    {
        if (theBoss.thePlayer.IsReticleVisible() == false)
            return;

        if ( availableTargetObjects.Count > 0 )
        {
            Vector3 reticlePosition = theBoss.thePlayer.GetReticlePosition();

            // Converts screen pixels to render resolution: with a 1920-wide screen and a 1280-wide
            // render, x = 960 becomes 640.
            reticlePosition.x = reticlePosition.x * ( (float)Platform.RenderWidth / (float)Screen.width );
            reticlePosition.y = reticlePosition.y * ( (float)Platform.RenderHeight / (float)Screen.height );
            reticlePosition.z = 1;

            Ray reticleRay = Platform.SceneCamera.ScreenPointToRay( reticlePosition );
            RaycastHit hit = new RaycastHit();

            for ( int i = 0; i < bossZoneMap.Length; i++ )
            {
                Collider target = bossZoneMap[i].bossColliders;

                if ( target && target.Raycast( reticleRay, out hit, 1000 ) )
                {
                    // Add an object
                    GameObject obj = availableTargetObjects[0];
                    availableTargetObjects.RemoveAt( 0 );
                    assignedTargetObjects.Add( obj );

                    obj.transform.parent = target.transform;
                    obj.transform.localRotation = Quaternion.identity;
                    // Set after parenting, so the world-space hit point is kept, while local
                    // rotation and scale are reset relative to the collider.
                    obj.transform.position = hit.point;
                    obj.transform.localScale = Vector3.one;

                    Target targetComponent = obj.GetComponent<Target>();

                    if ( targetComponent != null )
                    {
                        targetComponent.SetState( Target.TargetState.vulnerable );
                        targetComponent.ZoneAssigned = bossZoneMap[i].zoneNumber;
                        targetComponent.DestroyedByPlayerEvents += Damaged;
                        targetComponent.HitByPlayerEvents += Hit;
                    }
                    else
                    {
                        Debug.LogError( "No target on object " + this.name );
                    }

                    // Only one target is placed per tick.
                    break;      // Out of the boss geometry zones loop
                }
            }
        }
    }


    void OnBeatCallbackEx()
    {
        flagProcess = true;
    }


    void EnableCallbacks()
    {
        // Activates all eight targets, including pooled ones; ProtectUnassignedTargets keeps those
        // inactive.
        GameTrack.InstallEventHandler( paintableFrequency, OnBeatCallbackEx );

        if ( targetObjectArray != null )
        {
            foreach ( GameObject obj in targetObjectArray )
                obj.SetActive( true );
        }

        callbacksInstalled = true;
    }


    /// <summary>
    /// Also runs from OnDisable, even when the callbacks were never installed. It resets and hides
    /// every target.
    /// </summary>
    void DisableCallbacks()
    {
        GameTrack.UninstallEventHandler( paintableFrequency, OnBeatCallbackEx );

        if ( targetObjectArray != null )
        {
            foreach ( GameObject obj in targetObjectArray )
            {
                if ( obj != null )
                {
                    Target target = obj.GetComponent<Target>();

                    if ( target )
                        target.Reset();

                    obj.SetActive( false );
                }
            }
        }

        callbacksInstalled = false;
    }


    void OnDisable()
    {
        DisableCallbacks();
    }


    /// <summary>
    /// Order each frame: initialise, run any pending placement, protect the pool, then handle the
    /// window. Inside the window, callbacks are installed once and targets are recycled and
    /// re-aimed; outside it, callbacks are removed once.
    /// </summary>
    void Update()
    {
        if ( !initialised && !Initialise() ) 
            return;

        if ( flagProcess )
        {
            Process();
            flagProcess = false;
        }

        ProtectUnassignedTargets();

        if ( InActiveWindow() )
        {
            // The flag prevents the beat handler from being installed more than once while the
            // window is open.
            if ( callbacksInstalled == false )
            {
                // Make sure we've initialised the game track engine, if we try to tap the callback when this engine is still being set-up we'll get errors
                GameTrack gameTrack = GameTrack.Get();
                if ( gameTrack && gameTrack.IsInitialised )
                {
                    EnableCallbacks();
                }
            }

            ReturnUsedToAvailable();
            UpdateVictimPositions();
        }
        else
        {
            if ( callbacksInstalled )
                DisableCallbacks();
        }
    }
}
