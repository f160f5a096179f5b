namespace Enemy
{
	//	List of all the different "phases" a moving enemy can be in.
	public enum MovementPhase
	{
		/// <summary>
		/// Values run 0 to 5 in declaration order, so inserting renumbers later phases.
		/// </summary>
		not_yet_active,
		intro,
		holding,
		outro,
		swandive,
		completed
	}
}
