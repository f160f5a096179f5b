/*
 * Holds a Text, a PlayerMovement and an element choice; Start and Update are empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShieldTextField : MonoBehaviour
{
	public Text textToChange;
	public PlayerMovement thePlayer;
	public enum ShieldTextElement
	{
		shieldLevel,
		hullLevel
	};
	public ShieldTextElement shieldElement;


	void Start ()
	{
	}

	void Update ()
	{
	}
}
