/*
 * Chooses the sprite that shows a logical controller button on screen. ControllerIconLayout holds
 * one sprite per button for a single controller family, and its GetSprite maps a ControllerButton
 * to the matching field. ControllerIconSettings keeps three such layouts and picks one on each
 * call. It uses the PS4 layout when a Platform exists and player one's controller reports
 * IsPlaystation, and otherwise the XBOXONE or PC layout, as PcUseXBoxOne decides.
 */
using ZenraVik;
using UnityEngine;

[System.Serializable]
public class ControllerIconLayout
{
	[Tooltip("Sprite for action button (menu select)")]
	public Sprite action;
	[Tooltip("Sprite for back button (menu back)")]
	public Sprite back;
	[Tooltip("Sprite for pause toggle button")]
	public Sprite pause;
	[Tooltip("Sprite for weapon-fire")]
	public Sprite weaponFire;
	[Tooltip("Sprite for weapon-disengage")]
	public Sprite weaponDisengage;
	[Tooltip("Sprite for ship movement action (left stick)")]
	public Sprite shipMovement;
	[Tooltip("Sprite for reticle movement (right stick)")]
	public Sprite reticleMovement;
	[Tooltip("Sprite for menu up")]
	public Sprite menuUP;
	[Tooltip("Sprite for menu down")]
	public Sprite menuDOWN;
	[Tooltip("Sprite for menu left")]
	public Sprite menuLEFT;
	[Tooltip("Sprite for menu right")]
	public Sprite menuRIGHT;
	[Tooltip("Sprite for switch profile or filter type")]
	public Sprite switchSetting;
	[Tooltip("Sprite for show profile")]
	public Sprite showProfile;

	public Sprite GetSprite(ControllerButton theButton)
	{
		// Starting from the action sprite means any button value that falls to the default case
		// gets the action sprite.
		Sprite retVal = action;

		switch(theButton)
		{
			case ControllerButton.Action:
			{
				retVal = action;
				break;
			}
			case ControllerButton.Back:
			{
				retVal = back;
				break;
			}
			case ControllerButton.Pause:
			{
				retVal = pause;
				break;
			}
			case ControllerButton.WeaponFire:
			{
				retVal = weaponFire;
				break;
			}
			case ControllerButton.WeaponDisengage:
			{
				retVal = weaponDisengage;
				break;
			}
			case ControllerButton.ShipMovement:
			{
				retVal = shipMovement;
				break;
			}
			case ControllerButton.ReticleMovement:
			{
				retVal = reticleMovement;
				break;
			}
			case ControllerButton.MenuUp:
			{
				retVal = menuUP;
				break;
			}
			case ControllerButton.MenuDown:
			{
				retVal = menuDOWN;
				break;
			}
			case ControllerButton.MenuLeft:
			{
				retVal = menuLEFT;
				break;
			}
			case ControllerButton.MenuRight:
			{
				retVal = menuRIGHT;
				break;
			}
			case ControllerButton.ShowProfile:
			{
				retVal = showProfile;
				break;
			}
			case ControllerButton.SwitchSetting:
			{
				retVal = switchSetting;
				break;
			}
			default:
			{
				break;
			}
		}

		return retVal;
	}
};

[System.Serializable]
public class ControllerIconSettings
{
	/// <summary>
	/// All three layouts are read without null checks, so any layout that can be chosen must be
	/// assigned.
	/// </summary>
	public ControllerIconLayout PC;
	public ControllerIconLayout XBOXONE;
	public ControllerIconLayout PS4;

	[Tooltip("Determines if the PC version should use XBox icons for MS demos and suchlike")]
	public bool PcUseXBoxOne = true;

	/// <summary>
	/// Fallback for every non-PlayStation outcome, including no Platform or no player-one
	/// controller, so the flag matters beyond PC hardware.
	/// </summary>
	Sprite DefaultPC(ControllerButton theButton)
	{
		if(PcUseXBoxOne)
		{
			return XBOXONE.GetSprite(theButton);
		}
		else
		{
			return PC.GetSprite(theButton);
		}
	}

	public Sprite GetSprite(ControllerButton theButton)
	{
		Platform p = Platform.Get();
		// The platform and the controller may each be absent; either case skips the PlayStation
		// check and uses the fallback.
		if(p != null)
		{
			Controller c = Platform.GetPlayer1Controller();
			if (c != null && (c.IsPlaystation()))
			{
				return PS4.GetSprite(theButton);
			}
		}

		return DefaultPC(theButton);
	}
}
