/// <summary>
/// Three kinds of camera event: moveTo, followSplineOffset and lookAt.
/// </summary>
public enum CameraEventType
{
	moveTo,
	followSplineOffset,
	lookAt
}
