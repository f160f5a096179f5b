/*
 * Marker component that PlayerManager finds in the scene; actionOnChildren says whether its object
 * shows in two-player mode, and CurrentMode records the last state applied.
 */
using UnityEngine;

public class MultiplayerSwitch : MonoBehaviour
{
	public enum MultiplayerAction
		{
		disabledForMultiplayer,
		enabledForMultiplayer,
		};
		
    public enum MultiplayerMode
		{
		disabled,
		enabled,
		notSet,
		};

    public MultiplayerAction actionOnChildren;
    
	/// <summary>
	/// Starts as notSet so the first SetStates pass applies a state whichever mode is chosen.
	/// </summary>
	private MultiplayerMode currentMode = MultiplayerMode.notSet;

	public MultiplayerMode CurrentMode
		{
        get
			{
			 return currentMode;
			}
		set
			{
		      currentMode = value;
			}
		}

	void Start()
		{
		}

	void Update ()
		{
		}
}
