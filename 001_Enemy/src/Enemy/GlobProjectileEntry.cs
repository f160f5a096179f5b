using UnityEngine;

namespace Enemy 
{
	/// <summary>
	/// A set of globule projectiles to launch simultaneously.
	/// </summary>
	public class GlobProjectileEntry 
	{
		/// <summary>
		/// Projectile instance for this slot.
		/// </summary>
		public GlobProjectile theGlob;
		
		/// Vector3 to launch the various globules off to (spread)
		public Vector3 throwVector;
		
		/// <summary>
		/// Formation offset (launch to)
		/// </summary>
		public Vector3 formationOffset;
	}
}
