/*
 * Gives the angle in degrees from a to b, made negative when their cross product points against
 * the normal n.
 */
using System.Xml.Serialization;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using FluffyUnderware.Curvy;

#region TRACK_HELPER
public class TrackHelper
{
	public static float SignedAngleBetween(Vector3 a, Vector3 b, Vector3 n) 
	{
		// angle to rotate
		float angle = Vector3.Angle(a, b);
		// negative or positive
		float sign = Mathf.Sign(Vector3.Dot(n, Vector3.Cross(a, b)));

		// For a = right, b = forward and n = up, the cross points down, so the result is -90.
		// Mathf.Sign(0) is 1, so parallel inputs stay positive.
		float signed_angle = angle * sign;
		return signed_angle;
	}
}
#endregion
