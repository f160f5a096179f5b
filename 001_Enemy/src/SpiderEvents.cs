/*
 * Spawns a foot-impact explosion at each foot of one leg set per FootImpact call, and ignores
 * further calls until more than 10 frames after the last accepted one.
 */
using UnityEngine;

public class SpiderEvents : MonoBehaviour {
    public enum Legs {
        Set1,
        Set2
    };

    [Tooltip("Transform locations for the end of the feet in set 1")]
    public Transform[] feetLocationsSet1;

    [Tooltip("Transform locations for the end of the feet in set 2")]
    public Transform[] feetLocationsSet2;

    [Tooltip("Explosion effect manager that will be used for foot impacts")]
    public ExplosionManager footfallManager;

    private int footImpactFrame;

	// Use this for initialization
	void Start () {
        footImpactFrame = 0;
	}

    public void FootImpact(int legs)
    {
        if (footImpactFrame == 0)
        {
            if (footfallManager)
            {
                // A value of 1 picks set 1; any other value picks set 2.
                var feetList = (legs == 1) ? feetLocationsSet1 : feetLocationsSet2;
                foreach (var foot in feetList)
                {
                    footfallManager.CreateExplosion(foot.position, Vector3.zero);
                }
            }
            footImpactFrame = Time.frameCount;
        }
    }

	void Update () {
        // Clears the block so FootImpact accepts the next impact.
        if ((Time.frameCount - footImpactFrame) > 10)
        {
            footImpactFrame = 0;
        }
    }
}
