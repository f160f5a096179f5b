using UnityEngine;

/// <summary>
/// Divert camera uses a path, and diverts the camera when it's encountered to follow that path instead.
/// With a system to return it back to it's normal path later, and be a candidate for re-diversion in
/// future.
/// </summary>
public class DivertCamera : MonoBehaviour
{
	[Tooltip("The camera that we'll divert once activated.")]
	public TrackingCamera	cameraToDivert;

	[Tooltip("This is the prefabbed path that the camera will follow to it's end.")]
	public BasePath			divertPath;
	protected BasePath		divertPathInstance;

	[Tooltip("")]
	public MIDITools.BarTime	durationOfTransition;

	void Start ()
	{
		if (divertPath == null)
		{
			Debug.LogError("No divesion path prefab assigned for " + name);
		}

		divertPathInstance = null;
		// Instantiate is still called when the prefab is null, after the error is logged.
		divertPathInstance = Instantiate(divertPath);
		divertPathInstance.name = divertPath.name;
		divertPathInstance.transform.parent = transform;
		divertPathInstance.Initialise();
	}

	// Update is called once per frame
	void Update ()
	{
	}
}
