/*
 * Holds one track's best score, best stars and attempt count, and converts them to and from 16
 * bytes. The bytes are four 4-byte integers in fixed order (trackID, bestScore, bestStars,
 * numAttempts), in BitConverter's machine byte order.
 */
using System.Collections.Generic;

namespace ZenraVik
{
[System.Serializable]
public class TrackInfo
  {
  public int trackID;
  public int bestScore;
  public int bestStars;
  public int numAttempts;

  public TrackInfo()
    {
	}

    // NOTE: must remain functionally the same or old saves will break!
    public byte[] SerialiseToByteArray()
        {
        List<byte> byteList1 = new System.Collections.Generic.List<byte>();

		byteList1.AddRange(System.BitConverter.GetBytes(trackID));	
		byteList1.AddRange(System.BitConverter.GetBytes(bestScore));
		byteList1.AddRange(System.BitConverter.GetBytes(bestStars));
		byteList1.AddRange(System.BitConverter.GetBytes(numAttempts));

        return byteList1.ToArray();
        }

    /// <summary>
    /// Reads the four fields in save order and checks that 4 bytes remain before each one. The
    /// do-while runs once and is left by break when the data runs short. It then returns false,
    /// with the fields read so far and currentByteIndex already updated.
    /// </summary>
    public bool DeserialiseFromByteArray(byte[] sourceArray, ref int currentByteIndex)
        {
        var answer = false;
		
		var bf = 4;
        var sa = sourceArray.Length;

		do
			{
			if (currentByteIndex + bf <= sa)
				{
				trackID = System.BitConverter.ToInt32(sourceArray, currentByteIndex); currentByteIndex=currentByteIndex+4;
			    }
		    else
			    {
			    break;
			    }

			if (currentByteIndex + bf <= sa)
				{
				bestScore = System.BitConverter.ToInt32(sourceArray, currentByteIndex); currentByteIndex=currentByteIndex+4;
			    }
		    else
			    {
			    break;
			    }

			if (currentByteIndex + bf <= sa)
				{
				bestStars = System.BitConverter.ToInt32(sourceArray, currentByteIndex); currentByteIndex=currentByteIndex+4;
			    }
		    else
			    {
			    break;
			    }

			if (currentByteIndex + bf <= sa)
				{
				numAttempts = System.BitConverter.ToInt32(sourceArray, currentByteIndex); currentByteIndex = currentByteIndex + 4;
			    }
		    else
			    {
			    break;
			    }
				
			answer = true;
			} while(answer == false);	
		return answer;
        }
	}
}
