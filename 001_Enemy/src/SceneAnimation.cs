/*
 * Scrubs every child Animator to the music. Each frame, state "Take 001" is replayed at music
 * seconds divided by the length of the current layer-0 clip.
 */
using UnityEngine;

[AddComponentMenu("Scripts/ZenraVik/SceneAnimation/SceneAnimation")]
public class SceneAnimation : MonoBehaviour
{

    GameTrack gameTrack;
    Animator[] animatorArray;




    // Use this for initialization
	void Start ()
    {
        animatorArray = this.GetComponentsInChildren<Animator>(true);

        gameTrack = GameTrack.Get();
	}
	
	// Update is called once per frame
	void Update ()
    {
        float dt = gameTrack.musicTime / 1000.0f;

        foreach (Animator anim in this.animatorArray)
        {
            AnimatorClipInfo[] anims = anim.GetCurrentAnimatorClipInfo(0);
            if ( anims.Length > 0)
            {
                // Example: 30 s into the music with a 60 s clip plays at 0.5; past the clip's end
                // it holds at 1.
                float tf = Mathf.Clamp01(dt / anims[0].clip.length);

                anim.Play("Take 001", 0, tf);
            }
        }
    }
}
