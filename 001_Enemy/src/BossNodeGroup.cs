/*
 * Groups a set of BossNodes that appear together; the nodes add themselves through RegisterNode.
 * Each frame, Update shows every node while the music time is inside the group's window and hides
 * them all when it leaves. When all registered nodes are destroyed, it raises a static per-player
 * event once; a forced destroy from the parent Boss sets the same flag, which suppresses that
 * event. Initialise runs once, from whichever of OnEnable, Start or Update comes first, and finds
 * the Boss on the immediate parent.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Scripts/ZenraVik/Boss/BossNodeGroup")]
public class BossNodeGroup : MonoBehaviour 
{
    public delegate void BossNodeGroupDestroyedPlayerOne();
	public static event BossNodeGroupDestroyedPlayerOne BossNodeGroupDestroyedByP1Events;

    public delegate void BossNodeGroupDestroyedPlayerTwo();
	public static event BossNodeGroupDestroyedPlayerTwo BossNodeGroupDestroyedByP2Events;

    public MIDITools.BarTime duration = new MIDITools.BarTime (2, 0, 0);

    List<BossNode> nodeList;
    
    public MIDITools.MIDITrigger triggerTime;

    int activateTimeMS;
    int deactivateTimeMS;

    GameTrack gameTrack;
    public PlayerMovement thePlayer;

    public Boss theManager;
    
    bool initialised = false;

    bool groupDestroyed = false;
	public bool IsDestroyed {
		get {
			return groupDestroyed;
		}
	}

    bool groupActive = false;
	public bool IsActive {
		get {
			return groupActive;
		}
	}

    public ExplosionManager explosionManager;
    public ExplosionManager hitEffectManager;

	public GameTrack GetGameTrack ()
	{
		return gameTrack;
	}

    void Awake ()
    {
        // Each group's Awake resets these shared static events, dropping any subscriber added
        // earlier.
        BossNodeGroupDestroyedByP1Events = null;
        BossNodeGroupDestroyedByP2Events = null;
    }

    public int NumberOfNodes ()
    {
        int numberOfNodes = 0;
        
        if (nodeList != null) {
            numberOfNodes = nodeList.Count;
        }
        
        return numberOfNodes;
    }

    public int NumberOfNodesDestroyed ()
    {
        int numberOfNodesDestroyed = 0;

        if (nodeList != null) {
			foreach (BossNode node in nodeList) {
            
				if (node.IsDestroyed == true) {
					++numberOfNodesDestroyed;
				}
			}
		}

        return numberOfNodesDestroyed;
    }

    public void RegisterNode (BossNode node)
    {
        if (nodeList == null) {
            nodeList = new List<BossNode> ();
        }

        // There is no duplicate check: a node registered twice is counted twice by both counters.
        nodeList.Add (node);
    }
    
    public bool InActiveWindow (int musicTimeMS)
    {
        // Without a MIDI trigger both bounds stay 0, so 0 >= 0 && 0 < 0 fails and the group never
        // activates.
        return ((musicTimeMS >= activateTimeMS) && (musicTimeMS < deactivateTimeMS));
    }

    public void Initialise ()
    {
        // OnEnable runs before Start, so it normally does the work; the flag makes the later calls
        // from Start and every Update return at once.
        if (!initialised) {

            if (nodeList == null) {
                nodeList = new List<BossNode>();
            }

            gameTrack = GameTrack.Get ();

            // Set up where we become active and when we deactivate
            if (gameTrack) {
                if (!triggerTime) {
                    triggerTime = GetComponent<MIDITools.MIDITrigger> ();
                }
                
                if (triggerTime) {
                    activateTimeMS = gameTrack.tempoMap.GetMillisecondTimeFromBarTime (triggerTime.eventTriggerTime);
                    deactivateTimeMS = gameTrack.tempoMap.GetMillisecondTimeFromBarTime (gameTrack.tempoMap.AddBarTimeToBarTime (triggerTime.eventTriggerTime, duration));
                }
            }

            // Needs a parent transform; the Boss is looked up only on that direct parent.
            theManager = transform.parent.gameObject.GetComponent<Boss> ();
            
            initialised = true;
            groupDestroyed = false;
        }
    }
	
	public void DestroyedIndirectly ()
	{
		if (!groupDestroyed) {
			
			groupDestroyed = true;
			
			if (nodeList != null) {
                // Destroy all the nodes in this group
				foreach (BossNode node in nodeList) {
					node.DestroyedIndirectly ();
				}
			}
		}
	}
    
    // Use this for initialization
    void Start ()
    {
        Initialise ();
    }
    
    // Update is called once per frame
    void Update ()
    {
        Initialise ();

        // With zero registered nodes this never fires, so an empty group is never eliminated.
        if (NumberOfNodesDestroyed () == nodeList.Count && nodeList.Count > 0 && !groupDestroyed) {
            Debug.Log ("BossNodeGroup eliminated!");
            groupDestroyed = true;

            // Reports the player assigned to this group, the same one its nodes hand to their
            // targets.
            if (thePlayer.playerNumber == PlayerNumber.playerOne) {
                if (BossNodeGroupDestroyedByP1Events != null) {
                    BossNodeGroupDestroyedByP1Events ();
                }
            } else {
                if (BossNodeGroupDestroyedByP2Events != null) {
                    BossNodeGroupDestroyedByP2Events ();
                }
            }
        }

        if (InActiveWindow (gameTrack.musicTime)) {
            if (!groupActive) {
                
                groupActive = true;
                // Runs only on the transition: nodes are activated on the first frame inside the
                // window, not every frame, and deactivation likewise runs once on leaving.
                foreach (BossNode node in nodeList) {
                    node.Activate ();
                }
            }
        }
        else {
            if (groupActive) {
                
                groupActive = false;
                foreach (BossNode node in nodeList) {
                    node.DeActivate ();
                }
            }
        }
    }
    
    void OnEnable ()
    {
        Initialise ();
    }
    
    void OnDisable ()
    {
    }
}
