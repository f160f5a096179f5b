using UnityEngine;

public class UIFadeOnEvent : MonoBehaviour {

    UnityEngine.UI.Graphic theGraphic;
    Color originalColor;

    // Fade state tracking
    FadeState fadeState;
    float fadeTimer;

    enum FadeState
    {
        none,   // not fading, ignore
        up,     // start out invisible, fade up to original colour
        down,   // start at original colour fade to transparent
    }

    /// <summary>
    /// With this unticked, Start replaces the colour with transparent black, so any inspector value
    /// is ignored.
    /// </summary>
    [TooltipAttribute("If checked, the 'Colour' field is used as the colour applied to the UI component, faded to in StartFadeDown or faded from in StartFadeUp. Otherwise, FadeDown makes transparent FadeUp appears FROM transparent")]
    public bool useColour;
    [TooltipAttribute("If required, the colour to fade up or down to.")]
    public Color colour = Color.white;

    // Calculated alpha value
    float Alpha
    {
        get
        {
            // Alpha of 1 shows the original colour and 0 shows the fade colour, because Update
            // lerps from colour to originalColor.
            if (fadeState == FadeState.down)
                return Mathf.Clamp01(fadeTimer / fadeDuration);
            else if (fadeState == FadeState.up)
                return 1.0f - Mathf.Clamp01(fadeTimer / fadeDuration);

            return 1.0f;
        }
    }

    [HeaderAttribute("UI Fade in parameters")]
    float fadeDuration = 1.0f;

    /// <summary>
    /// Called to make object start out invisible and then fade up to normal visible.
    /// </summary>
    /// <param name="seconds">The duration spent fading up</param>
    public void StartFadeUp(float seconds)
    {
        // Both methods restart from the full duration, so calling one mid-fade jumps rather than
        // continuing from the current colour.
        fadeDuration = seconds;
        fadeTimer = seconds;
        fadeState = FadeState.up;
    }

    /// <summary>
    /// Called to make the object fade down from normal visible to invisible.
    /// </summary>
    /// <param name="seconds">The duration spent fading down</param>
    public void StartFadeDown(float seconds)
    {
        fadeDuration = seconds;
        fadeTimer = seconds;
        fadeState = FadeState.down;
    }

    void Start ()
    {
        theGraphic = GetComponent<UnityEngine.UI.Graphic>();
        // The fade colour is only replaced when a Graphic exists; without one Update does nothing.
        if ( theGraphic )
        {
            // Capture the normal alpha colour
            originalColor = theGraphic.color;
            if (useColour == false)
            {
                colour = Color.black;
                colour.a = 0.0f;
            }
        }
        // Starts with no fade, so the graphic shows its original colour until StartFadeUp or
        // StartFadeDown is called.
        fadeTimer = 0.0f;
    }
	

	void Update () {
        if ( theGraphic )
        {
            fadeTimer = Mathf.Max(0.0f, fadeTimer - Time.deltaTime);
            theGraphic.color = Color.Lerp(colour, originalColor, Alpha);
        }
	}
}
