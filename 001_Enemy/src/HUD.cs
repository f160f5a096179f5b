using UnityEngine;
using UnityEngine.SceneManagement;

/// Entry point for generalised and unspecific UX and UI. Encapsulates data for what is visible in game.
public class HUD : MonoBehaviour
{
	public bool initiallyHidden = true;
	
	// Tracks whether HUD is currently visible or not.
	[HideInInspector]
	public bool isActive;

	private GameTrack gameTrack;

	/// Set HUD Visibility.
	private void SetHUDVisibility(bool showFlag)
	{
		isActive = showFlag;
		if ( gameTrack )
		{
			gameTrack.HUDVisibility = showFlag;
		}
	}

	public bool IsActive { get { return isActive; } }

	public void Show() { SetHUDVisibility(true); }

	public void Hide() { SetHUDVisibility( false); }

	// Use this for initialization
	void Start ()
	{
		// The track is fetched before setting the initial visibility so the state reaches it.
		// Without a track, only isActive changes.
		gameTrack = GameTrack.Get();
		SetHUDVisibility(!initiallyHidden);
	}
}
