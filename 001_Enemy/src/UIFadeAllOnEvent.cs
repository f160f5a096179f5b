/*
 * Fades every UI Graphic under this object together, between its captured colour and the same
 * colour at zero alpha. StartFadeUp or StartFadeDown sets a duration and a timer that Update
 * counts down, and Alpha turns the remaining time into a blend factor applied to each graphic.
 * Rescan rebuilds the graphic list and both colour arrays.
 */
using UnityEngine;

public class UIFadeAllOnEvent : MonoBehaviour
{
    UnityEngine.UI.Graphic[] theGraphics;
    Color[] originalColors;
    Color[] fadedColors;

    [HeaderAttribute("UI Fade in parameters")]
    float fadeDuration = 1.0f;

    FadeState fadeState;
    float fadeTimer;

    enum FadeState
    {
        none,   // not fading, ignore
        up,     // start out invisible, fade up to original colour
        down,   // start at original colour fade to transparent
    }

    /// <summary>
    /// Remaining time over duration: fading down with duration 2 and 0.5 s left gives 0.25, while
    /// fading up gives 0.75. With no fade started it is 1, so graphics keep their original colours.
    /// </summary>
    float Alpha
    {
        get
        {
            if (fadeState == FadeState.down)
                return Mathf.Clamp01(fadeTimer / fadeDuration);
            else if (fadeState == FadeState.up)
                return 1.0f - Mathf.Clamp01(fadeTimer / fadeDuration);

            return 1.0f;
        }
    }

    public void StartFadeUp(float seconds)
    {
        fadeDuration = seconds;
        fadeTimer = seconds;
        fadeState = FadeState.up;
    }

    public void StartFadeDown(float seconds)
    {
        fadeDuration = seconds;
        fadeTimer = seconds;
        fadeState = FadeState.down;
    }

    /// <summary>
    /// Puts previously found graphics back to their original colours first, so the new capture does
    /// not record a partly faded colour as original.
    /// </summary>
    public void Rescan()
    {
        if (theGraphics != null && theGraphics.Length > 0)
        {
            for (int i = 0; i < theGraphics.Length; i++)
                theGraphics[i].color = originalColors[i];
        }

        theGraphics = GetComponentsInChildren<UnityEngine.UI.Graphic>();
        if (theGraphics != null && theGraphics.Length > 0)
        {
            originalColors = new Color[theGraphics.Length];
            fadedColors = new Color[theGraphics.Length];
            for (int i = 0; i < theGraphics.Length; i++)
            {
                originalColors[i] = theGraphics[i].color;
                fadedColors[i] = originalColors[i];
                fadedColors[i].a = 0.0f;
            }
        }
    }

    void Start()
    {
        Rescan();
        fadeTimer = 0.0f;
    }

    void Update()
    {
        if (theGraphics != null && theGraphics.Length > 0)
        {
            // Once the timer reaches zero, a down fade stays transparent and an up fade stays
            // fully visible until another Start call.
            fadeTimer = Mathf.Max(0.0f, fadeTimer - Time.deltaTime);
            for (int i = 0; i < theGraphics.Length; i++)
                theGraphics[i].color = Color.Lerp(fadedColors[i], originalColors[i], Alpha);
        }
    }
}
