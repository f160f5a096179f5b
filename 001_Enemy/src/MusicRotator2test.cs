/*
 * Spins the object about the X axis at a rate driven by the loudness of the GameTrack's main audio
 * source; pauses with the game.
 */
using UnityEngine;

[AddComponentMenu("Scripts/ZenraVik/Scenery/MusicRotator2test")] 
public class MusicRotator2test : MonoBehaviour
{
  public float speed = 10.0f;
  
  private GameTrack gameTrack;
  
  private AudioSource driver;
  private float amplitude;
  
  private Quaternion originalRotation;
  
  private float angle;
  
	// Use this for initialization
	void Start ()
  {
    gameTrack = GameTrack.Get();
    driver = gameTrack.theMainTrack;
    
    originalRotation = transform.localRotation;
	}
	
	// Update is called once per frame
	void Update ()
  {
    GameTrack gt = GameTrack.Get();
    if(gt)
    {
      if(gt.IsPaused() == true)
        return;
    }
    
    // Mean absolute value of 128 output samples from channel 0, squared: a mean of 0.5 gives 0.25.
    // Taking the max holds peaks, and the level then drops by 1 per second.
    float[] tempAmp = new float[128];
    driver.GetOutputData(tempAmp, 0);
    float amp = 0.0f;
    for(int i = 0; i < 128; ++i)
    {
      amp += Mathf.Abs(tempAmp[i]);
    }
    amp /= 128.0f;
    amp = amp*amp;
    amplitude = Mathf.Max(amp, amplitude);
    
    angle += ((amplitude)*(Time.deltaTime)*speed);
    while(angle > 360.0f)
      angle -= 360.0f;
      
    transform.rotation = Quaternion.Euler(angle, 0.0f, 0.0f) * originalRotation;
    
    amplitude -= Time.deltaTime;
	}
}
