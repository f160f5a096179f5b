/*
 * Declares two spline kinds; followCameraPath has value zero and is the default.
 */
namespace Enemy
{
	public enum SplineType
	{
		followCameraPath,
		fixedToWorld
	}
}
