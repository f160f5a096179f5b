/// <summary>
/// Four difficulty levels; normalDifficulty is zero and the default, and chilloutDifficulty comes
/// last, at three.
/// </summary>
public enum GameDifficulty {normalDifficulty, advancedDifficulty,
	masterDifficulty, chilloutDifficulty}
