/*
 * Draws a targeting reticle on the GUI layer and a world-space arc that follows it, both animated
 * to the music. Update reads the tempo from GameTrack and compares the allocated-missile count
 * with the player's lock limit, then installs or removes beat handlers. Those handlers drive
 * pulseRadar and bulletsVisible, which OnGUI reads when it draws the reticle, the missile slots,
 * the bullet rack, the fire rings and the rotating radar sweep. Start creates a LineRenderer, and
 * LateUpdate bends it into an elliptical arc that points from the screen centre towards the
 * reticle. ScreenPosition is in GUI coordinates and is written through its property.
 */
using UnityEngine;
using ZenraVik;

[AddComponentMenu("Scripts/ZenraVik/Player/Reticle")]
public class Reticle : MonoBehaviour 
{
	public Texture reticleTexture;
	public Texture outerWhite;
	public Texture outerBlack;
	public Texture[] reticleMissileSlots;
	[Tooltip ("For non-Chinese builds, a skull icon")]
	public Texture allMissilesAllocatedTexture;
	[Tooltip ("The Chinese alternative icon to the skull")]
	public Texture allMissilesAllocatedTextureCH;
	public Texture radarSweepTexture;

	[Tooltip ("The new horizontal lineup of allocated missiles, this is the background texture")]
	public Texture bulletRackTexture;
	[Tooltip ("The new horizontal lineup of allocated missiles, this is an individual bullet texture")]
	public Texture bulletTexture;
	[Tooltip ("Offset from left of rack to the first bullet, used to position over the rack holes.")]
	public float firstBulletOffset = 8;
	[Tooltip ("Spacing between the bullets, used to position successive bullets over the rack holes.")]
	public float bulletSpacing = 16;
	[Tooltip ("The pulsing frequency... each beat is on for 3 cycles then off for 1... so a value of quarter here means cycle lasts a bar")]
	public MIDITools.EBarFraction bulletFlashFraction = MIDITools.EBarFraction.sixteenth;
	public float radarSweepSpeed = 1.0f;
	public GameObject targetsMaxedIndicator;
	public Material reticlePathMaterial;

	LineRenderer reticlePath;
    /// <summary>
    /// Must equal the 32 points LateUpdate writes (t runs from -16 to 15). A different count would
    /// leave stale points or index past the end.
    /// </summary>
    static int k_numPositions = 32;

    /// <summary>
    /// Multiplier passed to Platform.ScalePixelsToScreen in OnGUI. It sizes every texture drawn.
    /// </summary>
    float fixedScale = 1.0f;
    public float reticlePathWidth = 0.01f;
    public float Scale 
	{ 
		get 
		{ 
			return fixedScale; 
		} 
		set 
		{
			fixedScale = value; 
		} 
	}
        
	/// <summary>
	/// Set to 1 on each pulse beat and reduced by 5 per second in Update, so a flash lasts 0.2 s.
	/// It drives rumble strength and the radar sweep alpha.
	/// </summary>
	float pulseRadar;

	int numMissilesAllocated;
    public int NumMissilesAllocated
    {
        get
        {
            return numMissilesAllocated;
        }
        set
        {
            numMissilesAllocated = value;
        }
    }

	/// <summary>
	/// Angle in degrees for the radar sweep. Update recomputes it each frame from the time left to
	/// the next beat.
	/// </summary>
	float rotationAngle;
    
	/// <summary>
	/// GUI-space position, with the origin at the top left and y pointing down. Start centres it on
	/// the screen.
	/// </summary>
	Vector2 screenPosition;

	public Vector2 ScreenPosition
	{
		get { return screenPosition; }
		set { screenPosition = value; }
	}

    GameTrack gameTrack;

    /// <summary>
    /// True while OnPulse and OnHalfPulse are registered with GameTrack for pulseFraction. It stops
    /// the same pair being registered twice.
    /// </summary>
    bool pulseFractionInUse;
    MIDITools.EBarFraction pulseFraction;
    
	/// <summary>
	/// Seconds that set the white and black ring scales in OnGUI. They are kept between 0 and
	/// barDuration.
	/// </summary>
	float firedTimerWhite;
	float firedTimerBlack;

	
    void Start() 
	{

        gameTrack = GameTrack.Get();

		rotationAngle = 0.0f;
		numMissilesAllocated = 0;

		screenPosition = new Vector2 (Screen.width / 2f, Screen.height / 2f);
        pulseFractionInUse = false;

        // The line starts as a 100-unit circle at z 10. LateUpdate overwrites all of its points
        // every frame.
        reticlePath = gameObject.AddComponent<LineRenderer>();
        reticlePath.material = reticlePathMaterial;
        reticlePath.startColor = reticlePath.endColor = Color.white;
        reticlePath.positionCount = k_numPositions;
        reticlePath.startWidth = reticlePath.endWidth = reticlePathWidth;
        for (var p = 0; p < k_numPositions; p++)
        {
            var f = (float)p / (float)(k_numPositions - 1);
            var a = f * 2 * Mathf.PI;
            reticlePath.SetPosition(p, new Vector3(100 * Mathf.Sin(a), 100 * Mathf.Cos(a), 10.0f));
        }
	}
    /// <summary>
    /// Called by GameTrack on each bulletFlashFraction beat. It advances the bullet blink cycle.
    /// </summary>
    void OnHalfPulse()
    {
        PulseBullets();
    }
    /// <summary>
    /// Called on each pulseFraction beat. It restarts the radar flash.
    /// </summary>
    void OnPulse()
    {
        pulseRadar = 1.0f;
    }

    void OnEnable()
    {                
    }

    void OnDisable()
    {

    }

    /// <summary>
    /// Removes both handlers only if they were installed, so calling this every frame does nothing
    /// extra. Resetting bulletsVisible to 1 leaves the bullets shown once the blinking stops.
    /// </summary>
    void UninstallPulseTrigger()
    {
        if (pulseFractionInUse)
        {
            
            GameTrack.UninstallEventHandler(pulseFraction, OnPulse);
            pulseFractionInUse = false;
            
            GameTrack.UninstallEventHandler(bulletFlashFraction, OnHalfPulse);
        }
        bulletsVisible = 1;
    }

    /// <summary>
    /// Registers the beat handlers for the player's current pulse fraction. If the fraction changed
    /// while handlers are registered, the old pair is removed first; because pulseFraction still
    /// differs from f, the new pair is then installed. When the same fraction is already in use
    /// nothing is added. A first install waits while the track is reloading, unless f differs from
    /// the stored fraction.
    /// </summary>
    void InstallPulseTrigger(PlayerMovement pm)
    {
        var f = pm.GetCurrentPulseFraction();
        if (pulseFractionInUse && pulseFraction != f)
        {
            // uninstall current fraction
            UninstallPulseTrigger();
        }
        if (pulseFraction != f || (!pulseFractionInUse && !gameTrack.IsReloading))
        {
            pulseFraction = f;
		    pulseFractionInUse = true;
		    GameTrack.InstallEventHandler(pulseFraction, OnPulse);
            GameTrack.InstallEventHandler(bulletFlashFraction, OnHalfPulse);
        }
    }

	void LateUpdate () 
	{
		Vector2 midScreen = new Vector2 (Screen.width, Screen.height) * 0.5f;
		Vector2 p = screenPosition - midScreen;
		Vector2 o = gameTrack.ReticleCentreOffset;
		// The centre offset is in half-screen-height units with y pointing up, so its y is negated
		// to match GUI space.
		p -= new Vector2(o.x * Screen.height * 0.5f, -o.y * Screen.height * 0.5f);

		Vector2 extentScale = gameTrack.ReticleExtentScale;

		Vector2 rawExtents = extentScale * Screen.height;
		Vector2 pNormalised = new Vector2(p.x/rawExtents.x, p.y/rawExtents.y);
		// The arc widens as the reticle moves away from the centre. At the edge of the extents
		// widthScaling is 1; a quarter of the way out it is 0.25^1.5 = 0.125; at the exact centre
		// it is 0, so all points collapse onto one.
		float widthScaling = Mathf.Pow (pNormalised.magnitude, 1.5f);
        p.Normalize();

        float angle = 0.0f;
		// Vector2.Angle only returns 0 to 180 degrees, so angles below the x axis are mirrored to
		// cover the full range from 0 to 2π.
		angle = Mathf.Deg2Rad * Vector2.Angle (Vector2.right, p);
		if (p.y < 0)
		{
			angle = 2.0f * Mathf.PI - angle;
		}

		int positionNum = 0;
		for (int t = -16; t < 16; t++)
		{
			float s = t;
			// Points are 0.1 * widthScaling radians apart. With widthScaling 1 the arc runs from
			// angle - 1.6 to angle + 1.5 radians.
			float newAngle = angle + s * 0.1f*widthScaling;

			Vector3 mid = new Vector3(ZenraVik.Platform.RenderWidth / 2f, ZenraVik.Platform.RenderHeight / 2f, 1);

			Vector3 trans = new Vector3(o.x, o.y, 0);

			float aspect = (float)Screen.width/(float)Screen.height;
			float defAspect = (float)ZenraVik.Platform.RenderWidth/(float)ZenraVik.Platform.RenderHeight;

			// Converts the half-height unit used by the extents into render pixels. When the
			// screen is wider than the render aspect, the x scale is narrowed to match.
			Vector3 metreScale = new Vector3(ZenraVik.Platform.RenderHeight * 0.5f * defAspect / aspect, ZenraVik.Platform.RenderHeight * 0.5f, 0);
			// The sine is negated because the angle was measured in GUI space, where y points
			// down, while this point is built in screen space, where y points up.
			Vector3 ret3 = new Vector3 (Mathf.Cos(newAngle) * extentScale.x * metreScale.x, -Mathf.Sin(newAngle) * extentScale.y * metreScale.y, 0) + new Vector3(trans.x*metreScale.x, trans.y * metreScale.y, 0);
			Vector3 realCor3 = mid + ret3;	
			// The z of 1 taken from mid places every point one unit in front of the main camera.
			Vector3 ray = Camera.main.ScreenToWorldPoint(realCor3);

			reticlePath.SetPosition(positionNum++, ray);
		}

        
	}

	int bulletsVisible = 1;
	void PulseBullets()
	{
		// Cycles 1, 2, 3, 0, so the bullets are hidden on one flash beat in four.
		bulletsVisible = (bulletsVisible + 1) % 4;
	}

	void Update () 
	{
		GameTrack gameTrack = GameTrack.Get ();

		if (gameTrack)
		{
			if(gameTrack.IsPaused())
			{
				return;
			}

			// Bar length in seconds. OnGUI uses it to time the ring animations.
			barDuration = gameTrack.tempoMap.GetBarDurationAtTimeMS(gameTrack.musicTime) / 1000f;
        }

        var playerMovement = GetComponentInParent<PlayerMovement>();
        // Decays even when no handler is installed, so a flash still fades out after the trigger
        // is removed.
        pulseRadar = Mathf.Max(0, pulseRadar - Time.deltaTime * 5);
        if (playerMovement != null)
        {
            // only enable the beat flash when the bullets are maxed out
            if (numMissilesAllocated == playerMovement.MaxLocks)
            {
                if (targetsMaxedIndicator != null && !targetsMaxedIndicator.activeInHierarchy)
                {
                    targetsMaxedIndicator.SetActive(true);
                }

                playerMovement.SetRumbleHF(pulseRadar);
                playerMovement.SetRumbleRT(pulseRadar);
                // Called every frame while the missiles are maxed. InstallPulseTrigger only
                // registers when something has changed.
                InstallPulseTrigger(playerMovement);
            }
            else
            {
                UninstallPulseTrigger();
                if (targetsMaxedIndicator != null && targetsMaxedIndicator.activeInHierarchy)
                {
                    targetsMaxedIndicator.SetActive(false);
                }
            }
        }
	
        // While no handlers are installed, the sweep follows the player's current fraction instead
        // of the last stored one.
        var fractionToUse = pulseFraction;
        if (!pulseFractionInUse)
        {
            if (playerMovement != null)
            {
                fractionToUse = playerMovement.GetCurrentPulseFraction();
            }
        }
        
        float t = gameTrack.GetTimeToNextMS(fractionToUse);
        // Length of one fraction interval in ms. For example, a 2000 ms bar with a divisor of 4
        // gives 500; with 125 ms left to the next beat the angle is 360 - 360 * 125 / 500 = 270.
        // The sweep therefore turns a full circle in each interval.
        float rotation = (float)gameTrack.DurationOfNextBarMS() / (float)GameTrack.DivisorFromFraction(fractionToUse);
		rotationAngle = 360.0f - 360.0f * t / rotation ;
	}
		
	float barDuration = 1.0f;
	void OnGUI () 
	{
		if(gameTrack && gameTrack.IsPaused())
		{
			return;
		}

		float scalef = ZenraVik.Platform.ScalePixelsToScreen (fixedScale);

		var reticlePos = new Rect ();
		reticlePos.width = reticleTexture.width*scalef;
		reticlePos.height = reticleTexture.height*scalef;
		reticlePos.center = screenPosition;

        Rect bulletRackPos = new Rect();
        Rect bulletPos = new Rect();
        Vector2 bulletPivotPos = Vector2.zero;
        if (bulletRackTexture != null && bulletTexture != null && numMissilesAllocated > 0 && bulletsVisible > 0)
        {
            bulletRackPos.width = bulletRackTexture.width * scalef;
            bulletRackPos.height = bulletRackTexture.height * scalef;
            // Places the rack so its centre sits one rack height above the reticle's bottom edge,
            // since GUI y grows downward.
            bulletRackPos.center = screenPosition + new Vector2(0, reticlePos.height / 2) - new Vector2(0, bulletRackPos.height);

            bulletPos.width = bulletTexture.width * scalef;
            bulletPos.height = bulletTexture.height * scalef;
            bulletPivotPos = bulletRackPos.center;
            // The first bullet is centred firstBulletOffset scaled pixels in from the rack's left
            // edge, level with the rack's centre.
            bulletPivotPos.x = bulletRackPos.xMin + firstBulletOffset * scalef;
            bulletPos.center = bulletPivotPos;
            GUI.DrawTexture(bulletRackPos, bulletRackTexture);
        }
        
        GUI.DrawTexture(reticlePos, reticleTexture);
        
      

		if(outerWhite != null && outerBlack != null)
		{
            PlayerMovement pm = GetComponentInParent<PlayerMovement>();
            // While DeathRowCount is above zero both rings shrink at 2 per second; otherwise the
            // white ring grows at 16 and the black at 4 per second. With a 2 s bar, the rings
            // expand from 0.65 to full size in 0.125 s and 0.5 s, and shrink back over up to 1 s.
            if (pm.DeathRowCount > 0)
            {

                firedTimerWhite = Mathf.Max(0, firedTimerWhite -= (Time.deltaTime) * 2);
                firedTimerBlack = Mathf.Max (0, firedTimerBlack -= (Time.deltaTime) * 2);


            }
            else
            {
                firedTimerWhite = Mathf.Min(barDuration, firedTimerWhite += (Time.deltaTime) * 16);
                firedTimerBlack = Mathf.Min (barDuration, firedTimerBlack += (Time.deltaTime) * 4);
            }

			// Falls back to 1 when barDuration is zero, so the division never uses zero.
			float whiteFade = Mathf.Clamp01(firedTimerWhite / (barDuration > 0.0f ? barDuration : 1.0f));
			float blackFade = Mathf.Clamp01(firedTimerBlack / (barDuration > 0.0f ? barDuration : 1.0f));

			float whiteScale = Mathf.Lerp(0.65f, 1.0f, whiteFade);
			float blackScale = Mathf.Lerp(0.65f, 1.0f, blackFade);

			Rect whiteRingPos = reticlePos;
			whiteRingPos.width *= whiteScale;
			whiteRingPos.height *= whiteScale;
			whiteRingPos.center = screenPosition;

			Rect blackRingPos = reticlePos;
			blackRingPos.width *= blackScale;			
			blackRingPos.height *= blackScale;
			blackRingPos.center = screenPosition;

			GUI.DrawTexture(whiteRingPos,  outerWhite);
			GUI.DrawTexture(blackRingPos,  outerBlack);
		}


        // Draws one slot overlay per allocated missile, capped by the number of slot textures.
        // bulletPos was laid out above only when missiles are allocated, which this loop also
        // requires. Each bullet moves bulletSpacing scaled pixels to the right of the last.
        for (var d = 0; d < Mathf.Min(reticleMissileSlots.Length, numMissilesAllocated); d++)
        {
            GUI.DrawTexture(reticlePos, reticleMissileSlots[d]);
            if (bulletRackTexture != null && bulletTexture != null && bulletsVisible > 0)
            {
                GUI.DrawTexture(bulletPos, bulletTexture);
                bulletPivotPos.x += bulletSpacing * scalef;
                bulletPos.center = bulletPivotPos;
            }
        }
        
		
		float radarAlpha = 0.25f;

		// With exactly eight missiles the skull overlay is drawn, and the radar alpha rises from
		// 0.25 to as much as 1.0 as pulseRadar flashes.
		if(numMissilesAllocated == 8)
		{			
			GUI.DrawTexture(reticlePos,  allMissilesAllocatedTexture);
			radarAlpha += Mathf.SmoothStep(0.0f, 0.75f, pulseRadar);
		}



		var boundingBox = new Vector2(reticlePos.xMin + reticlePos.width * 0.5f, reticlePos.yMin + reticlePos.height * 0.5f);
		
		// GUI.matrix and GUI.color are global GUI state. They are saved and restored so the
		// rotation and transparency affect only the radar sweep.
		var prevMatrix = GUI.matrix;
		var prevColor = GUI.color;
		
		GUI.color =  new Color (1.0f, 1.0f, 1.0f, radarAlpha);
		GUIUtility.RotateAroundPivot (rotationAngle, boundingBox);
		GUI.DrawTexture (reticlePos, radarSweepTexture);

		GUI.matrix = prevMatrix;
		GUI.color = prevColor;
    }
}
