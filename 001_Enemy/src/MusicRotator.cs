/*
 * Spins the object about the world Y axis at a base speed, with bursts on each whole and quarter
 * bar event from the GameTrack. Each burst decays back toward the base speed over revertTime
 * seconds. Rotation stops while the game is paused.
 */
using UnityEngine;
using MIDITools;

[AddComponentMenu("Scripts/ZenraVik/Scenery/MusicRotator")] 
public class MusicRotator : MonoBehaviour
{
  public float speed = 200.0f;
  public float quarterBoost = 100.0f;
  public float wholeBoost = 100.0f;
  private float speedActual;
  private float quarterBoostActual;
  private float wholeBoostActual;
  private float currentSpeed = 10.0f;
  
  private GameTrack gameTrack;
  
  private Quaternion originalRotation;
  
  private bool initialised;
  
  private float angle;
  
  private float revertTime = 0.5f;
  
  private float t;
  
  bool Initialise()
  {
    if(gameTrack == null)
    {
      gameTrack = GameTrack.Get();
    }
    
    if(gameTrack != null && gameTrack.IsInitialised == true)
    {
      initialised = true;
    }

    // Inspector values are scaled: speed 200 gives 20 degrees per second, and boosts of 100 add 20
    // per quarter and 40 per whole bar.
    speedActual = speed * 0.1f;
    quarterBoostActual = quarterBoost * 0.2f;
    wholeBoostActual = wholeBoost * 0.4f;
    currentSpeed = speed * 0.1f;
    return(initialised);
  }
  
  void Start()
  {
    Initialise();
    originalRotation = transform.localRotation;
    // Handlers are installed in Start whether or not Initialise succeeded.
    GameTrack.InstallEventHandler(EBarFraction.whole, WholeSpeedBoost);
    GameTrack.InstallEventHandler(EBarFraction.quarter, QuarterSpeedBoost);
  }
  
  void WholeSpeedBoost()
  {
    currentSpeed += wholeBoostActual;
    t = 1.0f;
  }
  
  void QuarterSpeedBoost()
  {
    currentSpeed += quarterBoostActual;
    t = 1.0f;
  }
  
  void Update()
  {
    GameTrack gt = GameTrack.Get();
    if(gt)
    {
      if(gt.IsPaused() == true)
        return;
    }
    
    angle += currentSpeed * Time.deltaTime;
    // Keeps angle within 0 to 360 degrees.
    while(angle < 0.0f)
      angle += 360.0f;
    while(angle > 360.0f)
      angle -= 360.0f;
      
    transform.rotation = Quaternion.Euler(0.0f, angle, 0.0f) * originalRotation;

    // t falls from 1 to 0 in 0.5 s. Lerping with it pulls currentSpeed toward speedActual each
    // frame, and it equals speedActual once t reaches 0.
    t = Mathf.Clamp01(t - ( (1.0f / revertTime) * Time.deltaTime) );
    currentSpeed = Mathf.Lerp(speedActual, currentSpeed, t);
  }
}
