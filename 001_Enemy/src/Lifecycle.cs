/*
 * Tracks which of four display stages the app is in; Create sets the stage to fullscreen through
 * Platform_Create. Each On hook logs the transition and forwards it to a platform stub that is
 * empty here. None of them change CurrentStage, which changes only through its setter.
 */
using UnityEngine;
using Steamworks;
using ZenraVik;

public class Lifecycle
{
	public enum LifecycleStage
	{
		windowed,
		fullscreen,
		suspended,
		constrained
	};
	LifecycleStage currentStage;

	public LifecycleStage CurrentStage
	{
		get { return currentStage; }
		set { currentStage = value; }
	}
	void OnFullscreen()
	{
		Platform.Log("App entered FULLSCREEN mode");
		Platform_OnFullscreen();
	}

	void OnContrained()
	{
		Platform.Log("App entered CONSTRAINED mode");
		Platform_OnContrained();
	}


	void OnSuspend()
	{
		Platform.Log("App being SUSPENDED");
		Platform_OnSuspend();
	}

	void OnResume(double seconds)
	{

		Platform.Log("App being RESUMED after {0} seconds of suspended!", seconds);
		Platform_OnResume(seconds);
	}

	/// <summary>
	/// Use Create rather than new: the constructor leaves currentStage at windowed, the enum's
	/// first value, and only Platform_Create sets fullscreen.
	/// </summary>
	public static Lifecycle Create()
	{
		// create all the pieces upon which this class is founded..
		Lifecycle instance = new Lifecycle();

		instance.Platform_Create();

		return instance;
	}

	public void Update()
	{
		Platform_Update();
	}
	

	//--------------------------------------------------
	//--------------------------------------------------
	// PLATFORM SPECIFIC FUNCTIONS FOLLOW
	//--------------------------------------------------
	//--------------------------------------------------



	void Platform_OnFullscreen()
	{
	}

	void Platform_OnContrained()
	{
	}

	void Platform_Create()
	{
		CurrentStage = LifecycleStage.fullscreen;
	}
	void Platform_Update()
	{

	}
	void Platform_OnSuspend()
	{
	}

	void Platform_OnResume(double seconds)
	{
	}
}
