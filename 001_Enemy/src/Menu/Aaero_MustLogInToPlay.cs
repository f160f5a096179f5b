/*
 * Shows a login-required notice that pauses the track and menu inputs while enabled and closes on
 * Select or Back, going back if it can, otherwise dismissing.
 */
using UnityEngine.UI;

namespace Menu
{
	public class Aaero_MustLogInToPlay : BaseMenu
	{
		private ZenraVik.Controller controller;

		public override void OnEnable()
		{
			this.PauseTrack();
			this.TurnOffMenuInputs();
		}

		public void OnDisable()
		{
			this.ResumeTrack();
			this.TurnOnMenuInputs();
		}

		public override void Start()
		{
			base.Start();
		}

		public override void Update()
		{
			base.Update();

			if (ZenraVik.Platform.GetCurrentPhase() != ZenraVik.GamePhase.mustLogIn)
			{
				ZenraVik.Platform.SetCurrentPhase(ZenraVik.GamePhase.mustLogIn);
			}

			// The controller is fetched fresh every frame; with none, input is ignored.
			controller = ZenraVik.Platform.GetPlayer1Controller();
			if (controller != null)
			{
				if (controller.SelectPressed || controller.BackPressed)
				{
					if (MENU_CanGoBack())
					{
						MENU_BackToPrevious();
					}
					else
					{
						Dismiss();
					}
				}
			}
		}
	}
}
