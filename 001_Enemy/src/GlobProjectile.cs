/*
 * Drives one thrown enemy projectile through timed phases: it is launched, holds, attacks along a
 * spline towards the player, and then either hits or flies off and is disabled. SetThePlayer must
 * run before Launch, which sets the phase timers and subscribes to the Target's destroyed event,
 * and Start builds the spline, trail and buffer that Update needs. Each Update counts down
 * movementTimerS and switches phase when it runs out. It then repositions the projectile and
 * records trail samples in a 20-slot ring buffer. DestroyedNoExplosion unsubscribes, deactivates
 * and resets, so the same object can be launched again.
 */
using UnityEngine;

[System.Serializable]
public class GlobProjectile : MonoBehaviour
{
    /// <summary>
    /// Size of the trail ring buffer and the number of LineRenderer points; the buffer indexing
    /// below wraps with this modulus.
    /// </summary>
    private const int maxTrailRecordings = 20;
    public ExplosionManager explosionManager;
    /// <summary>
    /// Fraction of the remaining gap to the player closed each frame. At 0.03 the aim point moves
    /// 3% of the way per frame, so it lags behind a moving ship.
    /// </summary>
    public float trackingSpeed = 0.03f;
    /// <summary>
    /// Hit radius as a fraction of screen height. At 0.3 on a 1080-pixel screen a hit is anything
    /// within 324 pixels on screen.
    /// </summary>
    public float rangeTolerance = 0.3f;
    [Tooltip("Damage dealt to player in damage points on laser contact.")]
    [Range(1.0f, 100.0f)]
    public int damageToPlayer = 3;

    /// <summary>
    /// Current stage of the state machine: launching, buildUp, attack, then either destroyed or
    /// missed.
    /// </summary>
    GlobProjectilePhase phase;
    Target target;
    private PlayerMovement thePlayer;
    float movementTimerS;
    float launchDurationS;
    float buildUpDurationS;
    float attackDurationS;
    /// <summary>
    /// Number of valid samples in trailPositions, capped at maxTrailRecordings; the trail line is
    /// only refreshed once this is full.
    /// </summary>
    private int currentTrailPositionCount;
    /// <summary>
    /// Next slot to write; the newest sample is always one slot behind it, modulo the buffer size.
    /// </summary>
    private int currentTrailPositionMarker;
    Vector3[] trailPositions;
    Vector3 launchPoint;
    Vector3 holdingPosition;
    Vector3 throwVector;
    MF_Spline thePath;
    LineRenderer theTrail;
    /// <summary>
    /// Player position relative to the parent's position, used as the spline's last control point
    /// so the path ends near the ship.
    /// </summary>
    Vector3 nominatedShipPositionLocal;
    // DEBUG
    public bool debugTrail = false;

    /// <summary>
    /// Ring-buffer append: writes at the marker, then advances it with wraparound. After 22 adds
    /// the marker is 2 and the count stays at 20, so the two oldest samples have been overwritten.
    /// </summary>
    void AddTrailPosition(Vector3 position)
    {
        trailPositions[currentTrailPositionMarker] = position;
        currentTrailPositionMarker = (currentTrailPositionMarker + 1) % (maxTrailRecordings);
        currentTrailPositionCount = Mathf.Clamp(currentTrailPositionCount + 1, 0, maxTrailRecordings);
    }

      
    // Called at the time of generation
    public void Launch(Vector3 launchPos, Vector3 throwVelocity, Vector3 holdAt, int durationMS,
        int buildUpDurationMS, int attackDurationMS)
    {
        // Launch adds this handler every time, so DestroyedNoExplosion removes it to keep it from
        // being added twice on reuse.
        target.DestroyedByPlayerEvents += new Target.DestroyedByPlayerDelegate(Destroyed);
        launchPoint = launchPos;
        holdingPosition = holdAt;
        throwVector = throwVelocity;
        // Converts milliseconds to seconds and adds 0.001, so a zero duration still gives a
        // positive timer. For example, 1500 ms becomes 1.501 s; 0 ms becomes 0.001 s, which the
        // path code treats as instant.
        launchDurationS = 0.001f + durationMS / 1000.0f;
        buildUpDurationS = 0.001f + buildUpDurationMS / 1000.0f;
        attackDurationS = 0.001f + attackDurationMS / 1000.0f;
        // The timer starts with the launch duration; Update moves to the next phase when it passes
        // zero.
        movementTimerS = launchDurationS;
        phase = GlobProjectilePhase.launching;
        // The ship moves by provess of the parent object moving. Therefore compensate 
        // so we are tracking the player position in local space of this object's parent.
        nominatedShipPositionLocal = thePlayer.GetPlayerPosition() - transform.parent.position;
        transform.localPosition = launchPoint;
        target.Reset();
    }

    public bool IsDestroyed()
    {
        return (target.State == Target.TargetState.destroyed);
    }

    /// <summary>
    /// Removes the projectile without an explosion and leaves it ready for another Launch call.
    /// </summary>
    public void DestroyedNoExplosion()
    {
        target.DestroyedByPlayerEvents -= Destroyed;
        gameObject.SetActive(false);
        phase = GlobProjectilePhase.destroyed;
        // Reset trail
        currentTrailPositionCount = 0;
        // Resetting the count means a relaunched projectile redraws its trail only after 20 new
        // samples, not with stale ones.
        currentTrailPositionMarker = 0;
        transform.localPosition = Vector3.zero; // Move projectile to the center of the parent to avoid confusion
        // Destroyed calls this method first and then cancels the hazard raised when the attack
        // began.
        thePlayer.TargetRemoved(target);
    }

    // Called when the laser is shot and explodes
    public void Destroyed(Target target)
    {
        if(explosionManager)
        { 
            explosionManager.CreateExplosion(transform.position, Vector3.forward);
        }
        DestroyedNoExplosion();
        // Pairs with the TriggerHazard call made when buildUp turns into attack.
        thePlayer.CancelHazardFrom(gameObject, true);
    }

    public void SetThePlayer(PlayerMovement player)
    {
        // Caches the Target here because Launch uses it and may be called before Start.
        target = GetComponent<Target>();
        thePlayer = player;
        if (target)
        {
            target.SetThePlayer(thePlayer);
        }
    }

    public PlayerMovement GetThePlayer()
    {
        return thePlayer;
    }

    // Use this for initialization
    void Start()
    {
        PlayerMovement player = GetThePlayer();
        // Only for player two: swaps every material named "Glow_Enemy (Instance)" for player two's
        // enemy material.
        if(player && player.playerNumber == PlayerNumber.playerTwo && Settings.Get().playerTwo.enemyMaterial != null)
        {
            SkinnedMeshRenderer[] rendList = GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach(SkinnedMeshRenderer rend in rendList)
            {
                // Renderer.materials returns a copy of the array, so edits take effect only when
                // it is assigned back below.
                Material[] mats = rend.materials;
                bool materialUpdated = false;
                for(int i = 0; i < mats.Length; i++)
                {
                    if(mats[i].name == "Glow_Enemy (Instance)")
                    {
                        mats[i] = Settings.Get().playerTwo.enemyMaterial;
                        materialUpdated = true;
                    }
                }
                if(materialUpdated)
                {
                    rend.materials = mats;
                }
            }
            {
                // Same material swap, applied to non-skinned mesh renderers.
                MeshRenderer[] meshRendList = GetComponentsInChildren<MeshRenderer>();
                foreach (MeshRenderer rend in meshRendList)
                {
                    Material[] mats = rend.materials;
                    bool materialUpdated = false;
                    for (int i = 0; i < mats.Length; i++)
                    {
                        if (mats[i].name == "Glow_Enemy (Instance)")
                        {
                            mats[i] = Settings.Get().playerTwo.enemyMaterial;
                            materialUpdated = true;
                        }
                    }
                    if (materialUpdated)
                    {
                        rend.materials = mats;
                    }
                }
            }
        }

        target = GetComponent<Target>();
        thePath = gameObject.AddComponent<MF_Spline>();
        // Four control points: launch point, launch point plus throw vector, holding position and
        // tracked player position, all set again each Update.
        thePath.CreateFromScratch(4, false);
        theTrail = gameObject.AddComponent<LineRenderer>();
        theTrail.material = Settings.Get().enemySettings.missileTrailMaterial;
        // Trail width tapers from missileTrailWidth at point 0, the newest sample, to zero at the
        // oldest.
        theTrail.positionCount = maxTrailRecordings;
        theTrail.endColor = theTrail.startColor = Color.white;
        theTrail.startWidth = Settings.Get().enemySettings.missileTrailWidth;
        theTrail.endWidth = 0.0f;
        theTrail.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        theTrail.receiveShadows = false;
        trailPositions = new Vector3[maxTrailRecordings];
        currentTrailPositionMarker = 0;

        if(explosionManager == null)
        {
            Settings settings = Settings.Get();
            if(settings && (settings.enemySettings.explosionManager != null))
            {
                explosionManager = settings.enemySettings.explosionManager;
            }
        }
    }

    /// <summary>
    /// Checks distance in screen space with depth ignored, so only on-screen overlap counts. It
    /// compares squared lengths to avoid a square root, and destroys the ship when it is within
    /// range.
    /// </summary>
    bool IsAHit()
    {
        bool hitPlayer = false;
        // Use current locations
        Vector3 playerScreenPos = Camera.main.WorldToScreenPoint(thePlayer.GetPlayerPosition());
        Vector3 missileScreenPos = Camera.main.WorldToScreenPoint(transform.position);
        playerScreenPos.z = 0.0f;
        missileScreenPos.z = 0.0f;
        float screenRangeSqr = (playerScreenPos - missileScreenPos).sqrMagnitude;
        float toleranceSqr = rangeTolerance * (float)Screen.height * rangeTolerance * (float)Screen.height;
        if (screenRangeSqr < toleranceSqr)
        {
            hitPlayer = true;
            // Damage Player
            if(!thePlayer.IsDestroyed)
            {
                thePlayer.ShipDestroyed();
            }
        }
        return hitPlayer;
    }

    /// <summary>
    /// Draws a warning icon over the projectile only during the attack phase.
    /// </summary>
    void OnGUI()
    {
        Settings settings = Settings.Get();
        if (settings && settings.hazardSettings.incomingThreatOverlay != null)
        {
            bool displayOverLay = true;
            // The icon is hidden if the alert sound exists but is not playing; the inform sound is
            // checked only when the alert sound is absent or playing.
            if (settings.hazardSettings.hazardAlertSound && settings.hazardSettings.hazardAlertSound.isPlaying == false)
            {
                displayOverLay = false;
            }
            else if (settings.hazardSettings.hazardInformSound && settings.hazardSettings.hazardInformSound.isPlaying == false)
            {
                displayOverLay = false;
            }
            if (phase == GlobProjectilePhase.attack)
            {
                if (displayOverLay)
                {
                    // Overlay is a square
                    Rect srcRect = new Rect();
                    // Icon side is a tenth of screen height, for example 108 pixels at 1080.
                    float spriteSize = ((float)Screen.height) / 10.0f;
                    srcRect.height = srcRect.width = spriteSize;
                    Vector3 screenPos = Camera.main.WorldToScreenPoint(transform.position);
                    // Flips y, because screen points start at the bottom while GUI rectangles
                    // start at the top.
                    srcRect.center = new Vector2(screenPos.x, Screen.height - screenPos.y);
                    GUI.DrawTexture(srcRect, settings.hazardSettings.incomingThreatOverlay);
                }
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        GameTrack track = GameTrack.Get();
        // While paused, the method returns before the timer, so phase durations do not count down.
        if(track && track.IsPaused())
        {
            return;
        }
        // Those moving objects we are launched from are offset at times. Therefore keep tracking of player
        // in the parent's frame of reference
        Vector3 p = thePlayer.GetPlayerPosition() - transform.parent.position;
        // Eases the aim point towards the player instead of snapping, so the path end follows the
        // ship with a delay.
        nominatedShipPositionLocal = Vector3.Lerp(nominatedShipPositionLocal, p, trackingSpeed);
        target = GetComponent<Target>();
        if (target)
        {
            target.SetVictimPosition(Vector3.up, transform.position);
        }

        // The countdown runs before the movement code, so a phase change takes effect for
        // positioning in this same frame.
        if(movementTimerS > 0.0f)
        {
            movementTimerS -= Time.deltaTime;
            if(movementTimerS < 0.0f)
            {
                movementTimerS = 0.0f;
                switch(phase)
                {
                    case GlobProjectilePhase.missed:
                        // The miss has finished its run; the projectile is removed silently.
                        DestroyedNoExplosion();
                        break;
                    case GlobProjectilePhase.launching:
                        phase = GlobProjectilePhase.buildUp;
                        movementTimerS = buildUpDurationS;
                        break;
                    case GlobProjectilePhase.buildUp:
                        phase = GlobProjectilePhase.attack;
                        movementTimerS = attackDurationS;
                        // From here the player is warned; Destroyed cancels the warning.
                        thePlayer.TriggerHazard(gameObject, true);
                        break;
                    case GlobProjectilePhase.attack:
                        // The hit test runs only once, when the attack timer reaches zero.
                        if (IsAHit())
                        {
                            Destroyed(GetComponent<Target>());
                        }
                        else
                        {
                            phase = GlobProjectilePhase.missed;
                            // Sets a short timer so the miss extrapolation runs about half a
                            // second before removal.
                            movementTimerS = 0.5f; // Freeze for a moment
                        }
                        break;
                }
            }
        }
        // Regardless of phase update the spline path
        thePath.SetControlPoint(0, launchPoint);
        // The second control point is offset from the launch point by the throw vector.
        thePath.SetControlPoint(1, launchPoint+throwVector);
        thePath.SetControlPoint(2, holdingPosition);
        // Only the last control point changes after launch, as the player is tracked.
        thePath.SetControlPoint(3, nominatedShipPositionLocal);

        // DEBUG
        if(debugTrail && theTrail)
        {
            theTrail.endWidth = theTrail.startWidth = 0.1f;
            for (int i = 0; i < maxTrailRecordings; i++)
            {
                // Debug view samples the whole spline at i/19, from 0 to 1, instead of the
                // recorded trail.
                theTrail.SetPosition(i, (transform.parent.position + thePath.GetPosition(((float)i) / ((float)(maxTrailRecordings - 1)))));
            }
        }

        float pathTime = 0.0f;
        switch(phase)
        {
            case GlobProjectilePhase.missed:
                // Continue in straight line between last two positions
                {
                    // The newest and previous samples are one and two slots behind the marker.
                    // Adding maxTrailRecordings first keeps the modulus non-negative when the
                    // marker is 0 or 1.
                    int posIndex = (maxTrailRecordings + (currentTrailPositionMarker - 1)) % (maxTrailRecordings);
                    int lastPosIndex = (maxTrailRecordings + (currentTrailPositionMarker - 2)) % (maxTrailRecordings);
                    Vector3 lastPos = trailPositions[posIndex];
                    Vector3 lastLastPos = trailPositions[lastPosIndex];
                    // Change in position 
                    Vector3 newPos = lastPos + (lastPos - lastLastPos); // Extrapolate the path
                    AddTrailPosition(newPos);
                    if (theTrail && currentTrailPositionCount == maxTrailRecordings)
                    {
                        for (int i = 0; i < maxTrailRecordings; i++)
                        {
                            // Point i = 0 is the newest sample; samples are parent-relative, so
                            // they are rotated and offset into world space.
                            posIndex = (maxTrailRecordings + (currentTrailPositionMarker - (i + 1))) % (maxTrailRecordings);
                            theTrail.SetPosition(i, transform.parent.position + transform.parent.rotation * trailPositions[posIndex]);
                        }
                    }
                    transform.localPosition = newPos;
                }
                break;

            case GlobProjectilePhase.launching:
                // Move along the frist two thirds of the path. use timer to lerp
                if (launchDurationS > 0.001f)
                {
                    // Maps elapsed launch time to 0..1. For example, with 1.501 s total and 0.75 s
                    // left, this gives 0.5, which is squashed to 0.333.
                    pathTime = 1.0f - movementTimerS / launchDurationS;
                }
                else
                {
                    pathTime = 1.0f;
                }
                // Squash into first part of path
                pathTime = pathTime * 2.0f / 3.0f;
                transform.position = transform.parent.position + thePath.GetPosition(pathTime);
                transform.localRotation = thePath.GetOrientation(pathTime);
                break;

            case GlobProjectilePhase.buildUp:
                // Within the period just before the hit is finlaised it moves along the last third of it's path but, after the first instant,
                // it doesn't appear to move
                pathTime = 2.0f/3.0f;
                transform.position = transform.parent.position + thePath.GetPosition(pathTime);
                transform.localRotation = thePath.GetOrientation(pathTime);
                break;

            case GlobProjectilePhase.attack:
                {
                    if (attackDurationS > 0.001f)
                    {
                        // Covers the last third of the path. Halfway through the attack timer
                        // gives 2/3 + 0.5/3 = 0.833.
                        pathTime = (2.0f / 3.0f) + (1.0f - movementTimerS / attackDurationS)/3.0f;
                    }
                    else
                    {
                        pathTime = 1.0f;
                    }
                    Vector3 pathPos = thePath.GetPosition(pathTime);
                    AddTrailPosition(pathPos);
                    // Skipped in debug mode so the full-spline debug line is not overwritten.
                    if (!debugTrail && theTrail && currentTrailPositionCount == maxTrailRecordings)
                    {
                        for (int i = 0; i < maxTrailRecordings; i++)
                        {
                            int posIndex = (maxTrailRecordings + (currentTrailPositionMarker - (i + 1))) % (maxTrailRecordings);
                            theTrail.SetPosition(i, transform.parent.position + transform.parent.rotation * trailPositions[posIndex]);
                        }
                    }
                    transform.position = transform.parent.position + pathPos;
                    transform.localRotation = thePath.GetOrientation(pathTime);

                    // Player already destroyed, so the projectile misses
                    if (thePlayer.IsDestroyed)
                    {
                        // Replacing the timer gives the missed phase a one-second run; the hit
                        // test at timer expiry is not reached.
                        phase = GlobProjectilePhase.missed;
                        movementTimerS = 1.0f; // Freeze for a moment
                    }
                }
                break;
        }
    }
}
