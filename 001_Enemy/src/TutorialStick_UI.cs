/*
 * Draws the same stick guide with Canvas Images instead of a mesh. Start creates four child images
 * stretched over this object. Each Update picks a direction the same way the mesh guide does.
 * UpdateSprites then either shows only the centre image, or turns the extent and arrow images
 * toward the stick and shifts the arrow along it.
 */
using UnityEngine;
using UnityEngine.UI;	
using ZenraVik;

public class TutorialStick_UI : MonoBehaviour {
	public enum WhichStick { leftStick, rightStick, ribbonPosition, circularAnimation, waggleAnimation };
   
	private Image stickCentreImg;
	private Image stickExtentImg;
	private Image stickArrowImg;

	// Sprites that are to be used for the ribbon control guide
    public Sprite backingSprite;
    public Sprite stickCentreSprite;
    public Sprite stickExtentSprite;
    public Sprite stickArrowSprite;

    public Vector2 stickVector = Vector2.right;
    public WhichStick stick;

    
    private Vector2 circularMotion = Vector2.up;
    private float circularTimer = 0.0f;


	// Used to create new images that can be used to make a UI in the Canvas
	void CreateImage(out GameObject newGameObject, out Image newImage, string imageName, Sprite imageSprite)
	{
		// Adding an Image gives the object a RectTransform, so the cast below works. Anchors at 0
		// and 1 with zero offsets stretch the child over this object's rect.
		newGameObject = new GameObject ();
		newGameObject.name = "Stick background";
		newImage = newGameObject.AddComponent<Image> (); 
		newGameObject.transform.SetParent (transform);
		RectTransform r = newGameObject.transform as RectTransform;	
		r.anchorMin = Vector2.zero;
		r.anchorMax = Vector2.one;
		r.localScale = Vector3.one;
		r.offsetMin = Vector3.zero;
		r.offsetMax = Vector3.zero;
		r.localPosition = Vector3.zero;
		newImage.sprite = imageSprite;
	}

	// Creates the background, stick centre, stick extent and arrow images
	private void Start() 
	{
		gameObject.layer = LayerMask.NameToLayer("UI");
 
		GameObject stickObject;
		Image backgroundImage;
		// Creation order sets sibling order, and uGUI draws later siblings on top, so the arrow
		// covers the extent, centre and background. The background image is not kept, so it is
		// never toggled.
		CreateImage (out stickObject, out backgroundImage, "Background", backingSprite);
		CreateImage (out stickObject, out stickCentreImg, "Centre", stickCentreSprite);
		CreateImage (out stickObject, out stickExtentImg, "Extent", stickExtentSprite);
		CreateImage (out stickObject, out stickArrowImg, "Arrow", stickArrowSprite);
	}

    public void StartCicularMotion(float duration)
    {
        circularTimer = duration;
    }


    // detect which stick to read from and update UI
	void Update () 
    {
        // Same timer scheme as the mesh guide: waggle re-arms at 0.5 s, and the other modes drop
        // to a zero vector, which shows the centre image.
        circularTimer = Mathf.Max(0.0f, circularTimer - Time.deltaTime);
        if (circularTimer > 0.0f)
        {
            if (stick == WhichStick.waggleAnimation)
            {
                float sineOfTime = Mathf.Sin(circularTimer * Mathf.PI * 8.0f);
				circularMotion = new Vector2(sineOfTime, 0.0f);
            }
            else
            {
                float motion = 3.0f * Mathf.Sin(circularTimer * Mathf.PI);
                circularMotion = new Vector2(Mathf.Sin(motion), Mathf.Cos(motion));
            }
        }
        else
        {
            if (stick == WhichStick.waggleAnimation)
            {
                StartCicularMotion(0.5f);
            }
            else
            {
                circularMotion = Vector2.zero;
            }
        }

        
        Controller controller = Platform.GetPlayer1Controller();
	    if (controller != null)
        {
            Vector2 vec = Vector2.zero;
            switch (stick)
            {
                case WhichStick.leftStick:
                    vec = controller.LeftStick_RAW;
                    break;
                case WhichStick.rightStick:
                    vec = controller.RightStick_RAW;
                    break;
                case WhichStick.ribbonPosition:
                    vec = Platform.CurrentRibbonDirection;
                    break;
                case WhichStick.circularAnimation:
                    vec = circularMotion;
                    break;
                case WhichStick.waggleAnimation:
                    vec = circularMotion;
                    break;
            }
            UpdateSprites(vec, 1.0f);    
        }
        else
        {
            UpdateSprites(stickVector, 1.0f);    
        }
	}

	/// <summary>
	/// Needs the images from Start. Above a magnitude of 0.25 it shows the extent and arrow images;
	/// otherwise it shows only the centre image.
	/// </summary>
	void UpdateSprites(Vector2 stickPos, float arrowOpacity)
    {
		
		Rect rt;
        float size;

        // Text on stick
        if (stickPos.magnitude > 0.25f)
        {
            stickCentreImg.enabled = false;
            stickExtentImg.enabled = true;
            stickArrowImg.enabled = true;
			
            // work out animation
            float animationSize = -0.5f + 0.7f * (Mathf.Abs(Mathf.Sin(Time.timeSinceLevelLoad * 4.0f)));

            // work out angle in degrees
            float angle = Vector2.Angle(Vector2.right, stickPos.normalized);
            if (stickPos.y < 0.0f)
            {
                angle = -angle;
            }
            

			// The +180 makes the art face the stick: input (1,0) gives angle 0 and a 180° turn,
			// and (0,-1) gives -90 and a 90° turn.
			stickExtentImg.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, angle+180);
			stickArrowImg.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, angle+180);
			const float text_scale	= 0.8f;
			rt 	= stickArrowImg.rectTransform.rect;
            // The arrow is stretched over the parent, so the shift scales with UI size. A width of
            // 100 gives size 80; at full stick and animationSize 0.2 the arrow moves 8 units
            // opposite the stick.
            size = rt.width * text_scale;
			
            Vector3 p = new Vector3(-stickPos.x, -stickPos.y, 0.0f) * animationSize * size * 0.5f;
            stickArrowImg.transform.localPosition = p;

            
            // The arrow takes the same cubed falloff with ribbon accuracy as the mesh guide, on
            // all four colour channels.
            float opacity = Mathf.Pow(1.0f - Platform.CurrentRibbonAccuracy, 3.0f);
            stickArrowImg.color = new Color(opacity, opacity, opacity, opacity);
        }
        else
        {
            stickCentreImg.enabled = true;
            stickExtentImg.enabled = false;
            stickArrowImg.enabled = false;
        }

        return;
    }
    
}
