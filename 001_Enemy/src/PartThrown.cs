using UnityEngine;

/// <summary>
/// Script attatched to a removed part, that exists in the scene to try and damage the player by 'throwing' the part away from hull of object
/// </summary>
public class PartThrown : MonoBehaviour
{
    private Target target;
    private PlayerMovement player;

    private float trackingDuration;          // time taken in seconds to try and get at the player
    private float trackingExponential;       // exponential function applied to the time in seconds.. as we get closer to the victim, we need to move faster..
    private float trackingFraction;          // fraction of time at which the player ship makes physical contact with the object (as an instakill)

    private Vector3 startPosition;            // initial position of the flying part.. used to calculate jolts in a path

    private Vector3 initialVelocity;          // initial launch direction and velocity of the thrown part

    private ExplosionManager finaleExplosion; // what explodes on this part when it hits us

    private float timer;

    private Quaternion tumble;                // object rotation as it flies towards us

    public void SetFlightCharacteristics(float flightDuration, float movementExponential, float explodeFraction, Vector3 initialLaunchVelocity)
    {
        trackingDuration = flightDuration;
        trackingExponential = movementExponential;
        trackingFraction = explodeFraction;
        initialVelocity = initialLaunchVelocity;
        // The throw direction is scaled up by a fixed 1.5 on top of the configured vector.
        initialVelocity *= 1.5f;
    }

    /// <summary>
    /// Only applies to mid flight hits, not the collisions that destroy us... they can't be hit mid flight (only shot down) with out full explosions!
    /// </summary>
    /// <param name="targetSource"></param>
    public void Hit(Target targetSource)
    {
        Settings settings = Settings.Get();

        if (settings && settings.enemySettings.hitEffectManager != null)
        {
            settings.enemySettings.hitEffectManager.CreateExplosion(transform.position, Vector3.forward);
        }
    }

    void OnGUI()
    {
        Settings settings = Settings.Get();
        GameTrack gameTrack = GameTrack.Get();

        if (settings && settings.hazardSettings.incomingThreatOverlay != null && gameTrack != null && !gameTrack.IsPaused())
        {
            bool drawGUI = true;

            // if there is an audio track associated with the drawing of the threat.. de-sync
            if (settings.hazardSettings.hazardAlertSound && !settings.hazardSettings.hazardAlertSound.isPlaying)
            {
                drawGUI = false;
            }
            else if (settings.hazardSettings.hazardInformSound && !settings.hazardSettings.hazardInformSound.isPlaying)
            {
                drawGUI = false;
            }

            if (drawGUI)
            {
                Rect rect = new Rect();
                Vector2 center = ZenraVik.Platform.WorldToScreenForGUI(transform.position);
                float fsmooth = Screen.height / 10.0f;
                float size = fsmooth;
                rect.height = size;
                rect.width = size;
                rect.center = center;
                GUI.DrawTexture(rect, settings.hazardSettings.incomingThreatOverlay);
            }
        }
    }

    public void Destroyed(Target target)
    {
        target.HitByPlayerEvents -= Hit;
        target.DestroyedByPlayerEvents -= Destroyed;

        if (finaleExplosion)
        {
            finaleExplosion.CreateExplosion(transform.position, Vector3.zero);
        }

        // The hazard alert is cleared and the part deactivated on both paths, whether it was shot
        // down or rammed.
        player.CancelHazardFrom(this.gameObject, true);
        this.gameObject.SetActive(false);
    }

    // Use this for initialization
    void Start()
    {
        useGUILayout = false;
        tumble = Quaternion.Euler(10.0f * Random.Range(-1.0f, 1.0f), 5.0f * Random.Range(-1.0f, 1.0f), 2.5f * Random.Range(-1.0f, 1.0f));
        timer = trackingDuration;
        // Registering as a Target is what lets the player shoot the part down. The handlers are
        // removed in Destroyed so they do not fire twice.
        target = this.gameObject.AddComponent<Target>();
        player = PlayerMovement.FindPlayerMovement(PlayerNumber.playerOne);
        player.TriggerHazard(this.gameObject, true);
        startPosition = this.transform.position;

        // set up even traps
        if (target)
        {
            target.HitByPlayerEvents += Hit;
            target.DestroyedByPlayerEvents += Destroyed;
        }
    }

    public void SetExplodeEffect(ExplosionManager explodeEffect)
    {
        finaleExplosion = explodeEffect;
    }

    /// <summary>
    /// Triggers the update of the object position and state
    /// </summary>
    void Update()
    {
        transform.localRotation *= tumble;

        if (target)
        {
            timer -= Time.deltaTime;
            float fTime = timer / trackingDuration;

            // The launch drift fades as time runs out. It is scaled by 100 per second, so it moves
            // the lerp's far end rather than the part directly.
            startPosition += (fTime * initialVelocity) * (Time.deltaTime * 100.0f);

            // The part collides at a fixed fraction of its flight. For example, with 5 s and 0.2
            // it strikes at 1 s left, destroying the ship.
            if (timer <= trackingDuration * trackingFraction)
            {
                Destroyed(target);
                player.ShipDestroyed();
            }
            else
            {
                // Because fTime goes from 1 toward 0 and is raised to the exponent, the part
                // closes slowly at first and then rushes the player near the end.
                transform.position = Vector3.Lerp(player.GetPositionWithoutSteering(), startPosition, Mathf.Pow(fTime, trackingExponential));
                target.SetVictimPosition(Vector3.up, transform.position);
            }
        }
    }
}
