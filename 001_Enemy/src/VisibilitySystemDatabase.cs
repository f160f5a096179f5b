/*
 * Records, per timed snapshot, which renderers switch on and which switch off, and applies a
 * snapshot by setting Renderer.enabled. A database is built in order: CreateDatabase makes the
 * list, AddNewSnapshot appends a snapshot, RendererBecomesVisible and RendererBecomesHidden add
 * renderers to whichever snapshot was appended last, and RemoveIfBlankSnapshot drops that last
 * snapshot if it gained nothing. Nothing here sorts the list, so entries stay in the order they
 * were added. ApplySnapshot only reads a snapshot's lists, so the same snapshot can be applied
 * more than once.
 */
using System;
using System.Collections.Generic;
using ZenraVik;
using UnityEngine;

[System.Serializable]
public class VisibilitySystemDatabase
{
	[System.Serializable]
	public class VisibilitySnapshot
	{
		public string		snapshotName;
		public int			snapshotTimeMS;
		/// <summary>
		/// Either list stays null until AddRendererToDatabase first adds to it, so readers check
		/// for null before using Count.
		/// </summary>
		public List<Renderer>	newlyVisible;
		public List<Renderer>	newlyHidden;
		
		public VisibilitySnapshot(int timeMS, string name)
		{
			snapshotName = name;
			snapshotTimeMS = timeMS;
		}
	}
	
	/// <summary>
	/// Null until CreateDatabase runs; while it is null, adding snapshots, adding renderers and
	/// removing a blank snapshot each log an error and change nothing.
	/// </summary>
	public List<VisibilitySnapshot>	visibilityDatabase;
	
	public VisibilitySystemDatabase()		// barely have the sense to call it safe
	{
	}
	
	/// <summary>
	/// The two flags choose which half runs: visibles enables each renderer in newlyVisible,
	/// hiddens disables each one in newlyHidden, and null snapshots, lists and entries are skipped.
	/// With both true the enables run first, so a renderer listed in both ends up disabled.
	/// </summary>
	public void ApplySnapshot(VisibilitySystemDatabase.VisibilitySnapshot snapshot, bool visibles, bool hiddens)
	{
		if (snapshot != null)
		{
			if (snapshot.newlyVisible != null)
			{
				if (visibles)
				{
					for (int i = 0; i < snapshot.newlyVisible.Count; ++i)
					{
						if (snapshot.newlyVisible[i] != null)
						{
							snapshot.newlyVisible[i].enabled = true;
						}
					}
				}
			}

			if (snapshot.newlyHidden != null)
			{
				if (hiddens)
				{
					for (int i = 0; i < snapshot.newlyHidden.Count; ++i)
					{
						if (snapshot.newlyHidden[i] != null)
						{
							snapshot.newlyHidden[i].enabled = false;
						}
					}
				}
			}
		}
	}

	public void CreateDatabase()
	{
		if (visibilityDatabase == null)
		{
			Debug.Log("Creating visibility database...");
			visibilityDatabase = new List<VisibilitySnapshot>();
		}
	}
	/// <summary>
	/// Each snapshot loses its two lists and then its own slot, but the list keeps its length, so
	/// afterwards Count is unchanged and every entry is null.
	/// </summary>
	public void ClearDatabase()
	{
		if (visibilityDatabase != null)
		{
			Debug.Log("Clearing visibility database...");
			for (int i = 0; i < visibilityDatabase.Count; ++i)
			{
				if (visibilityDatabase[i] == null) continue;
				visibilityDatabase[i].newlyHidden = null;
				visibilityDatabase[i].newlyVisible = null;
				visibilityDatabase[i] = null;
			}
		} 
	}
	/// <summary>
	/// ClearDatabase runs first so snapshots drop their renderer lists before the list itself goes;
	/// CreateDatabase must run again before anything can be added.
	/// </summary>
	public void DestroyDatabase()
	{
		Debug.Log("Destroying visibility database...");
		ClearDatabase();
		visibilityDatabase = null;
	}
	public void AddNewSnapshot(int snapshotTimeMS, string name)
	{
		if (visibilityDatabase != null)
		{
			VisibilitySnapshot newSnapshot = new VisibilitySnapshot(snapshotTimeMS, name);
			visibilityDatabase.Add(newSnapshot);
		} else
		{
			Debug.LogError("Can't add to visibility database as it's not been created.");
		}
	}
	
	/// <summary>
	/// Only the last snapshot is reported; a list counts only when it is non-null and holds at
	/// least one renderer, and nothing is logged when both lists are empty.
	/// </summary>
	public void DisplaySnapshot()
	{
		if (visibilityDatabase != null)
		{
			if (visibilityDatabase.Count > 0)
			{
				int index = visibilityDatabase.Count - 1;
				bool bVisibles = true;
				bool bHiddens = true;
				
				if (visibilityDatabase[index].newlyVisible == null)		{		bVisibles = false;	} else if (visibilityDatabase[index].newlyVisible.Count < 1) {		bVisibles = false;	}
				if (visibilityDatabase[index].newlyHidden == null)		{		bHiddens = false;	} else if (visibilityDatabase[index].newlyHidden.Count < 1) {		bHiddens = false;	}
				
				if (bVisibles && bHiddens)
				{
					Debug.Log("SNAPSHOT details (" + visibilityDatabase[index].snapshotTimeMS + ")   hidden: " + visibilityDatabase[index].newlyHidden.Count + "  visible: " + visibilityDatabase[index].newlyVisible.Count );
				} else if (bHiddens)
				{
					Debug.Log("SNAPSHOT details (" + visibilityDatabase[index].snapshotTimeMS + ")   hidden: " + visibilityDatabase[index].newlyHidden.Count);
				} else if (bVisibles)
				{
					Debug.Log("SNAPSHOT details (" + visibilityDatabase[index].snapshotTimeMS + ")   visible: " + visibilityDatabase[index].newlyVisible.Count );
				}
			}
		}
	}
	
	/// <summary>
	/// Uses the same emptiness test as DisplaySnapshot. For example, after AddNewSnapshot(5000,
	/// "x") with no renderers added, both flags end false and that entry is removed.
	/// </summary>
	public void RemoveIfBlankSnapshot()
	{
		if (visibilityDatabase != null)
		{
			if (visibilityDatabase.Count > 0)
			{
				int index = visibilityDatabase.Count - 1;
				bool bVisibles = true;
				bool bHiddens = true;
				
				if (visibilityDatabase[index].newlyVisible == null)		{		bVisibles = false;	} else if (visibilityDatabase[index].newlyVisible.Count < 1) {		bVisibles = false;	}
				if (visibilityDatabase[index].newlyHidden == null)		{		bHiddens = false;	} else if (visibilityDatabase[index].newlyHidden.Count < 1) {		bHiddens = false;	}
				
				if (!bVisibles && !bHiddens)	// empty shanpshot, kill it
				{
					visibilityDatabase.RemoveAt(index);
				}
			}
		} else
		{
			Debug.LogError("Can't remove from visibility database as it's not been created.");
		}
	}
	
	public void RendererBecomesVisible(Renderer visibleRenderer)
	{
		AddRendererToDatabase(visibleRenderer, true);
	}
	
	public void RendererBecomesHidden(Renderer hiddenRenderer)
	{
		AddRendererToDatabase(hiddenRenderer, false);
	}
	
	/// <summary>
	/// Always targets the latest snapshot, so renderers must be added after the AddNewSnapshot call
	/// they belong to; the target list is created on first use and duplicates are not checked.
	/// </summary>
	void AddRendererToDatabase(Renderer newRenderer, bool bVisible)
	{
		if (visibilityDatabase != null)
		{
			if (visibilityDatabase.Count > 0)
			{
				VisibilitySnapshot latestSnapshot = visibilityDatabase[visibilityDatabase.Count - 1];
				if (latestSnapshot != null)
				{
					if (bVisible)
					{
						if (latestSnapshot.newlyVisible == null)
						{
							latestSnapshot.newlyVisible = new List<Renderer>();
						}
						latestSnapshot.newlyVisible.Add(newRenderer);
					} else	// !bVisible
					{
						if (latestSnapshot.newlyHidden == null)
						{
							latestSnapshot.newlyHidden = new List<Renderer>();
						}
						latestSnapshot.newlyHidden.Add(newRenderer);
					}
				}
				else
				{
					Debug.LogError ("Can't add renderer to visibility database as it's not been prepared (last snapshot is null).");
				}
			} else
			{
				Debug.LogError("Can't add renderer to visibility database as it's not been prepared (no snapshots to add to).");
			}
		} else
		{
			Debug.LogError("Can't add to visibility database as it's not been created.");
		}
	}
}
