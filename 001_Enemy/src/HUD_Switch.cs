/*
 * Each frame compares mainHUD.IsActive with a cached flag. When they differ, it pushes the HUD's
 * value to every Transform gathered under this object at Start, except its own. It does this
 * either by toggling their Renderer and SkinnedMeshRenderer components or by activating and
 * deactivating their GameObjects.
 */
using UnityEngine;

public class HUD_Switch : MonoBehaviour
{
	public HUD mainHUD;
	public bool visibilityOnly;
	
	public bool IsActive
	{
		get
		{
			return areMenusDisabled;
		}
	}
	
	private bool areMenusDisabled;
	private Transform[] hierarchy;
	
	void Start ()
	{
		hierarchy = GetComponentsInChildren<Transform>(false);
		if (mainHUD != null)
		{
			// Starting from the opposite of the HUD's state makes the first Update sync all
			// children.
			areMenusDisabled = !mainHUD.IsActive;
		}
	}
	
	void Update ()
	{
		if (mainHUD != null)
		{
			if (areMenusDisabled != mainHUD.IsActive)
			{
				foreach (Transform child in hierarchy)
				{
					if (child != transform)
					{
						areMenusDisabled = mainHUD.IsActive;
						if (visibilityOnly)
						{
							Renderer[] rs = child.GetComponentsInChildren<Renderer>();
							foreach (Renderer R in rs)
							{
								R.enabled = areMenusDisabled;
							}
							SkinnedMeshRenderer[] Srenders = child.GetComponentsInChildren<SkinnedMeshRenderer>();
							foreach (SkinnedMeshRenderer Sr in Srenders)
							{
								Sr.enabled = areMenusDisabled;
							}
						}
						else
						{
							child.gameObject.SetActive(areMenusDisabled);
						}
					}
				}
			}
		}
	}
}
