/*
 * At Start, moves this object and every child Transform to its local position plus startOffset.
 * After a delay, it slides them all back together on one shared countdown.
 */
using UnityEngine;

public class UIScrollInAll : MonoBehaviour {

    Vector3[] finalPositions;
    Vector3[] startPositions;


    [HeaderAttribute("UI Scroll in parameters")]

    [TooltipAttribute("Number of seconds the scroller waits before starting")]
    public float delayBeforeScroll;

    [TooltipAttribute("Offset of item at start")]
    public Vector3 startOffset = new Vector3(200.0f, 0.0f, 0.0f);


    float delay;
    float scroll;


    [TooltipAttribute("Time it takes to scroll in to original position")]
    public float scrollInDuration = 1.0f;

    Transform[] theTransforms;

    void Start () {
        // The result includes this object's own Transform; because child positions are local to
        // their parents, a child's displacement during the scroll combines its own offset with
        // those of its ancestors.
        theTransforms = GetComponentsInChildren<Transform>();
        if ( theTransforms != null && theTransforms.Length > 0)
        {
            finalPositions = new Vector3[theTransforms.Length];
            startPositions = new Vector3[theTransforms.Length];
            for (int i = 0; i < theTransforms.Length; i ++)
            {
                // starting positions offset from final
                finalPositions[i] = theTransforms[i].localPosition;
                startPositions[i] = finalPositions[i] + startOffset;

                // set to start position so doesn't 'pop' on first frame
                theTransforms[i].localPosition = startPositions[i];
            }
        }

        delay = delayBeforeScroll;
        scroll = scrollInDuration;
    }


    void Update () {

        if (theTransforms != null)
        {
            if(delay> 0.0f)
            {
                delay -= Time.deltaTime;
            }
            else if( scroll > 0.0f )
            {
                // One timer drives every Transform, and Vector3.Lerp clamps the remaining seconds
                // to 0–1 as the blend toward each start position.
                scroll = Mathf.Max(0.0f, scroll - Time.deltaTime);
                for (int i = 0; i < theTransforms.Length; i ++)
                    theTransforms[i].localPosition = Vector3.Lerp(finalPositions[i], startPositions[i], scroll);
            }
        }
    }
}
