/*
 * Holds inspector settings for an attract-mode movie: file name, target RawImage, objects to
 * disable, and a default 1920x1080 size.
 */
using UnityEngine;
using ZenraVik;

namespace Menu
{
[System.Serializable]
public class Aaero_Attract_XBoxOne:MonoBehaviour 
	{
    public string m_movieFileName;
	public UnityEngine.UI.RawImage m_videoImage;
	public GameObject[] objectsToDisable;

    public int m_movieWidth = 1920;
    public int m_movieHeight = 1080;
	}	
}
