/*
 * Names the four sides of a rectangle.
 */
namespace ObbeRio.Droid
{
	public enum ERectangleSide
	{
		Left,
		Top,
		Right,
		Bottom
	}
}
