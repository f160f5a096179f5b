using UnityEngine;

/// <summary>
/// Fades one Graphic in from zero alpha to its own colour after an optional delay.
/// </summary>
public class UIFadeUp : MonoBehaviour {

    UnityEngine.UI.Graphic theGraphic;
    Color originalColor;
    Color startColor;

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
            startColor = originalColor;
            startColor.a = 0.0f;
        }
        // set colour to transparent so doesn't 'pop' on first frame
        theGraphic.color = startColor;

        delay = delayBeforeFade;
        // As in UIFadeDown, the remaining time is the lerp factor, so durations above 1 stay
        // transparent until the last second.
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
                // The factor runs from fade down to 0, so the graphic ends exactly at
                // originalColor.
                theGraphic.color = Color.Lerp(originalColor, startColor, fade);
            }
        }
    }
}
