/*
 * Holds the discovered state of track secrets as an array of shorts built by TrackDatabase. Bit 0
 * of each short marks the secret as found, and TrackDatabase decodes the secret and track from
 * each value. The queries and SecretFound scan the whole array, and SecretFound can raise a
 * platform flag on a first discovery. The save form is a count, a checksum over the short bytes,
 * then the shorts. Loading reads from the checksum onward and returns a new array instead of
 * filling this one.
 */
using UnityEngine;
using System.Collections.Generic;

// Store track secret info (discovered flag)

namespace ZenraVik 
{
[System.Serializable]
public class SecretsFound
	{
	public int checksum;
	public int numSecretsStored;
	public short[] secretArray;
	
	/// <summary>
	/// Both arguments go to TrackDatabase.BuildSecretsStateArray, which produces the array; when
	/// trackDB is null nothing is built.
	/// </summary>
	public SecretsFound(TrackDatabase trackDB, short[] existingSaveData)
		{
		if (trackDB != null)
			{
			secretArray = trackDB.BuildSecretsStateArray(existingSaveData);
	        }
		}
		
	public int NumSecretsDiscovered()
		{
		int answer = 0;
		
		for (var f=0; f < secretArray.Length; f++)
			{
			if (TrackDatabase.WasSecretFound(secretArray[f])) answer++;
			}
		
		return answer;
		}
	// Returns the number of trackSecrets discovered for the specified track
	public int NumSecretsDiscovered(int trackID)
		{
		int answer = 0;
		
		// A secret counts only when it is found and decodes as belonging to trackID.
		for (var f=0; f < secretArray.Length; f++)
			{
			if ( (TrackDatabase.WasSecretFound(secretArray[f]))  && (trackID == TrackDatabase.GetTrackIDFromSecret(secretArray[f]))) answer++;
			}
		
		return answer;
		}


    /// <summary>
    /// Sets bit 0 on every slot holding this secret. The platform flag is raised only on the first
    /// discovery, and never for invalid.
    /// </summary>
    public void SecretFound(TrackDatabase.TrackSecret theSecret)
        {
		  for (var f=0; f < secretArray.Length; f++)
			{
			var maskedSecret = TrackDatabase.GetSecretFromShort(secretArray[f]);
			if ((maskedSecret == theSecret) && (theSecret != TrackDatabase.TrackSecret.invalid)) // don't log cases where no secret found...
				{
				if (!TrackDatabase.WasSecretFound(secretArray[f])) // don't log cases where the secret was already found...
					 {
					 ZenraVik.Platform.SetSecretsFoundFlag();
					 }
				// Example: a value of 0x0010 becomes 0x0011, and setting bit 0 again changes
				// nothing.
				secretArray[f] |= (short)1; // discovered flag				
				}
			}
        }

    private bool WasSecretDiscovered(TrackDatabase.TrackSecret theSecret)
        {
		bool answer = false;
		  for (var f=0; f < secretArray.Length; f++)
			{
			var maskedSecret = TrackDatabase.GetSecretFromShort(secretArray[f]);
			if (maskedSecret == theSecret)
				{
				// Reads bit 0 of the last matching slot; the result is false when no slot matches.
				answer= ((secretArray[f] & (short)1) > (short)0); // discovered flag				
				}
			}
		return answer;	
        }


    // NOTE: must remain functionally the same or old saves will break!
    public byte[] SerialiseToByteArray()
        {
        // byteList2 holds the 2-byte shorts and is checksummed on its own, while byteList1 holds
        // the count and then the checksum. Example: 10 secrets give 4 + 4 + 20 = 28 bytes.
        List<byte> byteList1 = new List<byte>();
		List<byte> byteList2 = new List<byte>();		
		numSecretsStored = secretArray.Length;

		for (var f=0; f<numSecretsStored; f++)
			{
			byteList2.AddRange(System.BitConverter.GetBytes(secretArray[f]));	
			}

		byteList1.AddRange(System.BitConverter.GetBytes(numSecretsStored));	
		checksum = Platform.Checksum(byteList2);
		byteList1.AddRange(System.BitConverter.GetBytes(checksum));

        return Platform.CombineByteArray(byteList1.ToArray(), byteList2.ToArray());
        }
		
    /// <summary>
    /// The caller supplies numSecretsStored, having read the count that SerialiseToByteArray writes
    /// first, and currentByteIndex must point at the checksum. Returns null if the checksum is
    /// missing, the data runs short or the checksum differs. It also overwrites this object's
    /// checksum field.
    /// </summary>
    public short [] DeserialiseFromByteArray(byte [] sourceArray, ref int currentByteIndex, int numSecretsStored)
        {
        var returnval = new short[numSecretsStored];
		var bf = 4;
        var sa = sourceArray.Length;
        if ( (currentByteIndex + bf) <= sa)
			{
			checksum = System.BitConverter.ToInt32(sourceArray, currentByteIndex); currentByteIndex=currentByteIndex+4;
            var checksumStart = currentByteIndex;

			bf = 2; // bytes for short
			for (var f=0; f<numSecretsStored; f++)
				{
	            if ( (currentByteIndex + bf) <= sa)
			       {
				   returnval[f] = System.BitConverter.ToInt16(sourceArray, currentByteIndex); currentByteIndex=currentByteIndex+bf;
				   }
				else
				   {
				   returnval = null;
				   UnityEngine.Debug.LogError("Savegame: Faulty secrets data");
				   break;   
				   }
				}

			if (returnval != null)
		    	{
		        // The checksum spans exactly the shorts just read, which matches the range
		        // checksummed on save.
		        var compchecksum = Platform.Checksum(sourceArray, checksumStart, currentByteIndex - checksumStart);
				if (checksum != compchecksum)
					{
					UnityEngine.Debug.LogError(string.Format("Checksum mismatch, corrupt save detected... wanted: {0}   got: {1}",compchecksum,checksum));
					returnval = null;
					}
				}
			}
		else
			{
			UnityEngine.Debug.LogError("Checksum missing, corrupt save data... ");
            returnval = null;
			}
        return returnval;
        }
	}
}	
