/*
 * Makes every UI Graphic under this object transparent, then after a delay fades them back up to
 * their captured colours, and can fade the master volume up alongside. OnEnable and Start both
 * restart the sequence through Rescan, so re-enabling the object replays it. Update counts down
 * the delay, then the fade, and starts the audio fade on the first fade frame.
 */
using UnityEngine;

public class UIFadeUpAll : MonoBehaviour {

    UnityEngine.UI.Graphic[] theGraphics;
    Color[] originalColors;
    Color[] startColors;

    [HeaderAttribute("UI Fade in parameters")]

    [TooltipAttribute("Number of seconds the fader waits before starting")]
    public float delayBeforeFade;

    [TooltipAttribute("Time it takes to fade up from to original colour")]
    public float fadeInDuration = 1.0f;
    [TooltipAttribute("When ticked, faded master volume up too")]
    public bool fadeUpAudioToo;

    float delay;
    float fade;
    bool fadeStarted;

    /// <summary>
    /// Restores colours from any earlier scan before capturing again, so the transparent colours
    /// set below are not recorded as originals.
    /// </summary>
    public void Rescan ()
    {
        // restore to original colours if already used
        if(theGraphics != null && theGraphics.Length > 0)
        {
            for (int i = 0; i < theGraphics.Length; i ++)
                theGraphics[i].color = originalColors[i];
        }

        theGraphics = GetComponentsInChildren<UnityEngine.UI.Graphic>();
        if ( theGraphics != null && theGraphics.Length > 0)
        {
            originalColors = new Color[theGraphics.Length];
            startColors = new Color[theGraphics.Length];
            for (int i = 0; i < theGraphics.Length; i ++)
            {
                // capture the starting colour and make the transparent colour using the same colour but with a=0.0f
                originalColors[i] = theGraphics[i].color;
                startColors[i] = originalColors[i];
                startColors[i].a = 0.0f;
                // Applied at once so the graphics do not appear at full colour during the delay.
                theGraphics[i].color = startColors[i];
            }
        }
    }

    void OnEnable()
    {
        Rescan();

        delay = delayBeforeFade;
        fade = fadeInDuration;
        fadeStarted = false;

        // Volume drops to zero here and stays there through the delay until Update starts the
        // audio fade.
        if (fadeUpAudioToo)
            ZenraVik.Platform.SetCurrentMasterVolume(0.0f);
    }

    void Start () {

        Rescan();

        delay = delayBeforeFade;
        fade = fadeInDuration;
        fadeStarted = false;

        if (fadeUpAudioToo)
            ZenraVik.Platform.SetCurrentMasterVolume(0.0f);
    }


    void Update () {

        if ( theGraphics != null && theGraphics.Length > 0)
        {
            if(delay> 0.0f)
            {
                delay -= Time.deltaTime;
            }
            else if( fade > 0.0f )
            {
                // The audio fade gets the remaining fade time once, so it runs alongside the
                // visual fade.
                if (!fadeStarted)
                {
                    if(fadeUpAudioToo )
                        ZenraVik.Platform.FadeAudioUp(fade);
                    
                    fadeStarted = true;
                }
                fade = Mathf.Max(0.0f, fade - Time.deltaTime);

                for (int i = 0; i < theGraphics.Length; i ++)
                    theGraphics[i].color = Color.Lerp(originalColors[i], startColors[i], Mathf.SmoothStep(0.0f, 1.0f, fade));
            }
        }
    }
}
