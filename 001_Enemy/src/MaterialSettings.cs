/*
 * Finds a material by exact, case-sensitive name in trackMaterialList, returning the first match,
 * or null when the list is null, empty or has no match.
 */
using UnityEngine;

[System.Serializable]
public class MaterialSettings
{
	public MaterialEntry[] trackMaterialList;

	public Material GetByName(string nameSearch)
	{
		Material ret = null;
		
		if(trackMaterialList != null && trackMaterialList.Length > 0)
		{
			foreach(MaterialEntry entry in trackMaterialList)
			{
				if(entry.nameRef == nameSearch)
				{
					ret = entry.material;
					break;
				}
			}
		}
		
		return ret;
	}
};
