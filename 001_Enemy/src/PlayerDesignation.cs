/*
 * Tags a GameObject with a player number so PlayerManager can show or hide it by player count.
 */
using UnityEngine;

[AddComponentMenu("Scripts/ZenraVik/Player/PlayerDesignation")]
public class PlayerDesignation : MonoBehaviour {

	public PlayerNumber thisPlayerID;
	
	public PlayerNumber GetPlayerID()
		{
		return thisPlayerID;
		}

}
