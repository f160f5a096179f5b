/*
 * Drives one escort around a VIP. Launch stores the VIP transform, the launch and holding points
 * and a duration, then Update slides the escort from the launch point to the holding point before
 * it switches to protecting. Every frame it also wobbles around the holding point and draws its
 * link arc to the VIP. The VIP must call Hearbeat within about ten frames, or Update treats the
 * VIP as gone and runs Destroyed, which spawns an explosion, marks the Target destroyed,
 * deactivates the object and hides the arc.
 */
using UnityEngine;

using MIDITools;
using Enemy;

public class Entourage : MonoBehaviour
{


    EntouragePhase phase;
    Target target;
    PlayerMovement thePlayer;
    float movementTimerS;
    float launchDurationS;
    Vector3 launchPoint;
    Vector3 holdingPosition;
    Transform VIPtransform;
    EntourageLink theArc;
    

    [Tooltip("applies the movement of the parent to the local movement of this entourage member")]
    public bool useVipsMovement;
    float time;
    [Tooltip("speeds of the 'wobble' in each of the 3 axis")]
    public Vector3 angularSpeeds = Vector3.one;

    [Tooltip("amplitudes of the 'wobble' in each of the 3 axis")]
    public Vector3 movementAmplitudes = Vector3.zero;
    
    [Tooltip("wobble phase will be offset by a random value up to this value")]
    public float randomTimeOffsetLevel = 1.0f;
    /// <summary>
    /// A frame countdown that Hearbeat refills to 10 and Update lowers once per frame.
    /// </summary>
    int heartbeatFromVIP = 3;

    public void SetProtected(bool isProtected)
    {
        if(target)
        {
            target.SetProtected(isProtected);
        }
    }

    

    public void Launch(Transform trn, Vector3 launchPos, Vector3 holdAt, int durationMS)
    {
        VIPtransform = trn;
        // A random start time keeps escorts launched together from wobbling in step.
        time = UnityEngine.Random.Range(0,randomTimeOffsetLevel);

        launchPoint = launchPos;
        holdingPosition = holdAt;

        launchDurationS = (float)durationMS/1000.0f;
        movementTimerS = launchDurationS;

        phase = EntouragePhase.launching;

        // Refills the countdown so a fresh launch is not dropped before the VIP's first heartbeat.
        Hearbeat();
    }

    public bool IsDestroyed() {return phase == EntouragePhase.destroyed;}

    public void VIPGone()
    {
        Destroyed(target);
    }

    
    public void Destroyed(Target target)
    {

        Settings settings = Settings.Get();
        if(settings && settings.enemySettings.explosionManager != null)
        {
            settings.enemySettings.explosionManager.CreateExplosion(transform.position, Vector3.forward);
        }
        target.DestroyedByPlayerEvents -= Destroyed;

        target.SetState(Target.TargetState.destroyed);
        gameObject.SetActive(false);

        phase = EntouragePhase.destroyed;
        if(theArc != null)
        {
            theArc.MakeVisible(false);
            theArc.gameObject.SetActive(false);
        }
    
    }

    public void SetThePlayer(PlayerMovement player)
    {
        // Fetches the Target here because this can run before Start has cached it.
        target = GetComponent<Target>();
        thePlayer = player;

        if(target)
        {
            target.SetThePlayer(thePlayer);
        }
    }

    public PlayerMovement GetThePlayer()
    {
        return thePlayer;
    }

    public void Reset()
    {
        target.Reset();
        phase = EntouragePhase.idle;

        // Resubscribes, because Destroyed removed the handler.
        target.DestroyedByPlayerEvents += Destroyed;    
        
        Hearbeat();
    }

    public void Hearbeat()
    {
        //used if vip has a stutter, and destroys the future drifters without applying the game-y aspect to them!
        heartbeatFromVIP = 10; //frames
    }


    void Start()
    {
        theArc = GetComponent<EntourageLink>();

        target = GetComponent<Target>();

        target.DestroyedByPlayerEvents += Destroyed;
    }

    void Update()
    {

        //check for ephemeral links

        if((--heartbeatFromVIP) <= 0)
        {
            // The countdown runs before the pause check, so it also counts down while the game is
            // paused.
            heartbeatFromVIP = 0;
            VIPGone();
        }

        time += Time.deltaTime;

        GameTrack gameTrack = GameTrack.Get();
        if(gameTrack && gameTrack.IsPaused())
            return;

        float x = time * angularSpeeds.x;
        float y = time * angularSpeeds.y;
        float z = time * angularSpeeds.z;

        // -sin(x+π/2) equals -cos(x), which lies between -1 and 1; times the 30-degree roll this
        // tilts the escort between -30 and 30 degrees, and x=0 gives -30.
        float heading = -Mathf.Sin(x + Mathf.PI * 0.5f );

        float roll = 30.0f;

        Vector3 movement = new Vector3(movementAmplitudes.x * Mathf.Sin(x), movementAmplitudes.y * Mathf.Cos(y), movementAmplitudes.z * Mathf.Cos(z));

        transform.localPosition = (holdingPosition + movement);
        transform.localRotation = Quaternion.Euler( 0.0f , 0.0f ,  heading * roll);

        if(useVipsMovement)
        {
            // Adds the VIP's local offset so the escort follows the VIP's own movement.
            transform.localPosition += VIPtransform.localPosition;
        }

        target = GetComponent<Target>();

        if(target)
            target.SetVictimPosition(Vector3.up, transform.position);

        // On the frame the timer drops below zero, launching becomes protecting, and the wobble
        // position from above stands.
        if (movementTimerS > 0)
        {
            movementTimerS -= Time.deltaTime;
            if (movementTimerS < 0)
            {
                movementTimerS = 0;
                switch (phase)
                {
                    case EntouragePhase.launching: phase = EntouragePhase.protecting; break;
                }
            }
            else
            {
                float fraction = 0.0f;
                switch(phase)
                {
                    // The fraction falls from 1 to 0, so the lerp overrides the wobble and moves
                    // from launchPoint toward holdingPosition; for example, 0.1 s into a 500 ms
                    // launch the fraction is 0.8.
                    case EntouragePhase.launching : fraction = ((float)  movementTimerS / launchDurationS); transform.localPosition = Vector3.Lerp(holdingPosition, launchPoint, fraction); break;
                    case EntouragePhase.protecting : break;

                }
            }
        }

        if(theArc != null)
        {
            theArc.MakeVisible(true);
            // The arc end is given as the VIP's world offset from this escort.
            theArc.SetPositions(Vector3.zero, VIPtransform.position  - transform.position);
        }
    }

   
}
