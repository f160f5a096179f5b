using UnityEngine;

/// <summary>
/// One named material in MaterialSettings' list, looked up by nameRef.
/// </summary>
[System.Serializable]
public class MaterialEntry
{
	public string nameRef;
	public Material material;
};
