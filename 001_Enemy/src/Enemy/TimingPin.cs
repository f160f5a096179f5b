/*
 * Declares three timing pins; pinIntro has value zero and is the default.
 */
namespace Enemy
{
	public enum TimingPin
	{
		pinIntro,
		pinHolding,
		pinOutro
	}
}
