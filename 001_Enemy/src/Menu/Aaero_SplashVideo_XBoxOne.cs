/*
 * Holds inspector settings for a splash movie menu: file name, pre-play delay, post-play hold,
 * fade image with its timing and colours, and a following scene name defaulting to MenuScene.
 */
using UnityEngine;
using ZenraVik;

namespace Menu
{
[System.Serializable]
public class Aaero_SplashVideo_XBoxOne:BaseMenu
	{
    public string m_movieFileName;
	public float m_prePlaybackDelayTime;
	public float m_postPlaybackHoldTime;

    public int m_movieWidth;
    public int m_movieHeight;

    public UnityEngine.UI.Image m_fadeImage;
    public float m_postPlaybackFadeTime = 1.0f; 
    public Color m_preFadeColour = Color.black;
    public Color m_postFadeColour = Color.black;

	public string followingScene = "MenuScene";
	}	
}
