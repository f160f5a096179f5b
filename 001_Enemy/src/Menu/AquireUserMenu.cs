using UnityEngine;
using ZenraVik;
namespace Menu
{
    [System.Serializable]
    public class AquireUserMenu : BaseMenu
    {
        public AquireUserMenu()
        {
        }
        public override void OnEnable()
        {
            // Pausing the track and disabling menu input while the account picker is up stops
            // navigation and music running behind the dialog.
            PauseTrack();
            TurnOffMenuInputs();
        }

        public void OnDisable()
        {
            ResumeTrack();
            TurnOnMenuInputs();
        }

        public override void Update()
        {
            base.Update();

            // Re-asserted every frame, so the phase is restored even if something else changes it
            // while the picker is open.
            if (Platform.GetCurrentPhase() != GamePhase.aquireUser)
            {
                Platform.SetCurrentPhase(GamePhase.aquireUser);
            }

            Platform thePlatform = Platform.Get();
            // A true result means the picker closed with a choice, so this menu leaves on that
            // frame.
            if (thePlatform.UpdateAccountPickerDialog() == true)
            {
                // Something has been picked, so we can go back to the previous menu without any delay.
                if (MENU_CanGoBack())
                {
                    MENU_BackToPrevious();
                }
                else
                {
                    // If for any reason we got here without a previous menu, exit
                    Debug.Log("JUst dismissing this menu as there's nothing to go back to...");
                    Dismiss();
                }
            }
        }
    }
}
