/// <summary>
/// Thirteen named controller inputs, covering actions, weapon, movement, menu directions, settings
/// and profile.
/// </summary>
public enum ControllerButton
{
	Action,
	Back,
	Pause,
	WeaponFire,
	WeaponDisengage,
	ShipMovement,
	ReticleMovement,
	MenuUp,
	MenuDown,
	MenuLeft,
	MenuRight,
	SwitchSetting,
	ShowProfile
}
