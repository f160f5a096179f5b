/*
 * Turns every direct child of this object on or off once, in Awake, using the inspector flag that
 * matches the current platform value.
 */
using UnityEngine;

namespace ZenraVik
{
    // Simple boolean enabling/disabling based on platform
    public class PlatformFilter : MonoBehaviour 
	{ 
		public enum PlatformID {PC, XBoxOne, PlayStation4, 
            Steam,
			Snail
	}
		[Header("Which platforms should enable")]
		public bool PC = true;
		public bool XBoxOne = true;
		public bool PlayStation4 = true;
        public bool Steam = false;
		public bool Snail = false;
		
		/// <summary>
		/// Nothing in this class reassigns this, so Awake reads the Steam flag, which defaults to
		/// false and so deactivates the children.
		/// </summary>
		PlatformID PlatformType = PlatformID.Steam;

		// Enable or disable children
		void SetChildrenActive(bool bActive) {
		
			// Only direct children are switched; deeper descendants keep their own active flags
			// and follow their parent's state.
			int childCount = transform.childCount;
			for (int i=0; i<childCount; ++i) {
				Transform child = transform.GetChild(i);
				if (child != null) {
					child.gameObject.SetActive(bActive);
				}
			}
		}
		
		// Called during initialization of the script
		void Awake() {
		
			// A value with no matching case leaves the children untouched.
			switch ( PlatformType ) {
				case PlatformID.PC:
					SetChildrenActive( PC );
					break;
				case PlatformID.XBoxOne:
					SetChildrenActive( XBoxOne );
					break;
				case PlatformID.PlayStation4:
					SetChildrenActive( PlayStation4 );
					break;
                case PlatformID.Steam:
                    SetChildrenActive(Steam);
                    break;
				case PlatformID.Snail:
					SetChildrenActive(Snail);
					break;
			}
		}
	}
}
