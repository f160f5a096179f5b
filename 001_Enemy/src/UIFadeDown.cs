/*
 * Fades one UI Graphic from its starting colour to that colour at zero alpha after an optional
 * delay, counting two timers down in Update.
 */
using UnityEngine;

public class UIFadeDown : MonoBehaviour {

    UnityEngine.UI.Graphic theGraphic;
    Color originalColor;
    Color endColor;

    [HeaderAttribute("UI Fade in parameters")]

    [TooltipAttribute("Number of seconds the fader waits before starting")]
    public float delayBeforeFade;

    float delay;
    float fade;


    [TooltipAttribute("Time it takes to fade up from to original colour")]
    public float fadeInDuration = 1.0f;

    void Start () {
        theGraphic = GetComponent<UnityEngine.UI.Graphic>();
        if ( theGraphic )
        {
            // capture the starting colour and make the transparent colour using the same colour but with a=0.0f
            originalColor = theGraphic.color;
            endColor = originalColor;
            endColor.a = 0.0f;
        }

        delay = delayBeforeFade;
        fade = fadeInDuration;
    }


    void Update () {

        if ( theGraphic )
        {
            if(delay> 0.0f)
            {
                delay -= Time.deltaTime;
            }
            else if( fade > 0.0f )
            {
                fade = Mathf.Max(0.0f, fade - Time.deltaTime);
                // The remaining seconds are the blend factor, which Color.Lerp clamps to 0–1; with
                // 0.4 s left the alpha is 40% of the original, and at zero the graphic is fully
                // transparent.
                theGraphic.color = Color.Lerp(endColor, originalColor, fade);
            }
        }
    }
}
