using System;
using System.Runtime.InteropServices;

namespace Jam.Win32Wrapper
{
	/// <summary>
	/// Wraps the string functions of shlwapi.
	/// </summary>
	public static class StringApi
	{
		//---------------------------------------------------------------------
		//Public methods
		//---------------------------------------------------------------------
		/// <summary>
		/// Compares two strings as Windows Explorer sorts file names: digits count as numbers,
		/// so "Folder8" comes before "Folder10". Calls StrCmpLogicalW.
		/// </summary>
		/// <returns>Less than zero, zero or greater than zero as pStringX sorts before, with or after pStringY.</returns>
		public static int CompareLogical(string pStringX, string pStringY)
		{
			// Suitable as a Comparison<string> for sorting file names; the order is neither
			// ordinal nor culture-based.
			return NativeMethods.StrCmpLogicalW(pStringX, pStringY);
		}

		//---------------------------------------------------------------------
		//Nested classes
		//---------------------------------------------------------------------
		/// <summary>
		/// Class holding the Win32 Api mappings
		/// </summary>
		static class NativeMethods
		{
			/// <summary>
			/// Without SetLastError: the function reports only through its return value.
			/// ExactSpelling binds the Unicode export by its full name.
			/// </summary>
			[DllImport("shlwapi.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
			internal static extern int StrCmpLogicalW(string pStringX, string pStringY);
		}
	}
}
