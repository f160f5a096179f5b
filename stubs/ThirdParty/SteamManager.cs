// Stand-in for the Steamworks.NET helper script SteamManager: a component that starts the Steam stand-in when it wakes. Platform adds one when Initialized is false; the game itself pumps SteamAPI.RunCallbacks.
using UnityEngine;
using Steamworks;

public class SteamManager : MonoBehaviour
{
	static SteamManager s_instance;

	public static bool Initialized { get; private set; }

	void Awake()
	{
		if (s_instance != null && s_instance != this)
		{
			return;
		}
		s_instance = this;
		Initialized = SteamAPI.Init();
	}

	void OnDestroy()
	{
		if (s_instance == this)
		{
			s_instance = null;
			Initialized = false;
			SteamAPI.Shutdown();
		}
	}
}
