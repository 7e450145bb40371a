/*
 * Color values step by 0x10 from 0x00 to 0xF0, so each uses only the high four bits and leaves the
 * low four clear.
 */
using System.Drawing;
using System.ComponentModel.Design;
using System.Windows.Forms;

namespace Jam.Forms
{
	/// <summary>
	/// Underline Color
	/// </summary>
	public enum UnderlineColors
	{
		Black = 0x00,
		Blue = 0x10,
		Cyan = 0x20,
		LimeGreen = 0x30,
		Magenta = 0x40,
		Red = 0x50,
		Yellow = 0x60,
		White = 0x70,

		DarkBlue = 0x80,
		DarkCyan = 0x90,
		Green = 0xA0,
		DarkMagenta = 0xB0,
		Brown = 0xC0,
		OliveGreen = 0xD0,
		DarkGray = 0xE0,
		Gray = 0xF0
	}
}
