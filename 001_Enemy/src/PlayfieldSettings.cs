/*
 * Holds the ship movement radius, the reticle scale and offset, and the camera offset; CopyFrom
 * overwrites this instance in place, while Lerp returns a new blended instance.
 */
using UnityEngine;

[System.Serializable]
public class PlayfieldSettings
{
	public float shipMovementRadius = 0.525f;
	public Vector2 reticleMovementScale = new Vector2(0.65f, 0.65f);
	public Vector2 reticleCentreOffset = new Vector2(0.0f, 0.09f);
	public Vector3 cameraOffsetFromTarget = new Vector3 (0.0f, 0.075f, -1.0f);

	public void CopyFrom(PlayfieldSettings other)
	{
		this.shipMovementRadius = other.shipMovementRadius;
		this.reticleMovementScale = other.reticleMovementScale;
		this.reticleCentreOffset = other.reticleCentreOffset;
		this.cameraOffsetFromTarget = other.cameraOffsetFromTarget;
	}

	/// <summary>
	/// Each field goes through Unity's Lerp, which clamps t to 0..1. For example, t = 0.5 between
	/// radii 0.5 and 0.6 gives 0.55, and t = 2 gives 0.6.
	/// </summary>
	static public PlayfieldSettings Lerp(PlayfieldSettings start, PlayfieldSettings end, float t)
	{
		PlayfieldSettings retVal = new PlayfieldSettings ();
		
		retVal.shipMovementRadius = Mathf.Lerp (start.shipMovementRadius, end.shipMovementRadius, t);
		retVal.reticleMovementScale = Vector2.Lerp (start.reticleMovementScale, end.reticleMovementScale, t);
		retVal.reticleCentreOffset = Vector2.Lerp (start.reticleCentreOffset, end.reticleCentreOffset, t);
		retVal.cameraOffsetFromTarget = Vector3.Lerp (start.cameraOffsetFromTarget, end.cameraOffsetFromTarget, t);

		return retVal;
	}
};
