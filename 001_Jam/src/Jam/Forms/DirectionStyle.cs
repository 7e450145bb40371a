using System.ComponentModel.Design;

namespace Jam.Forms
{
	/// <summary>
	/// Direction Style
	/// </summary>
	public enum DirectionStyle
	{
		/// <summary>
		/// Values are explicit: Right 0, Down 1, Left 2, Up 3.
		/// </summary>
		Left = 2,
		Up = 3,
		Right = 0,
		Down = 1
	}
}
