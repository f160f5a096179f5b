/*
 * Records, per track, which secrets exist and whether each has been found, and converts that
 * record to and from save bytes. Tracks hold lists of entries keyed by secret ID. AddSecretEntry
 * creates tracks and entries on demand and is also how loading rebuilds the data. Queries count
 * entries or found flags across all tracks or for one track, and SecretFound marks a secret as
 * discovered. The byte form is an entry count followed by nine bytes per entry.
 */
using UnityEngine;
using System.Collections.Generic;

// Store track secret info (discovered flag)

namespace ZenraVik 
{
[System.Serializable]
public class DLCSecretsFound
	{
    // store track secrets found items
    public List<DLCSecretsTrack> theTracks;
    
		public DLCSecretsFound()
			{
		  }
		  
	/// <summary>
	/// Scans the whole list and returns the last track with a matching ID, or null when none
	/// matches or the list is null.
	/// </summary>
	private DLCSecretsTrack GetTrackObj(int trackID)
		{
	  DLCSecretsTrack trackObj = null;
	  if (theTracks != null)
		  {
		  foreach (DLCSecretsTrack t in theTracks)
			    {
				  if (t == null) continue;
				  if (t.TrackID == trackID)
					  {
					  trackObj = t;
		          }
			    }    
		  }
	  return trackObj;
	  }	  

	/// <summary>
	/// Counts entries, found or not, across all non-null tracks.
	/// </summary>
	public int TotalSecrets()
		{
      int answer = 0;
	  if (theTracks != null)
		{
		foreach (var track in theTracks)
			{
			if (track != null)
				{
			  answer += track.TotalSecrets;
				  }
			}
		}
	  return answer;
      }
	  
	public int TotalSecrets(int trackID)
		{
      int answer = 0;
	  if (theTracks != null)
		{
		  DLCSecretsTrack tt = GetTrackObj(trackID);
		  if (tt!=null)
		  {
		  answer = tt.TotalSecrets;
			  }
		}
		return answer; 
		}
	  
/// <summary>
/// Debug listing drawn with immediate-mode GUI, one label per track, each drawn 13 units below the
/// previous one; frame is a value copy, so the caller's Rect is unchanged.
/// </summary>
public void DisplayDatabase(float lineSpacing, Rect frame, GUIStyle guiStyle)
    {
    if (theTracks != null)
      {
	  foreach (var track in theTracks)
		  {
		  string str = "";
		  if (track != null)		  
			  {
			  if (track.entries!=null)
				  {
			      foreach (var e in track.entries)
				      {
				      if (e != null)
					      {
						  string f = "HIDDEN";
						  if (e.foundFlag) f = "FOUND";
					      // Example: entries 3 found and 5 hidden give "  3:FOUND  5:HIDDEN".
					      str += string.Format("  {0}:{1}",e.secretID,f);
					      }
					   else
					      {
						  str += "  null:?";
					      }
				      }
				  GUI.Label(frame,string.Format("   Track {0}  {1}",track.TrackID,str), guiStyle);				  
				  }
			  else
				  {  
			      GUI.Label(frame,string.Format("   Track {0} has no secrets",track.TrackID), guiStyle);
				  }
			  }
		  else
			  {
		      GUI.Label(frame,string.Format("   Track = NULL ??"), guiStyle);
			  }
		  frame.y+=13f;
		  }
	  }
	else
	  {
	  GUI.Label(frame,string.Format("   theTracks = NULL"), guiStyle);
	  frame.y+=13f;
	  }
      }

	  public int NumSecretsDiscovered()
		  {
          int answer = 0;
	      if (theTracks != null)
		      {
			  foreach (var track in theTracks)
				  {
				  if (track != null)
				      {
			          answer += track.TotalSecretsFound;
					  }
				  }
			  }
	      return answer;
	      }

	  /// <summary>
	  /// Stops at the first track with a matching ID and returns 0 when no track matches.
	  /// </summary>
	  public int NumSecretsDiscovered(int trackID)
		  {
          int answer = 0;
	      if (theTracks != null)
		      {
			  foreach (var track in theTracks)
				  {
				  if (track != null && track.TrackID == trackID)
					  {
					  if (track != null)
						  {
						  answer = track.TotalSecretsFound;
						  }
		              break;
					  }
				  }
			  }
	      return answer;
	      }

	  /// <summary>
	  /// Marks the secret as found through DLCSecretsTrack.Found and returns true only when it
	  /// changes from hidden to found; unknown tracks or secrets return false.
	  /// </summary>
	  public bool SecretFound(int trackID, int secretID)
		  {
	      bool answer = false;
	      DLCSecretsTrack tt = GetTrackObj(trackID);
	      if (tt!=null)
		      {
		      answer = tt.Found(secretID);
		      }

	      return answer;
          }

	  private bool WasSecretDiscovered(int trackID, int secretID)
		  {
	      bool answer = false;
	      DLCSecretsTrack tt = GetTrackObj(trackID);
	      if (tt!=null)
		      {
		      answer = tt.WasSecretFound(secretID);
		      }

	      return answer;
          }
	  
	/// <summary>
	/// Merges into an existing track, creating the list or the track when missing. A repeated
	/// secret ID only ORs in its found flag, so a found secret never reverts to hidden. Example:
	/// adding (2, 7, true) and then (2, 7, false) leaves one entry, still found.
	/// </summary>
	public void AddSecretEntry(int trackID, int secretID, bool found = false)
	{
      bool added = false;

      if (theTracks == null)
	  {
		  theTracks = new List<DLCSecretsTrack>();
	  }
	  else
	  {
	  foreach (var t in theTracks)
		{
		if (t.TrackID == trackID)
			{
			t.AddEntry(secretID,found);
			added = true;
			break;
			}
		}
	  }

	// Add new track and entry
	if (!added)
		{
		DLCSecretsTrack ttt = new DLCSecretsTrack(trackID);
		ttt.AddEntry(secretID,found);
		theTracks.Add(ttt);
		}

	}
	

    /// <summary>
    /// Secret list for one track; trackID is fixed by the constructor and has no setter.
    /// </summary>
    public class DLCSecretsTrack
      {

      int trackID;
      public List<DLCSecretsEntry> entries;
      
      public DLCSecretsTrack(int track)
		  {
		  trackID = track;
		  entries = new List<DLCSecretsEntry>(); 
	      }
		  
	  public int TrackID
		  {
	      get
		      {
		      return trackID;
		      }
		  }
		  
	  /// <summary>
	  /// Counts entries whether found or not; a null list gives 0.
	  /// </summary>
	  public int TotalSecrets
		  {
          get
	          {
		      int answer = 0;
		      if (entries != null)
		      {
			  answer = entries.Count;
			  }
	          return answer;
              }
		  }

	  public int TotalSecretsFound
		  {
          get
	          {
		      int numFound = 0;
		      if (entries != null)
		      {
			      foreach (var e in entries)
			      {
				      if (e.foundFlag)
				      {
				      numFound++;
				      }
			      }
			  }
	          return numFound;
              }
		  }

	  /// <summary>
	  /// Sets foundFlag on every entry with this ID and returns true only when at least one was
	  /// still hidden, so a second call for the same secret returns false.
	  /// </summary>
	  public bool Found(int secretID)
		  {
	      bool answer = false;
		  if (entries != null)
		      {
			  foreach (var e in entries)
				  {
				  if (e.secretID == secretID)
					  {
					  if (!e.foundFlag)
						  {
			              e.foundFlag = true;
		                  answer = true;
						  }
					   // else secret already found                 
					  }
				  }
			  }
	      return answer;
          }

	  /// <summary>
	  /// Returns the flag of the last matching entry, or false when the ID is absent.
	  /// </summary>
	  public bool WasSecretFound(int secretID)
		  {
	      bool answer = false;
		  if (entries != null)
		      {
			  foreach (var e in entries)
				  {
				  if (e.secretID == secretID)
					  {
			          answer = e.foundFlag;
					  }
				  }
			  }
	      return answer;
          }

      /// <summary>
      /// Keeps at most one entry per secret ID, as long as entries are added only through this
      /// method.
      /// </summary>
      public void AddEntry(int secret, bool found)
		  {
		  bool done = false;
		  if (entries == null)
			  {
			  entries = new List<DLCSecretsEntry>();
	          }
		  else
			  {
			  foreach (var e in entries)
				  {
			      if (e.secretID == secret)
					  {
					  e.foundFlag = e.foundFlag || found; // set to true if the secret is ever discovered
					  done = true;
					  break;
					  }
				  }
	          }
		  // add
		  if (!done)
			  {
              DLCSecretsEntry e = new DLCSecretsEntry();
			  e.secretID = secret;
			  e.foundFlag = found;		   
			  entries.Add(e);
			  }
		  }
    }

	/// <summary>
	/// One secret: its ID and whether it has been found.
	/// </summary>
	public class DLCSecretsEntry
		{
        public int secretID;
        public bool foundFlag;
		}


    // NOTE: must remain functionally the same or old saves will break!
    public byte[] SerialiseToByteArray()
        {
        // Layout: a 4-byte entry count, then for each entry a 4-byte track ID, a 4-byte secret ID
        // and a 1-byte flag, all in BitConverter's machine byte order. Example: two entries give 4
        // + 2 * 9 = 22 bytes. The count is known only after the loop, so it is passed to
        // CombineByteArray as the first array.
        List<byte> byteList = new List<byte>();
        var overallSecretIndex = 0;
        if (theTracks != null)
			  {
			  foreach (var t in theTracks)
				  {
				  if (t != null)
					  {
					  // Null tracks are skipped and add nothing to the count, which keeps the
					  // count and the entry bytes in step.
					  foreach (var entry in t.entries)
						  {	
						  overallSecretIndex++;
						  byteList.AddRange(System.BitConverter.GetBytes(t.TrackID));
						  byteList.AddRange(System.BitConverter.GetBytes(entry.secretID));
						  byteList.AddRange(System.BitConverter.GetBytes(entry.foundFlag));
						  }						  
				      }
				  }
		      }
        return Platform.CombineByteArray(System.BitConverter.GetBytes(overallSecretIndex),byteList.ToArray());
        }

    /// <summary>
    /// blockSize covers the whole block including the 4-byte count, and the entries must fill the
    /// rest exactly. Example: blockSize 22 with count 2 passes because 22 - 4 = 18 = 2 * 9. On a
    /// mismatch nothing is added and false is returned, with currentByteIndex already moved past
    /// the count.
    /// </summary>
    public bool ConstructFromByteArray(ref byte [] sourceArray, ref int currentByteIndex, int blockSize)
        {
        var answer = false;

        var sourceSize = sourceArray.Length;
        var numSecrets = System.BitConverter.ToInt32(sourceArray, currentByteIndex); currentByteIndex+=4;
        var trackSecretEntries = 9; // trackid + secretid + foundflag

		if( (blockSize - 4) != (trackSecretEntries * numSecrets))	
			{
			Debug.LogError("SaveData contains a corrupted block for DLC secrets!");
			}
		else
			{
            for (var x = 0; x < numSecrets; x++)
				{
                int trackID = System.BitConverter.ToInt32(sourceArray, currentByteIndex); currentByteIndex+=4;
                int secretID = System.BitConverter.ToInt32(sourceArray, currentByteIndex); currentByteIndex+=4;
			    bool foundFlag = System.BitConverter.ToBoolean(sourceArray, currentByteIndex); currentByteIndex+=1;
                // Entries go through AddSecretEntry, so they merge with any already held, and
                // duplicate IDs OR their flags together.
                AddSecretEntry(trackID, secretID, foundFlag);
				}
			answer = true;
			}
        return answer;
        }

	}
}	
