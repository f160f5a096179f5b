/*
 * On start, picks the listed screen resolution with the greatest width, takes the height from that
 * same entry, and switches to it in full screen.
 */
using UnityEngine;

[AddComponentMenu("Scripts/ZenraVik/ScreenRes/ScreenResolution")]
public class ScreenResolution : MonoBehaviour 
	{
	void Start ()
		{
		Resolution [] resolutions = Screen.resolutions;

		var maxWidth = 0;
		var maxHeight = 0;

        foreach (Resolution res in resolutions)
 			{
 			// The comparison is strict, so among entries of equal width the first one listed
 			// supplies the height.
 			if (res.width > maxWidth)
 				{
 				maxWidth = res.width;
 				maxHeight = res.height;

                print("New higher resolution detected... " + maxWidth + "x" + maxHeight);
				}
 			}
        print("Setting resolution to " + maxWidth + "x" + maxHeight);
		Screen.SetResolution(maxWidth, maxHeight, true);
		}
}
