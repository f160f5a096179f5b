/*
 * Declares the game's screens and play phases; splash has value zero, so an uninitialised
 * GamePhase reads as splash.
 */
namespace ZenraVik
{
	public enum GamePhase
	{
		splash,
		credits,
		mainMenu,
		settingsMenu,
		shipSelectMenu,
		audioMenu,
		languageMenu,
		difficultySelect,
		trackSelect,
		/// <summary>
		/// The five tutorial phases take values 9 through 13.
		/// </summary>
		tutorial_introVideo,
		tutorial_waitingToStart,
		tutorial_pause,
		tutorial_inPlay,
		tutorial_results,
		waitingForStart,
		trackPlaying,
		mustLogIn,
		aquireController,
		aquireUser,
		pauseMenu,
		resultsScreen,
		gameOverScreen,
		loadingScreen
	}
}
