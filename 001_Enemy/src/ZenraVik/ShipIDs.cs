/*
 * Declares ship identifiers; MAX_VALUE is 4, which equals the number of ship entries before it.
 */
namespace ZenraVik
{
	public enum ShipIDs
	{
		Original,
		DLC01,
		DLC02,
		DLC03,
		MAX_VALUE
	}
}
