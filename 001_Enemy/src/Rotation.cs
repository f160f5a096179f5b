using UnityEngine;
using UnityEngine.SceneManagement;

/// Just has the object spin around the Y axis while retaining its original world space position.
/// Used to add a bit of motion and highlight any variations in audio mixing. Attach it to anything you like.
public class Rotation : MonoBehaviour
{
	[Tooltip("Speed of rotation of the object")]
	public float speed = 1.0f; // rotations per second

	void Update ()
	{
		// Turns about world -Y, so a tilted parent does not tilt the axis. A speed of 0.5 gives
		// 180 degrees per second.
		transform.Rotate(Vector3.down, Time.deltaTime * speed * 360.0f, Space.World);        
	}
}
