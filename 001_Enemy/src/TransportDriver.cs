using UnityEngine;

/// <summary>
/// This class moves an existing Transport object along a spline path.
/// Only translation is supported via splines, rotation is taken from
/// the inspector settings on a per object basis.
/// </summary>
public class TransportDriver : MonoBehaviour
{
	// enum to store the current info of where the transport is along it's timeline
	public enum TransportPathPhase
	{
		waiting,
		intro,
		main,
		outro,
		completed,
	}
	private TransportPathPhase currentPathPhase;

	// Shader property names of the colour channels adjusted on the glow material
	private const string EmissiveColour = "_EmissionColor";
	private const string DiffuseColour = "_Color";

	// A structure to hold a transform and it's equivalent preserved orientation
	// Done to hide it from the editor GUI, we do not want to re-order/affect it, only read from it
	[System.Serializable]
	public struct TransformAndOrientation
	{
		[Tooltip("The object to affect by the transforms")]
		public Transform	theTransform;

		[Tooltip("Optional rotation to apply")]
		public Vector3		eulerRotation;

		[HideInInspector]
		public Quaternion	theOrientation;
	}

	[System.Serializable]
	public struct Waypoint
	{
		/// <summary>
		/// HandleTransportMain scans waypoints in array order and stops at the first one still
		/// ahead, so entries must be sorted by time or later ones are skipped.
		/// </summary>
		[Tooltip("Time where this waypoint occurs, should lie between start and end times")]
		public MIDITools.BarTime barTime;

		[Tooltip("Percentage along the path at this point, should be >0 and less than 100!")]
		public int				pathPercentage;

		[HideInInspector]
		public int		offsetTimeMS;

		public void Initialise(GameTrack gameTrack, int startingMS)
		{
			// Offset is relative to the main path start, so a waypoint at pathStartTime gives 0
			// and one before it goes negative.
			this.offsetTimeMS = gameTrack.tempoMap.GetMillisecondTimeFromBarTime(barTime) - startingMS;
		}

		public void Initialise(GameTrack gameTrack, int startingMS, MIDITools.BarTime time, int percentage)
		{
			barTime = time;
			pathPercentage = percentage;
			this.offsetTimeMS = gameTrack.tempoMap.GetMillisecondTimeFromBarTime(barTime) - startingMS;
		}
	}

	public string thisDriver = "Name ME!";

	[Header("Hierarchy control")]
	[Tooltip("The array of top-level objects that are moved by this driver.")]
	public TransformAndOrientation[]	objectsList;

	[Tooltip("The camera object that is transformed alonside the models, but doesn't automatically pick up external influences.")]
	public TransformAndOrientation		cameraFocus;

	[Header("Glow material adjustment")]
	[Tooltip("The PaintableBoss script driving the gameplay")]
	public PaintableBoss				theBoss;

	[Tooltip("Material used for glowing parts that will be faded on death")]
	public Material						glowMaterialToFade;

	[Tooltip("Level of glow when fully damaged (should be above 0.5f, as his death with drain the remaining glow Terminator stylee!)")]
	public float						glowWhenFullyDamaged = 0.5f;

	[Tooltip("How long (in seconds) it takes for the glow to fade out on death")]
	public float						deathGlowDuration = 1.0f;

	[Header("External influences")]
	[Tooltip("The external translations and rotations, caused by Frank!")]
	public XFormModifierChannel[]		externalInfluences = new XFormModifierChannel[1];

	[Header("Intro path")]
	[Tooltip("Prefab of intro path to follow (optional)")]
	public BasePath						pathForIntroPrefab;	// If this is set, we run this path first, then move to the main path
	[Tooltip("Intro duration, this is BEFORE the start of the path time.")]
	public MIDITools.BarTime			introDuration = new MIDITools.BarTime(1, 1, 0.0f);
	private BasePath					pathForIntro;		// When initialised, this is a copy of the pathForIntroPrefab (we never use the prefab directly)
	private int							introDurationMS;

	[Header("Main path")]
	[Tooltip("Prefab of path to follow")]
	public BasePath						pathToFollowPrefab;
	private BasePath					pathToFollow;

	[Header("Main path timings")]
	[Tooltip("Time which represents the start of the path")]
	public MIDITools.BarTime			pathStartTime = new MIDITools.BarTime(1, 1, 0); // Time which represents the start of the _path_ (not including any intro to bring the actor in from outside the scene)
	[Tooltip("Time which represents the end of the path")]
	public MIDITools.BarTime			pathEndTime = new MIDITools.BarTime(2, 1, 0); // Ditto for the end of the path

	[Header("Outro path")]
	[Tooltip("Prefab of outro path to follow (optional)")]
	public BasePath						pathForOutroPrefab;	// If this is set, we create an outro path to be followed after the path has completed
	[Tooltip("Outro duration, this is AFTER the start of the path time.")]
	public MIDITools.BarTime			outroDuration = new MIDITools.BarTime(1, 1, 0.0f);
	private BasePath					pathForOutro;
	private int							outroDurationMS;

	[Tooltip("List of intermediary waypoints to allow non-linear path traversal")]
	public Waypoint[]			waypoints;

	[Header("Event list")]
	public UnityEngine.Events.UnityEvent	eventStartOfIntro;
	public UnityEngine.Events.UnityEvent	eventStartOfMain;
	public UnityEngine.Events.UnityEvent	eventStartOfOutro;
	public UnityEngine.Events.UnityEvent	eventEndOfOutro;   // No more!

	// Internal tracking of our "howl-lifetime" in ms from the gameTrack.musicTime
	private int							mainPathStartTimeMS;
	private int							introStartTimeMS;
	private int							mainPathEndTimeMS;
	private int							outroEndTimeMS;
	private int							mainPathDurationMS;

	private GameTrack					gameTrack;

	// Some smoothing opportunities for damagerous romping about!
	private float		positionSmoothingFactor = 1.0f;
	private float		orientationSmoothingFactor = 0.01f;

	private Vector3		smoothedPosition = Vector3.zero;
	private Quaternion	smoothedOrientation = Quaternion.identity;

	/// <summary>
	/// Prints a message to the Unity console.
	/// </summary>
	/// <param name="message">Message.</param>
	public void PrintMessage(string message)
	{
		Debug.Log(message);
	}

	/// <summary>
	/// Sets the glow level between the fully damaged glow (0) and the full glow (1).
	/// </summary>
	public void UpdateGlowAmount(float level1_to_0)
	{
		// Example: glowWhenFullyDamaged 0.5 and level 0.4 gives a glow of 0.7.
		SetGlow(Mathf.Lerp(glowWhenFullyDamaged, 1.0f, Mathf.Clamp01(level1_to_0)));
	}

	public void TriggerDeathGlow()
	{
	}

	bool initialised = false;

	/// <summary>
	/// Sets the glow amount of the emissive channel of the fadeable glow material to a scaled amount of the sampled emissive colour.
	/// </summary>
	/// <param name="amount">Glow level 1..0 (1 = as found in inspector, 0 = no glow).</param>
	/// <param name="fadeToColour">If set and flagged to use it, we fade the glow colour into this colour instead of the default channel colour.</param>
	/// <param name="useColour">If <c>true</c> use colour.</param>
	private void SetGlow(float amount, Color fadeToColour = default(Color), bool useColour = false)
	{
		// We require the glow material slot to be set, otherwise we have nothing to do!
		if (glowMaterialToFade != null)
		{
			// Grab the renderers for all meshes in the hierarchy (this is probably overkill!)
			MeshRenderer[] allRenderers = GetComponentsInChildren<MeshRenderer>();

			// Obtain the base colour and scale it by the specified amount
			Color glowColour = glowMaterialToFade.GetColor(EmissiveColour);

			if (useColour)
			{
				// Interpolate into the colour to fade into
				glowColour = Color.Lerp(fadeToColour, glowColour, amount);
			}
			else
			{
				glowColour = glowColour * amount;
			}

			// Iterate over all renderers to update all materials (in all meshes) in this object
			foreach (MeshRenderer r in allRenderers)
			{
				// Changing the material of a renderer reference returns the instance of it as
				// a changed material, so we have to re-assign it!
				Material[] materialsList = r.materials;
				bool modifiedMaterials = false;
				for (int i = 0; i < materialsList.Length; ++i)
				{
 					// Oddly, the instanced material created as a side effect of the above command is named this way, so we can detect
					// whether a material has been instanced string-wise, and only modify those (this stops us setting emissives on EVERYTHING!)
					if (materialsList[i].name == (glowMaterialToFade.name + " (Instance)"))
					{
						// Update the colours of the emissive and diffuse channels!
						materialsList[i].SetColor(EmissiveColour, glowColour);
						materialsList[i].SetColor(DiffuseColour, glowColour);
						modifiedMaterials = true;
					}
				}

				// If we modified any materials, apply them back to the renderer
				if (modifiedMaterials)
				{
					// Reading materials returns a copy of the array, so changes only apply once it
					// is assigned back.
					r.materials = materialsList;
				}
			}
		}
	}

	/// <summary>
	/// Sets the current phase of the path along which we are traversing.
	/// </summary>
	private void SetPhase(TransportPathPhase phase)
	{
		// Repeated calls with the current phase fire no events, so Update can call this every
		// frame.
		if (currentPathPhase == phase)
			return;

		switch (phase)
		{
		case TransportPathPhase.waiting: 
			break;

		case TransportPathPhase.intro:
			// This check is always true here, because the early return above already excludes the
			// intro phase.
			if ((currentPathPhase != TransportPathPhase.intro) && (eventStartOfIntro != null))
			{
				eventStartOfIntro.Invoke();
			}
			break;

		case TransportPathPhase.main:
			if (eventStartOfMain != null)
			{
				eventStartOfMain.Invoke();
			}
			break;

		case TransportPathPhase.outro:
			if (eventStartOfOutro != null)
			{
				eventStartOfOutro.Invoke();
			}
			break;

		case TransportPathPhase.completed:
			if (eventEndOfOutro != null)
			{
				eventEndOfOutro.Invoke();
			}
			break;
		}

		currentPathPhase = phase;
	}

	/// <summary>
	/// Initialize our internal transforms and relative time info for the path followed and our offset into it.
	/// </summary>
	bool Initialise()
	{
		if (!initialised)
		{
			// Initialise our storage of object pointers and their orientation (don't want this to be twiddly and dynamic, even for editing reasons)
			SetPhase(TransportPathPhase.waiting);

			for (int i = 0; i < objectsList.Length; ++i)
			{
				objectsList [i].theOrientation = Quaternion.Euler (objectsList [i].eulerRotation);
			}

			cameraFocus.theOrientation = Quaternion.Euler (cameraFocus.eulerRotation);

			gameTrack = GameTrack.Get();
			// Initialisation is retried from Update until the GameTrack exists and is initialised;
			// the orientation setup above runs again on each retry.
			if (gameTrack && gameTrack.IsInitialised && pathToFollow == null)
			{
				pathToFollow = Instantiate(pathToFollowPrefab);

				// Instantiate the objects corresponding to the path to follow, with the appropriate time offset to displace the start point!
				mainPathStartTimeMS = gameTrack.tempoMap.GetMillisecondTimeFromBarTime(pathStartTime);
				introStartTimeMS = mainPathStartTimeMS;

				mainPathEndTimeMS = gameTrack.tempoMap.GetMillisecondTimeFromBarTime(pathEndTime);
				outroEndTimeMS = mainPathEndTimeMS;

				// A negative duration makes the main phase range empty and inverts the
				// interpolation, so it is logged as an error.
				mainPathDurationMS = mainPathEndTimeMS - mainPathStartTimeMS;
				if (mainPathDurationMS < 0)
				{
					Debug.LogError("WARNING: Start time is later than End time!");
				}

				if (pathForIntroPrefab != null)
				{

					pathForIntro = Instantiate(pathForIntroPrefab);

					// Measured backwards from pathStartTime so the intro ends exactly where the
					// main path begins; the intro start is moved earlier by that amount.
					introDurationMS = gameTrack.tempoMap.GetBackwardsDeltaTimeMS(pathStartTime, introDuration);
					introStartTimeMS -= introDurationMS;
				}

				if (pathForOutroPrefab != null)
				{

					pathForOutro = Instantiate(pathForOutroPrefab);

					// Measured forwards from pathEndTime, so the outro starts as the main path
					// ends.
					outroDurationMS = gameTrack.tempoMap.GetDeltaTimeMS(pathEndTime, outroDuration);
					outroEndTimeMS += outroDurationMS;
				}

				// Initialise the list of waypoints
				if (waypoints != null)
				{
					for (int i = 0; i < waypoints.Length; ++i)
					{
						// Waypoints need mainPathStartTimeMS, so they are set up after the main
						// start time is known.
						waypoints[i].Initialise(gameTrack, mainPathStartTimeMS);
					}
				}


				initialised = true;
			}
		}

		return initialised;
	}

	void Awake()
	{
	}

	// Use this for initialization
	void Start ()
	{
		Initialise();
	}

	/// <summary>
	/// Handles the transport intro based on the elapsed time in to the intro time.
	/// We position the object at a time relative to the intro as a proportion of the path's intro,
	/// but the elapsedTime given here is relative to the start of the _intro_, as specified by the designers
	/// in the inspector path settings.
	/// </summary>
	/// <param name="elapsedTimeMS">Elapsed time ms within the _intro_ only!</param>
	private void HandleTransportIntro(int elapsedTimeMS, Vector3 externalInfluenceVector, Quaternion externalInfluenceQuaternion, Vector3 cameraInfluenceVector, Quaternion cameraInfluenceQuaternion)
	{
		// Work out what factor we're are in to the intro time before we hit our start point!
		float		positionOfPath = (float)elapsedTimeMS / (float)introDurationMS;

		int			numObjects = objectsList.Length;

		// Apply a position reference to the start of the normal path, and pull with a spring towards the intro!
		Vector3 startOfMainPath = pathToFollow.GetPositionEx(0f);
		Vector3 endOfIntroPath = pathForIntro.GetPositionEx(1f);

		// The intro path is shifted so its end point meets the main path start, giving a seamless
		// handover; only its shape matters, not its world placement.
		smoothedPosition = Vector3.Lerp(smoothedPosition, startOfMainPath + (pathForIntro.GetPositionEx(positionOfPath) - endOfIntroPath), positionSmoothingFactor);
		smoothedOrientation = Quaternion.Slerp(smoothedOrientation, pathForIntro.GetOrientationEx(positionOfPath), orientationSmoothingFactor);

		for (int i = 0; i < numObjects; ++i)
		{
			Transform thisShip = objectsList[i].theTransform;

			if (thisShip.gameObject.activeInHierarchy == false)
			{
				thisShip.gameObject.SetActive(true);
			}

			// Set the translation of the normalisation parent to that of the path itself!
			// Rotations are not affected by the references, must be done manually.
			thisShip.position = smoothedPosition + externalInfluenceVector;

			thisShip.rotation = (smoothedOrientation * externalInfluenceQuaternion) * objectsList[i].theOrientation;
		}

		if (cameraFocus.theTransform != null)
		{
			cameraFocus.theTransform.position = smoothedPosition + cameraInfluenceVector;
			cameraFocus.theTransform.rotation = (smoothedOrientation) * cameraInfluenceQuaternion * (cameraFocus.theOrientation);
		}
	}

	/// <summary>
	/// Handles the transport outro based on the elapsed time in to the outro time.
	/// We position the object at a time relative to the outro as a proportion of the path's outro,
	/// but the elapsedTime given here is relative to the start of the _outro_, as specified by the designers
	/// in the inspector path settings.
	/// </summary>
	/// <param name="elapsedTimeMS">Elapsed time ms within the _outro_ only!</param>
	private void HandleTransportOutro(int elapsedTimeMS, Vector3 externalInfluenceVector, Quaternion externalInfluenceQuaternion, Vector3 cameraInfluenceVector, Quaternion cameraInfluenceQuaternion)
	{
		// Work out what factor we're are in to the outro time after we left the end point!
		float		positionOfPath = (float)elapsedTimeMS / (float)outroDurationMS;

		int			numObjects = objectsList.Length;

		// Apply a position reference to the end of the normal path, and pull with a spring towards the outro!
		Vector3 endOfMainPath = pathToFollow.GetPositionEx(1f);
		Vector3 startOfOutroPath = pathForOutro.GetPositionEx(0f);

		// The outro path is shifted so its start point meets the main path end.
		smoothedPosition = Vector3.Lerp(smoothedPosition, endOfMainPath + (pathForOutro.GetPositionEx(positionOfPath) - startOfOutroPath), positionSmoothingFactor);
		smoothedOrientation = Quaternion.Slerp(smoothedOrientation, pathForOutro.GetOrientationEx(positionOfPath), orientationSmoothingFactor);

		for (int i = 0; i < numObjects; ++i)
		{
			Transform thisShip = objectsList[i].theTransform;

			if (thisShip.gameObject.activeInHierarchy == false)
			{
				thisShip.gameObject.SetActive(true);
			}

			// Set the translation of the normalisation parent to that of the path itself!
			// Rotations are not affected by the references, must be done manually.
			thisShip.position = smoothedPosition + externalInfluenceVector;

			thisShip.rotation = (smoothedOrientation * externalInfluenceQuaternion) * objectsList[i].theOrientation;
		}

		if (cameraFocus.theTransform != null)
		{
			cameraFocus.theTransform.position = smoothedPosition + cameraInfluenceVector;
			cameraFocus.theTransform.rotation = (smoothedOrientation) * cameraInfluenceQuaternion * (cameraFocus.theOrientation);
		}
	}

	/// <summary>
	/// Handles the transport main body based on the elapsed time in to the main path time.
	/// We position the object at a time relative to the path as a proportion of the path's duration,
	/// and the elapsedTime given here is relative to the start of the _path_, as specified by the designers
	/// in the inspector path settings.
	/// </summary>
	/// <param name="elapsedTimeMS">Elapsed time ms within the _main path_ only!</param>
	private void HandleTransportMain(int elapsedTimeMS, Vector3 externalInfluenceVector, Quaternion externalInfluenceQuaternion, Vector3 cameraInfluenceVector, Quaternion cameraInfluenceQuaternion)
	{
		int lowestTimeMS		= 0;
		int	lowestPercentage	= 0;
		// Defaults span the whole main path from 0% to 100% for any time not bracketed by
		// waypoints.
		int	nextWaypointTime	= mainPathDurationMS;
		int	nextPercentage		= 100;

		if (waypoints.Length > 0)
		{
			int i;
			for (i = 0; i < waypoints.Length; ++i)
			{
				if (elapsedTimeMS < waypoints[i].offsetTimeMS)
				{
					nextWaypointTime = waypoints[i].offsetTimeMS;
					nextPercentage = waypoints[i].pathPercentage;
					break;
				}

				// Remember the waypoint that we just left so we can smooth into the next one
				lowestTimeMS = waypoints[i].offsetTimeMS;
				lowestPercentage = waypoints[i].pathPercentage;
			}
		}

		// Work out the difference between the last waypoint and this one.
		int deltaTime = nextWaypointTime - lowestTimeMS;

		// Work out where we are between them.
		float positionBetweenWaypoints = (float)(elapsedTimeMS - lowestTimeMS) / (float)deltaTime;

		// Get the final lerped value between the two extents, and save it as the path position so we can countinue smoothly by setting the waypoints
		// values to the last reached values when we hit something!
		float positionOfPath = Mathf.Lerp((float)lowestPercentage, (float)nextPercentage, positionBetweenWaypoints) / 100.0f;

			// With positionSmoothingFactor at 1 the position snaps to the path each frame; only
			// orientation is actually smoothed.
			smoothedPosition = Vector3.Lerp(smoothedPosition, pathToFollow.GetPositionEx(positionOfPath), positionSmoothingFactor);
			smoothedOrientation = Quaternion.Slerp(smoothedOrientation, pathToFollow.GetOrientationEx(positionOfPath), orientationSmoothingFactor);

		// Also handle player-controlled transforms (influenced by external channels)

		int			numObjects = objectsList.Length;

		for (int i = 0; i < numObjects; ++i)
		{
			Transform thisShip = objectsList[i].theTransform;

			if (thisShip.gameObject.activeInHierarchy == false)
			{
				thisShip.gameObject.SetActive(true);
			}

			// Position is straight forward, simply apply the translation from the external channels!
			// Rotation must be calculated as the reference orientation "to following the path forwards" and "external controlled players rotation offset" must be applied
			// together.
			thisShip.position = smoothedPosition + externalInfluenceVector;
			thisShip.rotation = ((smoothedOrientation * externalInfluenceQuaternion)) * objectsList[i].theOrientation;
		}

		if (cameraFocus.theTransform != null)
		{
			cameraFocus.theTransform.position = smoothedPosition + cameraInfluenceVector;
			cameraFocus.theTransform.rotation = (smoothedOrientation) * cameraInfluenceQuaternion * (cameraFocus.theOrientation);
		}
	}

	void Update ()
	{
		if (!initialised)
		{
			if (!Initialise())
			{
				return;
			}
		}
			
		// Obtain the external influence (rotations and translations) from any external object!
		int len = externalInfluences.Length;
		Vector3			infVec = Vector3.zero;

		Quaternion 		infQuat = Quaternion.identity;

		for (int z = 0; z < len; ++z)
		{
			// Request an update, poke it to see if it's changed position (in a very uncouth way)
			externalInfluences [z].Update ();

			// add the translation and rotation from the player-controlled offset (these are hand-in-hand)
			infVec += externalInfluences [z].CurrentTranslation;
			// Rotations are combined by multiplication, so the order of the channels in the array
			// changes the result.
			infQuat *= externalInfluences [z].CurrentRotation;
		}

		// Keep a seperate influence vector just for the camera
		Vector3 camInfVec = Vector3.zero;
		Quaternion camInfQuat = Quaternion.identity;

		for (int z = 0; z < len; ++z)
		{
			// Each channel's Update runs a second time in the same frame here.
			externalInfluences [z].Update ();

			// Only channels flagged applyToCamera affect the camera, while every channel affects
			// the objects.
			if (externalInfluences [z].applyToCamera == true)
			{
				camInfVec += externalInfluences [z].CurrentTranslation;
				camInfQuat *= externalInfluences [z].CurrentRotation; 
			}
		}

		// Work out the music time relative to the start of the intro
		int utaseMusicTime = gameTrack.musicTime - introStartTimeMS;

		// The phase used here is the one chosen at the end of the previous frame, so a phase
		// change takes effect one frame late.
		switch (currentPathPhase)
		{
		case TransportPathPhase.intro:
			// Intro is relative to the start of the intro
			HandleTransportIntro(utaseMusicTime, infVec, infQuat, camInfVec, camInfQuat);
			break;
		case TransportPathPhase.main:
			// Main is relative to path will start (so add in the duration of the intro for path-relative locomotion)
			HandleTransportMain(utaseMusicTime - introDurationMS, infVec, infQuat, camInfVec, camInfQuat);
			break;
		case TransportPathPhase.outro:
			// Outro is relative to the path end (so add in the duration of the intro and duration of the path for path-relative locomotion)
			HandleTransportOutro(utaseMusicTime - (introDurationMS + mainPathDurationMS), infVec, infQuat, camInfVec, camInfQuat);
			break;
		}

		// Work out which phase of the path we are in for the next frame
		if (utaseMusicTime < 0)
		{
			SetPhase(TransportPathPhase.waiting);
		}
		else if (utaseMusicTime >= introDurationMS + mainPathDurationMS + outroDurationMS)
		{
			SetPhase(TransportPathPhase.completed);
		}
		else if (pathForIntro != null && utaseMusicTime < introDurationMS)
		{
			SetPhase(TransportPathPhase.intro);
		}
		else if (utaseMusicTime >= introDurationMS && utaseMusicTime < introDurationMS + mainPathDurationMS)
		{
			SetPhase(TransportPathPhase.main);
		}
		else
		{
			SetPhase(TransportPathPhase.outro);
		}
	}
}
