/*
 * Holds references to the results, track-failed, pause, controller, user and login menus, plus the
 * colours for each menu item state; IsValid reports whether the four core menus are assigned.
 */
using UnityEngine;

[System.Serializable]
public class MenuSettings
{
	[Tooltip("The results screen used for single-player mode")]
	public Menu.BaseMenu resultsMenuOnePlayer;

	[Tooltip("The menu for in-game track failure")]
	public Menu.Aaero_TrackFailedMenu trackFailedMenu;

	[Tooltip("The pause menu for in-game pause screen")]
	public Menu.BaseMenu pauseMenu;

	[Tooltip("The menu screen presented when the controller of the primary player is unknown or disconnected.")]
	public Menu.AquireControllerMenu aquireControllerMenu;

	[Tooltip("The menu screen presented when the user of the primary player is unknown or logs out.")]
	public Menu.AquireUserMenu aquireUserMenu;

	[Tooltip("The menu screen presented when the user dismisses an request to log in.")]
	public Menu.Aaero_MustLogInToPlay userMustLogInMenu;

	[Header("Menu colour settings")]

	[Header("Menu item backgrounds")]
	[Tooltip("")]
	public Color menuItemBackground_Selected = new Color(1.000f, 1.000f, 1.000f, 1.000f);
	[Tooltip("")]
	public Color menuItemBackground_Available = new Color(1.000f, 1.000f, 1.000f, 0.500f);
	[Tooltip("")]
	public Color menuItemBackground_Unavailable = new Color(1.000f, 1.000f, 1.000f, 0.250f);

	[Header("Menu item foregrounds")]
	[Tooltip("")]
	public Color menuItemForeground_Selected = new Color(0.000f, 0.000f, 0.000f, 1.000f);
	[Tooltip("")]
	public Color menuItemForeground_Available = new Color(0.333f, 0.333f, 0.333f, 1.000f);
	[Tooltip("")]
	public Color menuItemForeground_Unavailable = new Color(0.666f, 0.666f, 0.666f, 1.000f);

	public void ValidationReport()
	{
	}


	public bool IsValid()
	{
		bool bValid = true;
		
		// trackFailedMenu and userMustLogInMenu are not checked, so a configuration missing either
		// one still reports valid.
		if(resultsMenuOnePlayer == null || pauseMenu == null || aquireControllerMenu == null || aquireUserMenu == null)
		{
			bValid = false;
		}
		
		return bValid;
	}
};
