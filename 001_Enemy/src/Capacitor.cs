/*
 * Holds a charge level from 0 to 1 that Charge and Discharge move linearly each frame by
 * Time.deltaTime, with status checks read from that level.
 */
using UnityEngine;

public class Capacitor
{
	const float topCharge = 0.99999f;
	
	public float capacitanceValue = 1f;
	bool isRibbon;

	public Capacitor()
	{
		capacitanceValue = 1f;
	}

	public bool IsRibbonPresent {
		get {
			return isRibbon;
		}
		set {
			isRibbon = value;
		}
	}

	public void Charge (float timeForFullCharge)
	{
		// For example, a 2 second full charge at a 0.02 second frame adds 0.01 each frame.
		float c = (1f / timeForFullCharge) * Time.deltaTime;
		capacitanceValue += c;
		capacitanceValue = Mathf.Clamp01 (capacitanceValue);
	}
	
	public void Discharge (float timeForFullDischarge)
	{
		capacitanceValue -= (1f / timeForFullDischarge) * Time.deltaTime;
		capacitanceValue = Mathf.Clamp01 (capacitanceValue);
	}

	public void TopUp ()
	{
		// This is just under 1, so IsOvercharged stays false, while Charge clamped to 1 makes it
		// true.
		capacitanceValue = topCharge;
	}

	public bool IsDischarged ()
	{
		return capacitanceValue <= 0.0001f;
	}

	public float GetChargeEx ()
	{
		return Mathf.Clamp01 (capacitanceValue);
	}

	public bool IsOvercharged ()
	{
		return capacitanceValue > topCharge;
	}

	public bool IsCharging ()
	{
		return !IsDischarged () && !IsOvercharged ();
	}

	bool active;

	public bool Active {
		get {
			return active;
		}
		set {
			active = value;
		}
	}
	
	public bool IsActive ()
	{
		return Active;
	}
}
