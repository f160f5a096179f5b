/*
 * Each frame reads progress and accuracy from a PlayerScore and resizes a RawImage's UV rectangle
 * and a RectTransform's top-right anchor to match, keeping the UV origin saved at Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressBar : MonoBehaviour
{
    public RectTransform barToInfluence;
    public RawImage barImage;
    public PlayerScore scoringModule;
    private Rect origImageRect;
    public Rect barBoundingUVs = new Rect(0, 0, 1, 1);


    void Start()
    {
        origImageRect = new Rect(barImage.uvRect);
    }

    void Update()
    {
        if (scoringModule)
        {
            float progress = scoringModule.Progress;

            float accuracy = scoringModule.AccuracyForBar;

            Rect newSize = new Rect(origImageRect);
            // With the default bounds (0,0,1,1), progress 0.4 and accuracy 0.5 give width 0.4 and
            // height 0.525, since accuracy is stretched by 1.05 before clamping to 0..1.
            newSize.width = Mathf.Clamp01( barBoundingUVs.xMin + progress * barBoundingUVs.width);
            newSize.height = Mathf.Clamp01(barBoundingUVs.yMin + accuracy * barBoundingUVs.height * 1.05f);
            barImage.uvRect = newSize;
            barToInfluence.anchorMax = new Vector2(newSize.width, newSize.height);
		}
	}
}
