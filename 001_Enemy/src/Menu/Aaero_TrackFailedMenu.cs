/*
 * Runs the track-failed screen. OnEnable pauses the track, stops rumble, sets the game-over phase
 * and fades the audio up over one second. Update counts down the same second and then unfreezes
 * the game. Start fills the track, artist, difficulty, star and username labels. The quit response
 * loads the frontend scene with the track select phase in demo mode, or the main menu phase
 * otherwise.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;
using ZenraVik;

namespace Menu
{
    public class Aaero_TrackFailedMenu : BaseMenu
    {
        [Tooltip("Text item that displays the Players username")]
        public Text         footerUsernameText;

        [Tooltip("Text item that displays the Track's name")]
        public Text         trackName;

        [Tooltip("Text item that displays the Artist's name")]
        public Text         artistName;

        [Tooltip("Text item that displays the current difficulty mode")]
        public Text         difficultyMode;

        [Tooltip("Image representing the current difficulty mode's star")]
        public Image        difficultyStar;

        [Tooltip("Text item that displays the total stars earned by the player")]
        public Text         starCount;

        /// <summary>
        /// The one-second value serves as both the audio fade length and the delay before
        /// unfreezing; OnEnable resets it each time the menu appears.
        /// </summary>
        float               timer = 1.0f;

        public override void OnEnable()
        {
            timer = 1.0f;

            GameTrack track = GameTrack.Get();
            if (track != null)
            {
                track.PauseTrack(true);
            }

            Platform.RumbleOff();
            Platform.SetCurrentPhase(GamePhase.gameOverScreen);

            Platform.FadeAudioUp(timer);
        }

        public void OnDisable()
        {
        }

        /// <summary>
        /// Unity calls Start once per object, so the labels are filled on the first showing only.
        /// </summary>
        public override void Start()
        {
            base.Start();

            if (trackName != null)
            {
                trackName.text = Platform.GetCurrentTrackName();
            }

            if (artistName != null)
            {
                artistName.text = Platform.GetCurrentArtistName();
            }

            if (difficultyMode != null)
            {
                difficultyMode.text = Platform.GetCurrentDifficultyName();
            }

            if (difficultyStar != null)
            {
                difficultyStar.sprite = Platform.GetCurrentStarType();
            }

            if (starCount != null)
            {
                starCount.text = Platform.GetTotalStarsForDifficulty(Platform.GetCurrentDifficulty()).ToString();
            }


            if (footerUsernameText != null)
            {
                footerUsernameText.text = Platform.GetPlayer1User().GetName();
            }
        }

        /// <summary>
        /// The menu phase is set before the scene is selected, so the frontend knows which screen
        /// to open.
        /// </summary>
        public void RespondToQuitRequest()
        {
            if (Platform.IsDemoMode())
            {
                Platform.SetMenuPhase(GamePhase.trackSelect);
            }
            else
            {
                Platform.SetMenuPhase(GamePhase.mainMenu);
            }

            SelectScene(Platform.GetFrontendSceneName());
        }

        public override void Update()
        {
            base.Update();

            if (timer > 0.0f)
            {
                timer -= Time.deltaTime;
                // Unfreezes only on the frame the timer crosses zero; later frames skip this
                // because the timer is no longer positive.
                if (timer <= 0.0f)
                {
                    Platform.FreezeGame(false);
                }
            }
        }
    }
}
