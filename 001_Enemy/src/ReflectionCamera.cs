using UnityEngine;

[RequireComponent(typeof(Camera))]
public class ReflectionCamera : MonoBehaviour
{
	Camera ourCamera;

	RenderTexture renderTexture;

	void Start ()
	{
		ourCamera = GetComponent<Camera>();
		renderTexture = ourCamera.targetTexture;
	}

	void LateUpdate ()
	{
		if (ourCamera != null && renderTexture != null)
		{
			// Copy most camera parameters like FOV from 'main'
			ourCamera.CopyFrom(Camera.main);

			// MESSY! This will not tolerate a post-processing StackRenderer that is rendering BEFORE the color target.
			ourCamera.SetTargetBuffers(renderTexture.colorBuffer, renderTexture.depthBuffer);
			ourCamera.targetTexture = renderTexture;

			// Move the back down a bit so the camera sees it
			Vector3 reflectionPosition = transform.position;
			// Starts from the main camera's copied position and drops it 30 units.
			reflectionPosition.y -= 30.0f;

			transform.position = reflectionPosition;
			
			// Use the orthongonal y-axis of the front camera to determine reflection
			Quaternion reflectOrientation = Camera.main.transform.rotation;
			
			Vector3 eulers = reflectOrientation.eulerAngles;
			// Scales the pitch by -5, which flips the view upward for the reflection; Euler angles
			// come in 0..360, so the result wraps.
			eulers.x = eulers.x * -5;

			Debug.Log("EULERS: " + eulers);
			transform.rotation = Quaternion.Euler(eulers);
		}
	}
}
