using UnityEngine;

namespace ZenraVik
{
    public class Player
    {
        /// <summary>
        /// Returns a new Player with both references null, so IsValid is false until a controller
        /// and user are assigned.
        /// </summary>
        public static Player Create()
        {
            Player platform = null;

            platform = new Player();
            
            return platform;
        }

        // We are not saying if the user is signed in or not here, just a valid user reference
        public bool IsValidUser() {
            return Platform_IsValidUser();
        }

        // Is the controller reference valid
        public bool IsValidController() {
            return playerController != null;
        }

        // Does the user and controller reference exist
        public bool IsValid() {
            // Both references are required; a user without a controller counts as invalid.
            return IsValidUser() && IsValidController();
        }

        
        private bool Platform_IsValidUser() {
            return (playerUser != null);
        }
		
		// Reference to the player's controller
		[HideInInspector]
		public	Controller				playerController = null;
		[HideInInspector]
		public	User					playerUser = null;
    }
}
