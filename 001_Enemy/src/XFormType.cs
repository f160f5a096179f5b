/// <summary>
/// Declares two transform kinds; Translation has value zero and is the default.
/// </summary>
public enum XFormType
{
	Translation,
	Rotation
}
