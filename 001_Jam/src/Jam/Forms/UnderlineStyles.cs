/*
 * Style values run from 0x0 to 0xD, so each fits in the low four bits; None is zero and the
 * default.
 */
using System;
using System.ComponentModel.Design;
using System.Windows.Forms;

namespace Jam.Forms
{
	/// <summary>
	/// Underline Samples
	/// </summary>
	public enum UnderlineStyles
	{
		None = 0x0,
		Normal = 0x1,
		Word = 0x2,
		Double = 0x3,
		Dotted = 0x4,
		Dash = 0x5,
		DashDot = 0x6,
		DashDotDot = 0x7,
		Wave = 0x8,
		Thick = 0x9,
		HairLine = 0xA,
		DoubleWave = 0xB,
		HeavyWave = 0xC,
		LongDash = 0xD,
	}
}
