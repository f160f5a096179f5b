/*
 * Holds prefabs and returns one chosen at random, or null if the array is empty; integer
 * Random.Range excludes its upper bound, so every index can be picked.
 */
using UnityEngine;

[AddComponentMenu("Scripts/ZenraVik/Track/ObjectCollection")] 
public class ObjectCollection : MonoBehaviour
{
    public Object[] listOfPrefabs;

    public ObjectCollection()
    {

    }

    public Object GetRandomObject()
    {
        Object ret = null;
        int last = listOfPrefabs.Length;
        if (last > 0)
        {
            int index = Random.Range(0, last);
            ret = listOfPrefabs[index];
        }
        return ret;
    }

	void Start()
	{	

	}
	

	void Update()
	{

	}
}
