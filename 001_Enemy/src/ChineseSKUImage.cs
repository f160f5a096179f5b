/*
 * Swaps this object's Image sprite for the Chinese sprite once the platform reports the Chinese
 * SKU, retrying each frame until it does; swapped marks the swap as done.
 */
using UnityEngine;

using UnityEngine.UI;

using ZenraVik;

public class ChineseSKUImage : MonoBehaviour
{

    Image theImage;

    [Tooltip("This is the replacement Chinese version used for the Chinese SKU of the builds")]
    public Sprite chineseVersion;

    bool swapped = false;

    void SwapImage()
    {
        if (Platform.IsChineseSKU() == true)
        {
            theImage.sprite = chineseVersion;
            swapped = true;
        }
    }


    void OnEnable()
    {
        // Reset on each enable, so the check runs again.
        swapped = false;

        theImage = GetComponent<Image>();
        if (theImage == null || chineseVersion == null)
        {
            // With no Image or no replacement sprite, counting as swapped stops Start and Update
            // from trying.
            swapped = true;
        }
    }

    // Use this for initialization
    void Start ()
    {
        if (swapped == false)
        {
            SwapImage();
        }
    }

    // Update is called once per frame
    void Update ()
    {
        // If not yet swapped, keep trying
        if (swapped == false)
        {
            SwapImage();
        }
    }
}
