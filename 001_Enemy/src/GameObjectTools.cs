/*
 * Depth-first search for a TType component: it checks the object itself, then each child subtree
 * in order, regardless of active state, and returns null if none is found.
 */
using UnityEngine;

public static class GameObjectTools
{
    public static TType GetComponentInChildren<TType>(GameObject objRoot) where TType : Component
    {
		// look for it on the component first
		TType component = objRoot.GetComponent<TType>();
		
		if (null == component)
		{

			Transform t = objRoot.transform;
			int childCount = t.childCount;
			
			for (int i = 0; i < childCount; ++i)
			{
				component = GetComponentInChildren<TType>(t.GetChild(i).gameObject);
				if (null != component) return component;
			}
		}
		
		return component;
    }
}
