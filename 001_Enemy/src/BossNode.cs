/*
 * Makes one shootable weak point of a boss. It finds the BossNodeGroup above it, registers with
 * it, moves under nodePosition and starts hidden until the group calls Activate. It subscribes to
 * a sibling Target: each hit makes it flash and spawn a hit effect, and destruction raises a
 * static per-player event. DestroyedIndirectly is the shared end point for both a player kill and
 * a forced kill from the group. It swaps the vulnerable indicator for the destroyed one and spawns
 * an explosion.
 */
using UnityEngine;

[AddComponentMenu("Scripts/ZenraVik/Boss/BossNode")]
public class BossNode : MonoBehaviour 
{
    public delegate void BossNodeDestroyedPlayerOne();
	public static event BossNodeDestroyedPlayerOne BossNodeDestroyedByP1Events;

    public delegate void BossNodeDestroyedPlayerTwo();
	public static event BossNodeDestroyedPlayerTwo BossNodeDestroyedByP2Events;

    public Transform nodePosition;

    public Vector3 offset;

    public Object vulnerableIndicatorPrefab;
    public Object destroyedIndicatorPrefab;

    GameObject vulnerableIndicator;
    GameObject destroyedIndicator;

	public Material flash;
	private Material originalMaterial;
	float flashTimer = 0.0f;
	const float kFlashDuration = 0.1f;
	
    PlayerMovement thePlayer;
    Target target;

    public ExplosionManager explosionManager;
    public ExplosionManager hitEffectManager;

    bool destroyed = false;

    public Vector3 GetPosition ()
    {
        return transform.position;
    }

    void Awake ()
    {
        // Every node's Awake clears these shared static events, so subscribers must attach after
        // all nodes have woken.
        BossNodeDestroyedByP1Events = null;
        BossNodeDestroyedByP2Events = null;
    }
    
    public void Activate ()
    {
        gameObject.SetActive (true);
        if (vulnerableIndicator != null) {
            vulnerableIndicator.SetActive (true);
        }
        if (destroyedIndicator != null) {
            destroyedIndicator.SetActive (false);
        }
    }

    public void DeActivate ()
    {
        // The player is told first so it stops tracking this target before the object is hidden.
        thePlayer.TargetRemoved (target);
        gameObject.SetActive (false);
    }
    
    BossNodeGroup GetNodeGroup ()
	{
		// Start at the node's immediate parent and work upwards till we find the BossNodeGroup
		Transform currTransform = transform;

		BossNodeGroup theNodeGroup = null;

		// Stops once the root has been checked. A node that is itself a root finds no group and
		// returns null.
		while (currTransform != null && currTransform != transform.root && theNodeGroup == null) {
			currTransform = currTransform.parent;
            theNodeGroup = currTransform.gameObject.GetComponent<BossNodeGroup> ();
		}
		
		return theNodeGroup;
	}

    void Start ()
	{
		destroyed = false;
        // The group lookup must come before the reparent further down, which moves this node under
        // nodePosition and changes its parent chain.
        BossNodeGroup theNodeGroup = GetNodeGroup ();
        thePlayer = theNodeGroup.thePlayer;

		Renderer nodeRenderer = nodePosition.gameObject.GetComponent<Renderer>();
		if (nodeRenderer != null) {
			originalMaterial = nodeRenderer.material;
		}
		
		if (theNodeGroup) {
            theNodeGroup.RegisterNode (this);
			// Managers set on the node win; otherwise it takes the group's, and then the Settings
			// defaults below.
			if (theNodeGroup.explosionManager != null && explosionManager == null) {
                explosionManager = theNodeGroup.explosionManager;
			}
            if (theNodeGroup.hitEffectManager != null && hitEffectManager == null) {
                hitEffectManager = theNodeGroup.hitEffectManager;
			}
		} else {
			Debug.LogError ("Orphaned BossNode (" + name + ") has no parent BossNodeGroup!");
		}
		
		if (nodePosition == null) {
			Debug.LogError ("Node position hasn't been assigned, don't know where this BossNode should be!");
		}

		target = GetComponent<Target> ();
		
		// The target starts inactive. This component only subscribes to its events and leaves
		// later state changes to it, apart from the forced destroy in DestroyedIndirectly.
		target.SetState (Target.TargetState.inactive);
		target.SetThePlayer (thePlayer);

		target.DestroyedByPlayerEvents += Destroyed;
		target.HitByPlayerEvents += Hit;
		
		transform.parent = nodePosition;
		transform.localPosition = offset;

		// Each indicator is parented to the node at its origin with unit local scale, so it moves
		// with the node; the destroyed one starts hidden.
		vulnerableIndicator = (GameObject) Object.Instantiate(vulnerableIndicatorPrefab);
		vulnerableIndicator.transform.SetParent(transform);
		vulnerableIndicator.transform.localPosition = Vector3.zero;
		vulnerableIndicator.transform.localScale = Vector3.one;
		if (destroyedIndicatorPrefab != null) {
			destroyedIndicator = (GameObject) Object.Instantiate(destroyedIndicatorPrefab);
			destroyedIndicator.transform.SetParent(transform);
			destroyedIndicator.transform.localPosition = Vector3.zero;
			destroyedIndicator.transform.localScale = Vector3.one;
			destroyedIndicator.SetActive(false);
		}

		// Find reference to manager and its explosions
		if (explosionManager == null) {
			Settings gameSettings = Settings.Get ();
			if (gameSettings != null) {
				explosionManager = gameSettings.enemySettings.explosionManager;
			}
		}
		if (hitEffectManager == null) {
			Settings gameSettings = Settings.Get ();
			if (gameSettings != null) {
                hitEffectManager = gameSettings.enemySettings.hitEffectManager;
			}
		}

        // Nodes begin hidden; BossNodeGroup.Update calls Activate when the music enters the
        // group's window.
        gameObject.SetActive (false);
    }

    void Update ()
    {
        if (target && target.State != Target.TargetState.destroyed && target.State != Target.TargetState.missed) {
            target.SetVictimPosition (Vector3.up, transform.position);
            // While the target is live, a node that dips below world y = 0 is marked protected.
            target.SetProtected (transform.position.y < 0);
        }

		if (flashTimer > 0.0f) {
			// Counts down the 0.1-second flash and restores the original material at zero; a new
			// hit restarts the full 0.1 seconds.
			flashTimer -= Time.deltaTime;
			if (flashTimer <= 0.0f) {
				flashTimer = 0.0f;
				EndFlash();
			}
		}
    }

	public bool IsDestroyed {
		get {
			return destroyed;
		}
	}

	public void DestroyedIndirectly (bool internally = false)
	{
		// Guarded so a node is torn down once, whether by its own target or by its group.
		if (!IsDestroyed) {
			destroyed = true;

			// Unsubscribing means later hits on the target neither flash the node nor raise the
			// destroyed events again.
			target.HitByPlayerEvents -= Hit;
			target.DestroyedByPlayerEvents -= Destroyed;
			
			thePlayer.TargetRemoved (target);
			if (!internally) {
				// Skipped when called from Destroyed, since that path is the target's own
				// destroyed event.
				target.SetState (Target.TargetState.destroyed);
			}
			
			if (vulnerableIndicator != null) {
				vulnerableIndicator.SetActive (false);
				if (destroyedIndicator != null) {
					destroyedIndicator.SetActive (true);
				} 

				// Spawn an explosion
				if (explosionManager != null) {
				    RaycastHit hit;
                    // Casts from the player toward the node, up to 1000 units, and places the
                    // explosion where the ray first meets a collider. That collider may be
                    // something in front of the node.
                    if (Physics.Raycast (thePlayer.GetPlayerPosition (), transform.position-thePlayer.GetPlayerPosition(), out hit, 1000.0f)) {
                        // Hit the collider in raycast, create an explosion on the surface 
					    explosionManager.CreateExplosion (hit.point, Vector3.zero);
                    }
                    else {  
                        // Just put the explosion at the node's position
                        explosionManager.CreateExplosion (transform.position, Vector3.zero);
                    }
                        
				}
			}
		}
	}

    void Destroyed (Target target)
	{
        // The event follows the player taken from the node's group in Start.
        if (thePlayer.playerNumber == PlayerNumber.playerOne) {
            if (BossNodeDestroyedByP1Events != null) {
                BossNodeDestroyedByP1Events ();
            }
		} else {
		    if (BossNodeDestroyedByP2Events != null) {
                BossNodeDestroyedByP2Events ();
            }
        }

        DestroyedIndirectly (true);
	}

	void StartFlash()
	{
		Renderer nodeRenderer = nodePosition.gameObject.GetComponent<Renderer>();
		nodeRenderer.material = flash;
		flashTimer = kFlashDuration;
	}

	void EndFlash()
	{
		Renderer nodeRenderer = nodePosition.gameObject.GetComponent<Renderer>();
		nodeRenderer.material = originalMaterial;
	}
    
    /// <summary>
    /// Raised by the target's HitByPlayerEvents. The hit effect uses the same player-to-node
    /// raycast placement as the destruction explosion.
    /// </summary>
    public void Hit (Target targetSource) {
		StartFlash();

		// Instantiate a particle effect to denote its been hit (but not destroyed)
		if (hitEffectManager != null) {
			RaycastHit hit;
			if (Physics.Raycast (thePlayer.GetPlayerPosition (), transform.position-thePlayer.GetPlayerPosition(), out hit, 1000.0f)) {
				// Hit the collider in raycast, create an explosion on the surface 
                hitEffectManager.CreateExplosion (hit.point, Vector3.zero);
			}
			else {  
				// Just put the explosion at the node's position
                hitEffectManager.CreateExplosion (transform.position, Vector3.zero);
			}
		}       
    }
}
