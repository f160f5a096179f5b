using UnityEngine.EventSystems;

namespace Menu
{
	/// <summary>
	/// The menus' input module. Menus switch it off and on (BaseMenu.TurnOffMenuInputs and
	/// TurnOnMenuInputs) to stop and restart navigation; the moving and clicking are the standard
	/// module's.
	/// </summary>
	public class ZenraVikInputModule : StandaloneInputModule
	{
	}
}
