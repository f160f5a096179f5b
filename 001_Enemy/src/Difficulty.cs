/*
 * Lists the game difficulties under which DifficultyManager keeps this object active.
 */
using UnityEngine;

[AddComponentMenu("Scripts/ZenraVik/Difficulty/Difficulty")]
public class Difficulty : MonoBehaviour
{
	public GameDifficulty[] difficulties;	
	
	public GameDifficulty[] GetDifficulties()
	{
		return difficulties;
	}
}
