/*
 * Stores one record per track for a difficulty level. Its save form is a track count, a checksum,
 * then each track's bytes. Serialising computes the checksum over the track bytes alone.
 * Deserialising reads the checksum, has each pre-created TrackInfo read itself in order, then
 * recomputes the checksum over exactly the bytes consumed and fails on a mismatch. The
 * constructor's track count therefore decides how many records are read.
 */
using System.Collections.Generic;

namespace ZenraVik
{
[System.Serializable]
public class DifficultyInfo
  {
  public int checksum;
  public int numTracksStored;
  public TrackInfo[] trackInfo;
  
  public DifficultyInfo(int numTracks)
    {
	// Every slot gets a TrackInfo, so later loops over trackInfo need no null checks.
	trackInfo = new TrackInfo[System.Convert.ToInt32(numTracks)];
	for (int f = 0; f < numTracks; f++)
	  {
	  trackInfo[f] = new ZenraVik.TrackInfo();
	  }
	}
	
  public int GetNumTracks()
    {
	int answer = 0;
    if (trackInfo != null)
		{
		answer = trackInfo.Length;
		}
	return answer;
    }

  public int CountTracksWithScores()
    {
	int answer = 0;
    if (trackInfo != null)
		{
	    foreach (var t in trackInfo)
		  { 
          // A track counts only if it has been attempted and has a positive best score.
          if (t.numAttempts > 0 && t.bestScore > 0) answer++;
		  }
		}
	return answer;
    }

  /// <summary>
  /// Expects currentByteIndex to point at the checksum, so the caller must already have read the
  /// track count that the serialised form puts first.
  /// </summary>
  public bool DeserialiseFromByteArray(byte [] sourceArray, ref int currentByteIndex)
        {
        var answer = true;

		var bf = 4;
        var sa = sourceArray.Length;

		if (currentByteIndex + bf <= sa)
			{
		    checksum = System.BitConverter.ToInt32(sourceArray, currentByteIndex); currentByteIndex = currentByteIndex + 4;
		    // The checksum covers the track bytes only, which matches the range
		    // SerialiseToByteArray checksums.
		    var checksumStart = currentByteIndex;
            for (var f = 0; f < trackInfo.Length; f++)
                {
			    if (!trackInfo[f].DeserialiseFromByteArray(sourceArray, ref currentByteIndex))
	                		{
		            		answer = false;
		            		break;
		            		}
	            }
			
			if (answer == true)
				{ 
				var compchecksum = Platform.Checksum(sourceArray, checksumStart, currentByteIndex - checksumStart);
								
				if (checksum != compchecksum)
					{
					UnityEngine.Debug.LogError(string.Format("Checksum mismatch, corrupt save detected... wanted: {0}   got: {1}",compchecksum,checksum));
					answer = false;
					}
				}
			}
		else
			{
			UnityEngine.Debug.LogError("Checksum missing, corrupt save data... ");
            answer = false;
			}
        			
        return answer;
        }

  public byte[] SerialiseToByteArray()
    {
	List<byte> byteList1 = new System.Collections.Generic.List<byte>();
	List<byte> byteList2 = new System.Collections.Generic.List<byte>();

    for (var f = 0; f < trackInfo.Length; f++)
        {
	    var tData = trackInfo[f].SerialiseToByteArray();
	    byteList2.AddRange(tData);
	    }

    // numTracksStored is refreshed from the array length on every save.
    numTracksStored = trackInfo.Length;
	byteList1.AddRange(System.BitConverter.GetBytes(numTracksStored));	
	checksum = ZenraVik.Platform.Checksum(byteList2);

	byteList1.AddRange(System.BitConverter.GetBytes(checksum));
	return ZenraVik.Platform.CombineByteArray(byteList1.ToArray(), byteList2.ToArray());
	}
  }  


}
