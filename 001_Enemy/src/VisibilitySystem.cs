using UnityEngine;
using System;
using ZenraVik;

public class VisibilitySystem : MonoBehaviour
{
	public VisibilitySystemDatabase database;
	bool	initialised;
	GameTrack gameTrack;
	int	currentSnapshotIndex;
	
	public void ApplyDatabase(VisibilitySystemDatabase newDatabase)
	{
		database = newDatabase;
	}
	
	bool Initialise()
	{
		if (gameTrack == null)
		{
			gameTrack = GameTrack.Get();
		}
		// Waits until the track is initialised and the database has at least one snapshot. Update
		// keeps retrying until then.
		if (gameTrack != null && gameTrack.IsInitialised && database != null && database.visibilityDatabase.Count > 0)
		{
			initialised = true;
		}
		currentSnapshotIndex = -1;
		return initialised;
	}
	void Start ()
	{
		Initialise();
	}
	void Update ()
	{
		if (!initialised && !Initialise())
			return;
		
		if (gameTrack.IsPaused())
			return;

		int time = gameTrack.musicTime;
		
		// do visibility system calls here:
		// find next snapshot, and apply if time has passed

		// our index tracks that time has passed, so we don't need to set visibility on each frame meaning messy code elsewhere
		if (currentSnapshotIndex + 1 < database.visibilityDatabase.Count)
		{
			VisibilitySystemDatabase.VisibilitySnapshot nextSnapshot = database.visibilityDatabase[currentSnapshotIndex+1];
			if (time >= nextSnapshot.snapshotTimeMS)
			{
				currentSnapshotIndex++;
				
				// for reverses only hide so logic continues as normal, AND PREP NEXT SNAPSHOT's visibles(bah logic hack)
				database.ApplySnapshot(nextSnapshot, false, true);
				database.ApplySnapshot(nextSnapshot, true, false);
				if (currentSnapshotIndex + 1 < database.visibilityDatabase.Count)
				{
					database.ApplySnapshot(database.visibilityDatabase[currentSnapshotIndex+1], true, false);
				}
			}
		}
	}
}
