/*
 * Members start at 1, so default(TextAlignment) is 0, which matches no member.
 */
using System.ComponentModel.Design;
using System.Windows.Forms;

namespace Jam.Forms
{
	public enum TextAlignment
	{
		Left = 1,
		Right = 2,
		Center = 3,
		Justify = 4
	}
}
