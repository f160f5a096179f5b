/*
 * Declares an enum for the direction of bar-time arithmetic and an enum for bar fractions.
 */
namespace MIDITools
{
	public enum EBarArithmetic
	{
		addBarTime,
		subtractBarTime
	}

	/// <summary>
	/// The values are implicit: none is 6, so twelfth is 7 and twentyfourth is 8.
	/// </summary>
	public enum EBarFraction:int
	{
		whole,
		half,
		quarter,
		eighth,
		sixteenth,
		thirtysecond,
		none, 
		twelfth, 
		twentyfourth
	}
}
