/*
 * Rotates a camera through framesRequired render textures, one per frame, and passes four of them
 * to a RenderSelector. CreateTextures uses baseTexture as slot 0 and adds copies with its size,
 * depth and format. Start then loops after each frame ends, advancing the slot and retargeting the
 * camera.
 */
using System.Collections;
using UnityEngine;

public class RenderTargetMultiplexer : MonoBehaviour
{
	public RenderTexture baseTexture;
	private RenderTexture[] renderBuffers;
	
	private Camera thisCamera;
	public RenderSelector theImageWhereUsed;
	
	public int framesRequired = 4;
	private int currentRenderBuffer;
	
	private bool CreateTextures()
	{
		bool wasSuccessful = true;
		
		thisCamera = GetComponent<Camera>();
		// Fails with no Camera, no base texture or no selector, or with fewer than two frames;
		// Start then exits without rotating.
		if(thisCamera && baseTexture != null && framesRequired > 1 && theImageWhereUsed != null)
		{
			renderBuffers = new RenderTexture[framesRequired];
			renderBuffers[0] = baseTexture;
			
			for(int i=1;i<framesRequired;i++)
			{
				renderBuffers[i] = new RenderTexture(baseTexture.width, baseTexture.height, baseTexture.depth, baseTexture.format);
				if(renderBuffers[i] != null)
				{
					renderBuffers[i].Create();
					renderBuffers[i].name = string.Format("RenderTexture {0}x{1} {2}", renderBuffers[i].width, renderBuffers[i].height, renderBuffers[i].format.ToString());
				}
				else
				{
					wasSuccessful = false;
					break;
				}
			}
		}
		else
		{
			wasSuccessful = false;
		}
		
		return wasSuccessful;
	}
	
	// Use this for initialization
	public IEnumerator Start()
	{
		bool wasSuccessful = CreateTextures();
		
		while(wasSuccessful)
		{
			yield return new WaitForEndOfFrame();
			currentRenderBuffer = (currentRenderBuffer + 1) % framesRequired;
	
			thisCamera.SetTargetBuffers(renderBuffers[currentRenderBuffer].colorBuffer, renderBuffers[currentRenderBuffer].depthBuffer);
			
			// This is needed for changing the AA level (MSAA)
			thisCamera.targetTexture = renderBuffers[currentRenderBuffer];
			
			// With framesRequired 4 and currentRenderBuffer 1, this passes slots 1, 0, 3, 2: the
			// slot about to be drawn, then the previous three frames, newest first.
			theImageWhereUsed.ChangeToRenderTexture(
				renderBuffers[(currentRenderBuffer+4)%framesRequired],
				renderBuffers[(currentRenderBuffer+3)%framesRequired], 
				renderBuffers[(currentRenderBuffer+2)%framesRequired], 
				renderBuffers[(currentRenderBuffer+1)%framesRequired]);
			
		}
	}
	
}
