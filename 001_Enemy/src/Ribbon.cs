using UnityEngine;
using System.Collections.Generic;
using FluffyUnderware.Curvy;

[AddComponentMenu("Scripts/ZenraVik/Ribbons/Ribbon")]
public class Ribbon : MonoBehaviour
{
	/// <summary>
	/// The vertex count fixes both the line renderer size and the sampling step; each vertex i is
	/// sampled at t = i / 39, so vertex 0 is t 0 and vertex 39 is t 1.
	/// </summary>
	const int			k_lineVertices = 40;				// Should stay as 40 since this is the same number of control points used in the ribbon editor
	const int			k_lineSegments = (k_lineVertices - 1);

	public int 			musicTimeMS;							// Start of the ribbon - in MS since the start of the music track
	public int 			durationMS;							// How long it lasts

	CurvySpline			theSplineEx;
	MF_Spline			mfSpline;
	RibbonManager		theManager;

	LineRenderer		theLineRenderer;
	public Vector3[] 	theLineVertices;
	public float[]	 	theLineDistances;
	float 				totalRibbonDistance;

	GameObject 			startSphere;
	GameObject 			endSphere;

	Color 				originalFullGlowColour;

	float 				ribbonGlowCapacitance = 0.5f;
	bool				initialised;
	bool				hasBeenTouched;
	bool				wasOnBefore;

	public Ribbon (int start, int duration)
	{
		musicTimeMS = start;
		durationMS = duration;
	}
	
	public bool HasBeenTouched {
		get {
			return hasBeenTouched;
		} set {
			hasBeenTouched = value;
		}
	}

	private bool Initialise ()
	{
		hasBeenTouched = false;
		wasOnBefore = false;
		ribbonGlowCapacitance = 0.5f;

		var gameTrack = GameTrack.Get ();

		// Until the spline, manager, track and route are ready this returns false without setting
		// anything, so Update calls it again next frame.
		if (!theSplineEx.IsInitialized || !theManager.IsInitialised || !gameTrack.IsInitialised || !gameTrack.myRoute.mfSplineInitialised) {
			return initialised;
		}

		// The manager is fetched again here, but the readiness check above already dereferences
		// the one found in OnEnable.
		theManager = GetComponentInParent<RibbonManager> ();
		if (theManager == null) {
			Debug.LogError ("Ribbon:  " + this + " has no 'RibbonManager' parent and won't work...");
		}

		// On multiplayer determine whether to use player two's tunnel or not
		if (theManager.playerMovement.playerNumber == PlayerNumber.playerTwo) {
			var playerManager = transform.root.GetComponentInChildren<PlayerManager> ();
			if (playerManager.maxPlayer == PlayerNumber.playerOne) {
				// Player two's ribbon counts as initialised in a one-player game but builds no
				// line, spheres or spline, so the glow update is skipped for it.
				initialised = true;
				return initialised;
			}
		}

		float width = 0.01f;
		if (Settings.Get () != null) {
			width = Settings.Get ().ribbonSettings.width;
		}

		// Fewer than two control points would leave no curve to sample, so two default points are
		// added.
		if (theSplineEx.ControlPointCount <= 1) {
			Debug.LogError ("The CurvySpline component in this ribbon didn't have enough control points!");
			theSplineEx.Add ();
			theSplineEx.Add ();
		}

		// Now remap to the current tunnel
		RemapToTunnel (true);

		// Make an MF_Spline as well
		mfSpline = gameObject.AddComponent<MF_Spline> ();
		mfSpline.BuildFromCurvy (theSplineEx);
		mfSpline.Reset ();

		// Disable this spline
		theSplineEx.enabled = false;

		// Add in a line renderer
		theLineRenderer = gameObject.AddComponent<LineRenderer> ();
		theLineRenderer.material = theManager.lineMaterial;
		// The material's own tint is read here and becomes the colour at full glow.
		originalFullGlowColour = theLineRenderer.material.GetColor ("_TintColor");

		Color ss = new Color (1f, 0.8f, 0.2f, 1f);
		theLineRenderer.startColor = theLineRenderer.endColor = ss;
		theLineRenderer.positionCount = k_lineVertices;
		theLineRenderer.startWidth = theLineRenderer.endWidth = width;
		theLineRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		theLineRenderer.receiveShadows = false;

		// Generate a list of vertices for the line renderer
		theLineVertices = new Vector3[k_lineVertices];
		// Each entry is the running arc length up to that vertex: entry 0 is 0 and entry 39 equals
		// totalRibbonDistance.
		theLineDistances = new float[k_lineVertices];
		totalRibbonDistance = 0f;
		Vector3 prevPos = Vector3.zero;
		for (int i = 0; i < k_lineVertices; i++) {
			float d = i / (float)(k_lineSegments);
			Vector3 v = mfSpline.GetPosition (d);
			theLineVertices [i] = v;
			theLineRenderer.SetPosition (i, theLineVertices [i]);
			if (i > 0) {
				totalRibbonDistance += (prevPos - v).magnitude;
			}
			theLineDistances [i] = totalRibbonDistance;
			prevPos = v;

			if (startSphere == null && i == 0) {
				startSphere = GameObject.CreatePrimitive (PrimitiveType.Sphere);
				startSphere.transform.position = v;
				startSphere.transform.localScale = Vector3.one * width;
				startSphere.transform.parent = transform;
				startSphere.name = "Starting 'end-cap'";
				var thatRenderer = startSphere.GetComponent<Renderer> ();
				if (thatRenderer) {
					thatRenderer.material = theManager.lineMaterial;
					thatRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
					thatRenderer.receiveShadows = false;
				}
			}
			if (endSphere == null && (i + 1) == k_lineVertices) {
				endSphere = GameObject.CreatePrimitive (PrimitiveType.Sphere);
				endSphere.transform.position = v;
				endSphere.transform.localScale = Vector3.one * width;
				endSphere.transform.parent = transform;
				endSphere.name = "Trailing 'end-cap'";
				var thatRenderer = endSphere.GetComponent<Renderer> ();
				if (thatRenderer) {
					thatRenderer.material = theManager.lineMaterial;
					thatRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
					thatRenderer.receiveShadows = false;
				}
			}
		}
		initialised = true;
		// The ribbon hides itself once built; something outside must enable it when its time
		// comes.
		gameObject.SetActive (false);

		// Calculate ribbon score
		float scorePerSecond = PlayerScore.RibbonPerSecondScore (Settings.ScoreSettings_RibbonBaseAccuracy);
		float durationSeconds = durationMS / 1000f;
		// The score is truncated per ribbon; for example 150 points per second over 2500 ms gives
		// 375.
		int scoreForRibbon = (int)(scorePerSecond * durationSeconds);
			
		ZenraVik.Platform.AddToBaseScore (scoreForRibbon);
		return initialised;
	}

	/// <summary>
	/// Returns the fraction through the ribbon in [0, 1), or -1 outside its span. Example: start
	/// 10000, duration 4000, time 11000 gives 0.25.
	/// </summary>
	public float IsDuring (int timeMS)
	{
		float retVal = -1f;
		// Adjust the timeMS just for this ribbon
		timeMS -= musicTimeMS;
		
		if (timeMS >= 0 && timeMS < durationMS) {
			retVal = timeMS / (float)durationMS;		
		}

		return retVal;
	}
	
	public Vector3 GetPositionForTF (float tf)
	{
		if (mfSpline != null) {
			return mfSpline.GetPosition (tf);
		}
		return Vector3.zero;
	}
	
	public Quaternion GetOrientationForTF (float tf)
	{
		if (mfSpline != null) {
			return mfSpline.GetOrientation (tf);
		}
		return Quaternion.identity;
	}

	void Start ()
	{
		initialised = false;
		hasBeenTouched = false;
		theSplineEx = gameObject.GetComponent<CurvySpline> ();

		if (theSplineEx == null) {
			Debug.LogError ("No CurvySpline component in ribbon! Please add one.");
		}
	}

	public float GetCurrentAngleToShip (Vector3 shipPosition)
	{
		float angle = 0f;

		Vector3 inGamePos = theManager.gameTrack.myRoute.GetPosition_INGAME (theManager.gameTrack.musicTime);

		// Get the time factor from the ribbon to work out the distance along the ribbon that we're at
		float tfFromRibbon = (theManager.gameTrack.musicTime - musicTimeMS) / (float)durationMS;
		float distanceAlongRibbon = totalRibbonDistance * tfFromRibbon;
		
		// Use the distances to find the indices to interpolate the angles between
		int startInd = 0;		
		int endInd = 1;

		// Walks forward to the first vertex whose running distance reaches the target; startInd
		// stays one behind.
		for (; endInd < k_lineVertices && distanceAlongRibbon > theLineDistances [endInd]; endInd++) {
			startInd++;
		}			

		Vector3 ourIdealPoint = theLineVertices [startInd];
		Vector3 startArcPos = theLineVertices [startInd];
		Vector3 endArcPos = theLineVertices [startInd];

		// Past the last vertex endInd is 40 and the ideal point stays on the final vertex with no
		// interpolation.
		if (endInd < k_lineVertices) {
			float segDist = theLineDistances [endInd] - theLineDistances [startInd];
			// Two coincident vertices make segDist zero and p not a number.
			float p = (distanceAlongRibbon - theLineDistances [startInd]) / segDist;

			startArcPos = theLineVertices [startInd];
			endArcPos = theLineVertices [endInd];
			ourIdealPoint = Vector3.Lerp (startArcPos, endArcPos, p);
		}
		
		Vector3 forwardPoint =  ourIdealPoint;

		// Set the fuse node for processing in Arc2
		theManager.playerMovement.SetRibbonFuseNode (ourIdealPoint);
		theManager.playerMovement.SetRibbonArcNode (ourIdealPoint);

		Vector3 fromPlayerToRibbon = (shipPosition - inGamePos);
		Vector3 forwardDir = (forwardPoint - inGamePos);

		// Transform these directions into the tunnel space
		Quaternion invTunnelOrient = Quaternion.Inverse (theManager.gameTrack.myRoute.GetOrientation_INGAME (theManager.gameTrack.musicTime));
		fromPlayerToRibbon = invTunnelOrient * fromPlayerToRibbon;
		forwardDir = invTunnelOrient * forwardDir;

		// We need to Zero out the Z-component so we can work out the 'flattened' angles
		fromPlayerToRibbon.z = forwardDir.z = 0f;

		ZenraVik.Platform.CurrentRibbonDirection = new Vector2 (forwardDir.x, forwardDir.y);

		angle = Vector3.Angle (fromPlayerToRibbon, forwardDir);

		return angle;
	}

	public float GetCurrentAngleOfRibbon ()
	{		
		int musicTime = theManager.gameTrack.musicTime;
		float tfFromRibbon = (musicTime - musicTimeMS) / (float)durationMS;
		Vector3 inGamePos = theManager.gameTrack.myRoute.GetPosition_INGAME (theManager.gameTrack.musicTime);
		Quaternion invRouteRot = Quaternion.Inverse (theManager.gameTrack.myRoute.GetOrientation_INGAME (theManager.gameTrack.musicTime));

		Vector3 relForward = (invRouteRot) * (mfSpline.GetPosition (tfFromRibbon) - inGamePos).normalized;
		relForward.z = 0;
		// Gives a signed angle in the tunnel plane from the right axis: positive above, negative
		// below.
		float retval = Vector3.Angle (relForward, Vector3.right);
		if (relForward.y < 0f) {
			retval = -retval;
		}
		return retval;
	}

	private void OnEnable ()
	{
		theManager = GetComponentInParent<RibbonManager> ();
	}

	/// <summary>
	/// Remap the spline in our own coordinate space so that it maps onto the current INGAMETUNNEL
	/// </summary>
	/// <returns>The array of control points</returns>
	Vector3[] RemapToTunnel (bool InGame = false)
	{
		var retlist = new List<Vector3> ();
		if (theManager.gameTrack != null) {
			for (int i = 0; i < theSplineEx.ControlPointCount; i++) {

				// Convert each control point into in-game coordinates
				Vector3 controlPoint = theSplineEx.ControlPoints [i].Position;

				// Determine which tunnel it should be on & find its radius
				int controlPointTime = (int)(controlPoint.z * durationMS) + musicTimeMS;

				// Find out which player movement group to use
				// Note: the player movement component's group (taken from tunnels) may change, so we need to use the Ribbon Manager's band
				float movementBand = theManager.gameTrack.PlayerMovementRadius;
				Settings sets = Settings.Get ();
				// With at least two play fields, the narrower or wider of the first two radii
				// replaces the track radius, so every ribbon shares one band.
				if (sets != null && sets.playFieldSettings != null && sets.playFieldSettings.Length > 1) {
					var p1 = sets.playFieldSettings [0];
					var p2 = sets.playFieldSettings [1];
					float m1 = Mathf.Min (p1.shipMovementRadius, p2.shipMovementRadius);
					float m2 = Mathf.Max (p1.shipMovementRadius, p2.shipMovementRadius);

					if (sets.ribbonSettings.forceWideTunnel) {
						movementBand = m2;
					} else {
						movementBand = m1;
					}
				}

				// Scale the radius param by the tunnel radius to make a local vector
				Vector3 pointRelTunnelRoot = new Vector3 (controlPoint.x, controlPoint.y, 0) * movementBand;

				// Transform into world space using the orientation of the relevant tunnel
				Quaternion tunnelOrient = theManager.gameTrack.myRoute.GetOrientation_INGAME (controlPointTime);
				Vector3 tunnelOrigin = theManager.gameTrack.myRoute.GetPosition_INGAME (controlPointTime);
				if (InGame) {
					theSplineEx.ControlPoints [i].Position = tunnelOrigin + (tunnelOrient * pointRelTunnelRoot);
				} else {
					retlist.Add (tunnelOrigin + (tunnelOrient * pointRelTunnelRoot));
				}
			}
		}
		return retlist.ToArray ();
	}

	void InternalSetRibbonGlow (float glowFactor)
	{
		Color where = Color.white;

		// These have to be computed sequentially
		if (glowFactor <= 0.5f) {
			where = Color.Lerp (theManager.ribbonColourOff, theManager.ribbonColourIdle, Mathf.Clamp01 (glowFactor * 2f));
		} else {
			where = Color.Lerp (theManager.ribbonColourIdle, originalFullGlowColour, Mathf.Clamp01 ((glowFactor - 0.5f) * 2f));
		}

		theLineRenderer.material.SetColor ("_TintColor", where);
	}

	public Vector3 GetEndPoint ()
	{
		return endSphere.transform.position;
	}

	public Vector3 GetStartPoint ()
	{
		return startSphere.transform.position;
	}

	/*
	 * Set the factor from 0..1 where 1 is 'bright and beefy' and 0 is 'off or rather dull'
	 * The higher it gets past some threshold value, the brighter it will get
	 * The lower it gets, the dimmer it will be 
	 */

	public void SetRibbonGlow (float glow)
	{
		glow = Mathf.Clamp01 (glow);

		if (glow >= 0.5f) {
			wasOnBefore = true;
			// If we're beyond the threshold, make our lerping 'fast' so we can brighten quickly
			if (glow > ribbonGlowCapacitance) {
				// Rising glow moves halfway to the target in one call; falling glow above 0.5
				// eases by frame time.
				ribbonGlowCapacitance = Mathf.Lerp (ribbonGlowCapacitance, glow, 0.5f);
			} else {
				ribbonGlowCapacitance = Mathf.Lerp (ribbonGlowCapacitance, glow, Time.deltaTime);
			}
		} else if (wasOnBefore) {
			ribbonGlowCapacitance = glow;
			wasOnBefore = false;
		}
	}

	float IntensityFromCapacitance (float cap)
	{
		if (cap < 0.5f) {
			// Below 0.5 the value is remapped to 0..1 and squared, then halved; for example 0.25
			// becomes 0.125.
			cap /= 0.5f;
			cap = cap * cap * 0.5f;

			// flicker the ribbon intensity slightly - deliberate hazz!
			if ((cap > 0.05f && cap < 0.07f) || (cap > 0.1f && cap < 0.12f)) {
				cap = 0.7f;
			}
		}
		return Mathf.Clamp01 (cap);
	}

	void UpdateRibbonGlow ()
	{
		// Each frame the stored glow relaxes toward the idle value 0.5, at 1.5 times frame time.
		float newCap = Mathf.Lerp (ribbonGlowCapacitance, 0.5f, (Time.deltaTime * 1.5f));
		float newIntensity = IntensityFromCapacitance (newCap);
		InternalSetRibbonGlow (newIntensity);
		ribbonGlowCapacitance = newCap;
	}

	void Update ()
	{
		if (!initialised && !Initialise ()) {
			return;
		}

		if (theLineRenderer != null) {
			UpdateRibbonGlow ();
		}
	}
}
