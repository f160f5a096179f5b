/// <summary>
/// idle is zero, so an unset phase field reads as idle.
/// </summary>
public enum ProjectilePhase // used to switch between projectile states
	{idle, launching, buildUp, attack, destroyed, missed}
