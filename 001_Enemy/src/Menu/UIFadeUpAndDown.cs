using UnityEngine;

namespace Menu
{
/// <summary>
/// Fades a Graphic in, holds, fades it out, then lets an optionally preloaded scene activate.
/// </summary>
public class UIFadeUpAndDown : BaseMenu {

    UnityEngine.UI.Graphic theGraphic;
    Color originalColor;
    Color fadeColour;

    [HeaderAttribute("UI Fade Up and Down parameters")]

    [TooltipAttribute("Number of seconds the fader waits before starting")]
    public float delayBeforeFadeIn = 0.2f;

    [TooltipAttribute("Time it takes to fade up from to original colour")]
    public float fadeInDuration = 1.0f;

    [TooltipAttribute("Delay before fading back out")]
    public float fadeOutDelay = 4.0f;

    [TooltipAttribute("Time it takes to fade out to zero-alpha")]
    public float fadeOutDuration = 0.5f;

    [TooltipAttribute("Optional scene to load on completion...")]
    public string followingScene = string.Empty;

    // countdown timer
    float elapsedTime;

    // to support scene progression
    AsyncOperation asyncOp;

    public override void Start () {
        theGraphic = GetComponent<UnityEngine.UI.Graphic>();
        if ( theGraphic )
        {
            // capture the starting colour and make the transparent colour using the same colour but with a=0.0f
            originalColor = theGraphic.color;
            fadeColour = originalColor;
            fadeColour.a = 0.0f;
        }

        // The scene load starts now but activation is held back until the fade-out has finished.
        if (followingScene != null && followingScene.Length > 0)
        {
            asyncOp = SelectSceneWithReturn(followingScene);
            // stop it proceeding immediately
            if (asyncOp != null)
                asyncOp.allowSceneActivation = false;
        }

        // set alpha to 0 to start with
        theGraphic.color = fadeColour;
        // start in the never-never for delayBeforeFadeIn seconds
        elapsedTime = -10.0f;
    }

    // operations on time
    public override void Update () {

        if ( theGraphic )
        {
            elapsedTime += Time.deltaTime;
            if (elapsedTime < 0.0f)
                elapsedTime = 0.0f;

            // will be in time set as;     (0)   delayBeforeFadeIn    fadeInDuration   fadeOutDelay  fadeOutDuration  (inf)
            float timeForFadeIn = delayBeforeFadeIn;
            float timeForFadeOut = timeForFadeIn + fadeInDuration;
            float timeForSceneLoad = timeForFadeOut + fadeOutDelay;
            float timeForEnd = timeForSceneLoad + fadeOutDuration;

            if( elapsedTime - timeForFadeIn < 0.0f)     // it's delay period so might change as it gets nearer 0
            {
                Debug.Log(string.Format("DELAY   t: {0}  et({1})", elapsedTime, elapsedTime - timeForFadeIn));
            }
            else if (elapsedTime - timeForFadeOut < 0.0f)   // fade in period completing, so normalise the fade duration
            {
                // f goes from 1 to 0 across the fade-in; SmoothStep(1,0,f) turns that into 0 to 1
                // so the colour rises to the original.
                float f = Mathf.Clamp01((timeForFadeOut - elapsedTime) / fadeInDuration);

                theGraphic.color = Color.Lerp(fadeColour, originalColor, Mathf.SmoothStep(1.0f, 0.0f, f));
            }
            else if( elapsedTime - timeForSceneLoad < 0.0f )    // second delay, fixed so do nothing
            {
            }
            else if( elapsedTime - timeForEnd < 0.0f )      // fade out period
            {
                // f goes from 1 to 0 here too, and SmoothStep(0,1,f) carries the colour down from
                // original to transparent.
                float f = Mathf.Clamp01((timeForEnd - elapsedTime) / fadeOutDuration);

                theGraphic.color = Color.Lerp(fadeColour, originalColor, Mathf.SmoothStep(0.0f, 1.0f, f));
            }
            else    // trigger scene change once and once only
            {
                // This branch runs every frame after the end; setting the flag again has no
                // further effect once activation is allowed.
                if (asyncOp != null)
                    asyncOp.allowSceneActivation = true;
            }
        }
    }
}
}
