// Stand-in for the engine's UnityEngine.Video namespace, which a game file imports without using its types: the video asset type alone.
namespace UnityEngine.Video
{
	public class VideoClip : Object
	{
	}
}
