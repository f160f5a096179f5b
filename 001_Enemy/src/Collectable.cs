/*
 * Spawns a pickup in camera space that slides from its source onto the ring where the player
 * moves, then flies past the player along the view axis while steering toward them. Setup must run
 * first: it parents the object to the main camera and works out every position and duration.
 * Update then uses one countdown timer to step through the phases moveToPlayfield, flypastPlayer
 * and done. Collection is reported to listeners through the static event that IssueCallback
 * raises.
 */
using UnityEngine;

using MIDITools;

/*A collectable moves into the playfield, then homes in on / flies past the player
*/

public class Collectable : MonoBehaviour
{
    public delegate void CollectedByPlayer(PlayerNumber player, int baseScore);
    public static event CollectedByPlayer CollectedByPlayerEvents;

    public float tumbleSpeed = 1.0f;
    public MIDITools.EBarFraction positionDuration = MIDITools.EBarFraction.sixteenth;
    public MIDITools.EBarFraction flypastDuration;
    float positionDurationS = 1.0f;
    float flypastDurationS = 2.0f;

    public float homingPower = 0.25f;

    enum Phase {moveToPlayfield, flypastPlayer, done};

    Vector3 startPosition;
    Vector3 holdingPosition;
    Vector3 endPosition;

    float timer;

    Phase thePhase;

    PlayerMovement player;

    Vector3 velocity;

    public void Setup(Transform theSource, PlayerMovement thePlayer)
    {
        transform.parent = Camera.main.transform;

        player = thePlayer;

        // Rotates the source's offset from the camera into camera-local space, because the object
        // is now a child of the camera.
        startPosition = (Quaternion.Inverse(Camera.main.transform.rotation) *  (theSource.position - Camera.main.transform.position));
        transform.localPosition = startPosition;

        GameTrack track = GameTrack.Get();

        if(track)
        {

            Vector3 endTrack = track.myRoute.GetNearestPoint_INGAME(theSource.position);
            Vector3 endSrc = track.myRoute.GetNearestPoint_INGAME(Camera.main.transform.position);
            float differenceMagnitude = (endTrack - endSrc).magnitude;

            // Projects the start point onto the movement radius in the view plane and keeps its
            // depth; for example, a start of (3,4,10) with radius 2 gives a holding point of
            // (1.2,1.6,10).
            Vector3 hp = startPosition;
            hp.z = 0;
            hp = hp.normalized * track.PlayerMovementRadius;

            hp.z = startPosition.z;

            holdingPosition = hp;
            // The end point lies straight back along -z, by the distance between the route points
            // nearest the source and nearest the camera.
            endPosition = holdingPosition - new Vector3(0,0, differenceMagnitude);

            positionDurationS = track.tempoMap.GetFractionMillisecondDuration(track.GetBarTime(), positionDuration)/1000f;

            flypastDurationS = track.tempoMap.GetFractionMillisecondDuration(track.GetBarTime(), flypastDuration)/1000f;
        }
        else
        {
            Debug.LogError("Frack this, if I can't get a the gameTrack here, I'm going to throw a tantrum instead.");
        }

        transform.localScale = Vector3.one * 0.1f;


        timer = positionDurationS;

    }


    void Start()
    {
        thePhase = Phase.moveToPlayfield;
    }

    public static void IssueCallback(PlayerNumber player, int baseScore)
    {
        if(CollectedByPlayerEvents != null)
            CollectedByPlayerEvents(player, baseScore);
    }


    void Update()
    {
        GameTrack gameTrack = GameTrack.Get();
        // Returning before the timer update freezes the phases while the game is paused.
        if(gameTrack && gameTrack.IsPaused())
            return;

        

        //NOTE: the parent is parented to the camera, so all positionings need to be calculated zero-relative (ie relative to camera)
        if(timer > 0)
        {
            // Phases only advance on the frame after the timer reaches zero, and the done phase
            // has no timer of its own.
            timer = Mathf.Max(0, timer - Time.deltaTime);
        }
        else if(thePhase == Phase.moveToPlayfield)
        {
            timer = flypastDurationS;
            thePhase = Phase.flypastPlayer;
        }
        else if(thePhase == Phase.flypastPlayer)
        {
            thePhase = Phase.done;
        }

        

        float fraction = 0.0f;

        Vector3 movementVector = endPosition - holdingPosition;

        float movementMagnitude = movementVector.magnitude;


        // This speed covers the holding-to-end distance in exactly the flypast duration; the
        // velocity below only supplies the direction.
        float speed = movementMagnitude / flypastDurationS;

        if(thePhase == Phase.moveToPlayfield)
        {
            // The fraction falls from 1 to 0, so the lerp starts at startPosition and ends at
            // holdingPosition.
            fraction =  (timer/positionDurationS);

            transform.localPosition = Vector3.Lerp(holdingPosition, startPosition, fraction);

            velocity = movementVector;



        }
        else
        {
            //homing
            Vector3 playerPos = player.GetPlayerPosition();

            Vector3 targetDiff = (Quaternion.Inverse(Camera.main.transform.rotation) *  (playerPos - transform.position));

            // The clamp keeps the power formula from dividing by zero when the collectable sits on
            // the player.
            float targetDist = Mathf.Max(0.01f, targetDiff.magnitude);

            if(thePhase != Phase.done)
            {
            // The pull is negligible except very close: with homingPower 0.25, a distance of 0.5
            // gives 0.0625, but 0.25 gives 65536.
            float powerLevel =Mathf.Pow(homingPower,12) /  Mathf.Pow(targetDist,20);

            targetDiff *= powerLevel;

            velocity += targetDiff;
            }


            transform.localPosition += velocity.normalized * speed * Time.deltaTime;

            fraction = ((float)timer/flypastDurationS);
            fraction *= tumbleSpeed * Time.deltaTime;
            transform.localRotation = Quaternion.Euler( 0.0f , 0.0f ,  fraction);

        }


    }

}
