using MIDITools;
using UnityEngine;

/// <summary>
/// A path measured by a fraction from 0 at the start to 1 at the end.
/// </summary>
public abstract class BasePath : MonoBehaviour
{
	protected bool initialised = false;
	public bool IsInitialised
	{	get { return initialised; } }

	public virtual bool Initialise()
	{
		if (initialised == false)
		{	initialised = true;	}
	
		return initialised;
	}

	/// <summary>
	/// This is the user defined work for specific spline type... 
	/// </summary>
	/// <returns>The position.</returns>
	/// <param name="fraction">Fraction.</param>
	public abstract UnityEngine.Vector3 GetPositionEx(float fraction);

	/// <summary>
	/// Gets the orientation for a given spline type.. by default this just looks for a position close to the supplied fraction to infer the orientation.
	/// </summary>
	public abstract Quaternion GetOrientationEx(float fraction);

	/// <summary>
	/// Writes both the position and the orientation at the given fraction through the ref
	/// parameters.
	/// </summary>
	public abstract void GetPositionAndOrientation(float fraction, ref Vector3 position_out, ref Quaternion orientation_out);

	public abstract float GetFractionAtClosestPointEx(Vector3 point);

}
