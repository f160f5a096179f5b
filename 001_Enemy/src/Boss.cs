/*
 * Tracks a boss built from child BossNodeGroup objects. Each frame it sums their node counts, and
 * once the share of destroyed nodes reaches percentageRequired it raises a static defeat event for
 * one player and tells every group to destroy its remaining nodes. Start turns the MIDI trigger
 * into a millisecond window on the GameTrack's music time, and OnGUI draws a health bar only
 * inside that window. Update and OnGUI both recount the groups every frame, so nodes that register
 * after Start are still counted.
 */
using UnityEngine;
using System.Linq;

[AddComponentMenu("Scripts/ZenraVik/Boss/Boss")]
public class Boss : MonoBehaviour
{
    public delegate void BossDestroyedPlayerOne();
    public static event BossDestroyedPlayerOne BossDestroyedByP1Events;

    public delegate void BossDestroyedPlayerTwo();
    public static event BossDestroyedPlayerTwo BossDestroyedByP2Events;

    [HideInInspector]
    public MIDITools.MIDITrigger triggerTime;

    public MIDITools.BarTime duration = new MIDITools.BarTime (2, 0, 0);

    int activateTimeMS;
    int deactivateTimeMS;

    PlayerNumber playerLastShot;
    PlayerNumber PlayerLastShot {
        get { return playerLastShot; }
        set { playerLastShot = value; }
    }

    GameTrack gameTrack;
    BossNodeGroup[] nodeGroups;

    public int percentageRequired = 100;
    public Texture healthBackgroundTexture = null;
    public Texture healthBarTexture = null;
    
    public Rect rectBossHealthBackground;
    public Rect rectBossHealthBar;

    void Awake ()
    {
        // Clearing the static events in each Boss Awake drops every earlier subscriber, so
        // handlers must subscribe after this runs.
        BossDestroyedByP1Events = null;
        BossDestroyedByP2Events = null;
    }

    int TotalNodes ()
    {
        int numberOfNodes = 0;
        
        foreach (BossNodeGroup nodeGroup in nodeGroups) {
            numberOfNodes += nodeGroup.NumberOfNodes ();
        }
        
        return numberOfNodes;
    }

    int TotalNodesDestroyed ()
    {
        int numberOfNodesDestroyed = 0;
        
        foreach (BossNodeGroup nodeGroup in nodeGroups) {
            numberOfNodesDestroyed += nodeGroup.NumberOfNodesDestroyed ();
        }

        return numberOfNodesDestroyed;
    }

    public bool InActiveWindow ()
    {
        // Half-open window: true from activateTimeMS up to, but not including, deactivateTimeMS.
        // Both stay 0 without a GameTrack or trigger, so it is then never true.
        return ((gameTrack.musicTime >= activateTimeMS) && (gameTrack.musicTime < deactivateTimeMS));
    }

    void Start ()
    {
        useGUILayout = false;

        // Clamped so the threshold test in Update can always be met.
        percentageRequired = Mathf.Clamp (percentageRequired, 1, 100);

        gameTrack = GameTrack.Get ();

        if (gameTrack) {
            if (!triggerTime) {
                triggerTime = GetComponent<MIDITools.MIDITrigger> ();
            }

            if (triggerTime) {
                activateTimeMS = gameTrack.tempoMap.GetMillisecondTimeFromBarTime (triggerTime.eventTriggerTime);
                // The window ends at the trigger's bar time plus duration (two bars by default),
                // converted through the tempo map.
                deactivateTimeMS = gameTrack.tempoMap.GetMillisecondTimeFromBarTime (gameTrack.tempoMap.AddBarTimeToBarTime (triggerTime.eventTriggerTime, duration));
            } else {
                Debug.Log ("There's no MIDI Trigger specifying the trigger time! (" + name + ")");
            }
        }

        // The true argument includes inactive children, so groups hidden at start still count
        // toward the totals.
        nodeGroups = GetComponentsInChildren<BossNodeGroup> (true);
    }

    void Destroyed ()
    {
        if (!destroyed) {
            destroyed = true;
        }
    }

    bool destroyed = false;

    void Update ()
    {
        int numberOfNodesDestroyed = TotalNodesDestroyed ();
        int numberOfNodes = TotalNodes ();
        
        if (numberOfNodes > 0) {  
            // Integer division rounds down: 2 of 3 nodes gives 66, so a threshold of 67 needs all
            // three.
            int percentage = (100 * numberOfNodesDestroyed) / numberOfNodes;
            
            if (!destroyed) {
                if (percentage >= percentageRequired) {
                    if (playerLastShot == PlayerNumber.playerOne) {
                        if (BossDestroyedByP1Events != null) {
                            BossDestroyedByP1Events ();
                        }
                    } else {
                        if (BossDestroyedByP2Events != null) {
                            BossDestroyedByP2Events ();
                        }
                    }

                    // Forcing the remaining nodes down also marks each group destroyed. That stops
                    // the groups from raising their own all-nodes-destroyed events.
                    foreach (BossNodeGroup nodeGroup in nodeGroups) {
                        nodeGroup.DestroyedIndirectly ();
                    }

                    // The flag makes the defeat fire only once; later frames still meet the
                    // threshold but skip this block.
                    Destroyed ();
                }
            }
        }
    }

    void OnGUI ()
    {
        int numberOfNodes = TotalNodes();

        if (numberOfNodes > 0) 
        {
            // Number of kills the threshold needs, at least one: 10 nodes at 50% gives 5. Reused
            // below as the bar's full scale.
            int percentage = Mathf.Max((numberOfNodes * percentageRequired) / 100, 1);

            GameTrack gameTrack = GameTrack.Get ();
            
            if (!destroyed && InActiveWindow () && gameTrack != null && !gameTrack.IsPaused ()) {    
                int numberOfNodesDestroyed = TotalNodesDestroyed();

                // Remaining share of the needed kills: needing 5 with 2 destroyed gives 100*3/5 =
                // 60, so the bar is drawn at 60% width.
                percentage = (100 * (percentage - numberOfNodesDestroyed)) / percentage;
                // Once kills meet or pass the need, the value is 0 or negative; the clamp leaves a
                // 1% sliver instead.
                percentage = Mathf.Clamp(percentage, 1, 100);

                float percentageValue = ((float) percentage) / 100.0f;

                // Convert these Rects from percentage based layout to screen pixels
                Rect healthBarBackgroundScreenPixelRect = rectBossHealthBackground;
                Rect healthBarScreenPixelRect = rectBossHealthBar;
                
                // Rect fields hold screen fractions: x = 0.25 on a screen 1920 pixels wide becomes
                // 480 pixels.
                healthBarBackgroundScreenPixelRect.x *= Screen.width;
                healthBarBackgroundScreenPixelRect.y *= Screen.height;
                healthBarBackgroundScreenPixelRect.width *= Screen.width;
                healthBarBackgroundScreenPixelRect.height *= Screen.height;
                
                healthBarScreenPixelRect.x *= Screen.width;
                healthBarScreenPixelRect.y *= Screen.height;
                healthBarScreenPixelRect.width *= Screen.width;
                healthBarScreenPixelRect.height *= Screen.height;
                
                // Overwrite the bar width based on the boss's health
                healthBarScreenPixelRect.width *= percentageValue;
                
                // The background is drawn first so the bar texture lies on top. The bar keeps its
                // x, so it shrinks toward its left edge.
                GUI.DrawTexture (healthBarBackgroundScreenPixelRect, healthBackgroundTexture);
                GUI.DrawTexture (healthBarScreenPixelRect, healthBarTexture);
            }
        }
    }
}
