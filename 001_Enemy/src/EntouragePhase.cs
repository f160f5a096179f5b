/// <summary>
/// Four entourage phases, from idle through destroyed; idle is value zero and so the default.
/// </summary>
public enum EntouragePhase
	{idle, launching, protecting, destroyed}
