/*
 * Keeps the main camera drawing into an off-screen RenderTexture whose size follows width and
 * height, and shows that texture on the RawImage of the object named SceneRenderImage. Setup seeds
 * the current size from the camera's existing target texture and finds the image. It reruns on
 * enable, on an active-scene change, and every frame until it succeeds. Once initialised, Update
 * rebuilds the texture whenever the requested size differs, and hands it to the main camera, the
 * Settings alternative cameras and the image.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DynamicRenderSize : MonoBehaviour
{
	public RawImage theImage;
	private RenderTexture currentTexture;
	public int width = 1920;
	public int height= 1080;
	private bool initialised = false;

	const int kFixedWidth = 320;
	const int kFixedHeight = 240;
	int currentWidth = 1920;
	int currentHeight = 1080;

	private void OnSceneChange(Scene oldScene, Scene newScene)
	{
		initialised = false;
		Setup();
	}

	void Setup()
	{
		Camera cam = Camera.main;

		Application.targetFrameRate = 100;

		// With no camera or no camera render texture, initialised stays false, the error is
		// logged, and Update retries on the next frame.
		RenderTexture rt = cam != null ? cam.targetTexture : null;
		if(rt != null)
		{
			currentWidth = rt.width;
			currentHeight = rt.height;
			width = currentWidth;
			height = currentHeight;

			GameObject rawRenderImageHolder = GameObject.Find("SceneRenderImage");
			if(rawRenderImageHolder != null)
			{
				// With this approach, we dynamically adjust the resolution on completion of a frame as per;
				// First lines of Update() below
				theImage = rawRenderImageHolder.GetComponent<RawImage>();
				ZenraVik.Platform.UpdateGraphicalQuality();

				initialised = true;
			}
		}
		
		if(!initialised)
		{
			Debug.LogError("Failed to find either the render texture of the camera or the usage of the image");
		}
	}

	void Start()
	{
		Setup();

		// Removing first leaves only one subscription for this instance.
		SceneManager.activeSceneChanged -= this.OnSceneChange;
		SceneManager.activeSceneChanged += this.OnSceneChange;
	}

	void OnEnable()
	{
		initialised = false;
		Setup();
	}

	void OnDisable()
	{
		initialised = false;
	}

	/// <summary>
	/// Only records the request; Update applies it on a later frame once initialised.
	/// </summary>
	public void SetNewDimensions(int w, int h)
	{
		width = w;
		height = h;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(!initialised)
		{
			Setup();
		}
		else
		{
			// For example, SetNewDimensions(1280, 720) while at 1920x1080 creates a 1280x720
			// texture and retargets the cameras and image to it.
			if(currentWidth != width || currentHeight != height)
			{
				if(currentTexture != null)
				{
					currentTexture.Release();
				}
				
				// 24 bits for depth buffer needed for post-processing
				currentTexture = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32);

				currentTexture.name = string.Format("BackBuffer: {0}x{1}", width, height);
				currentTexture.Create();
				
				Camera cam = Camera.main;
				if(cam != null)
				{
					cam.targetTexture = currentTexture;

					Settings s = Settings.Get();
					if(s != null && s.alternativeCameras != null)
					{
						foreach(Camera a in s.alternativeCameras)
						{
							if(a != null)
							{
								a.targetTexture = currentTexture;
							}
						}
					}
					
					currentWidth = width;
					currentHeight = height;

					if(theImage != null)
					{
						theImage.texture = currentTexture;
					}
				}
			}
		}
	}
}
