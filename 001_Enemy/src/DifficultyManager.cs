/*
 * Start collects the Difficulty components under this object. Each frame, Update keeps each one's
 * object active only when its list holds the current platform difficulty, and an empty list
 * deactivates it.
 */
using UnityEngine;

[AddComponentMenu("Scripts/ZenraVik/Difficulty/DifficultyManager")]
public class DifficultyManager : MonoBehaviour
{
	private Difficulty[] difficultyArray;
	// Initialisation
	
	void Start()
	{
		difficultyArray = this.gameObject.GetComponentsInChildren<Difficulty>();

	}
	
	
	void Update()
	{
		

		if(difficultyArray != null)
		{
			foreach(Difficulty d in difficultyArray)
			{
				GameDifficulty[] diff = d.GetDifficulties();	
				
				// A null list logs an error and ends this frame's pass, leaving later entries
				// untouched.
				if(diff == null)
				{
					Debug.LogError("YOU NEED TO SET UP THE DIFFICULTIES FOR THIS LEVEL -> PlayerMovement...");
					return;
				}
				bool shouldBeActive = false;
				if(diff.Length > 0)
				{
					for(int a = 0; a < diff.Length; a++)
					{
						if(ZenraVik.Platform.GetCurrentDifficulty() == diff[a])
						{
							shouldBeActive = true;
							break;
						}
					}
				}
				
				d.transform.gameObject.SetActive(shouldBeActive);
			}
		}
		return;
	}
}
