/// <summary>
/// Two timing kinds, Straight and Triplet; Straight is value zero and so the default.
/// </summary>
public enum ETimingType
	{
		Straight,
		Triplet
	};
