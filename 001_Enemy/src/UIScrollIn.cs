/*
 * Slides this object in from its local position plus startOffset back to where it was placed,
 * after an optional delay, using two countdown timers.
 */
using UnityEngine;

public class UIScrollIn : MonoBehaviour {

    Vector3 finalPosition;
    Vector3 startPosition;

    [HeaderAttribute("UI Scroll in parameters")]

    [TooltipAttribute("Number of seconds the scroller waits before starting")]
    public float delayBeforeScroll;

    [TooltipAttribute("Offset of item at start")]
    public Vector3 startOffset = new Vector3(200.0f, 0.0f, 0.0f);


    float delay;
    float scroll;


    [TooltipAttribute("Time it takes to scroll in to original position")]
    public float scrollInDuration = 1.0f;

    Transform theTransform;

    void Start () {
        theTransform = GetComponent<Transform>();
        if ( theTransform )
        {
            finalPosition = theTransform.localPosition;
            startPosition = finalPosition + startOffset;
        }
        // set to start position so doesn't 'pop' on first frame
        theTransform.localPosition = startPosition;

        delay = delayBeforeScroll;
        scroll = scrollInDuration;
    }


    void Update () {

        if (theTransform)
        {
            if(delay> 0.0f)
            {
                delay -= Time.deltaTime;
            }
            else if( scroll > 0.0f )
            {
                scroll = Mathf.Max(0.0f, scroll - Time.deltaTime);
                // The remaining seconds are the blend factor toward the start, clamped by
                // Vector3.Lerp: with the default x offset of 200 and 0.5 s left, the object sits
                // 100 units right of its final spot.
                theTransform.localPosition = Vector3.Lerp(finalPosition, startPosition, scroll);
            }
        }
    }
}
