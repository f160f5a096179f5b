/*
 * Each time the object is enabled, it spawns one randomly chosen item from every non-empty pool as
 * a child at the object's own origin and schedules each spawned item for destruction one second
 * later.
 */
using System;
using UnityEngine;

public class DebrisSpawner : MonoBehaviour
{
	[System.Serializable]
	public class DebrisPool
	{
		public UnityEngine.Object[] debrisItems;
	}

	public DebrisPool[] debrisPools;
	
	// Use this for initialization
	private void Start()
	{
	}	
	
	private void OnEnable()
	{
		foreach(DebrisPool pool in debrisPools)
		{
			if (pool.debrisItems.Length > 0)
			{				
				int randomIndex = UnityEngine.Random.Range(0, pool.debrisItems.Length);
	            GameObject obj = (GameObject)UnityEngine.Object.Instantiate(pool.debrisItems[randomIndex]);
	            obj.transform.parent = this.transform;
	            obj.transform.localPosition = Vector3.zero;

	            UnityEngine.Object.Destroy(obj, 1.0f);
			}
		}
	}
	
	// Update is called once per frame
	private void Update()
	{
	}
}
