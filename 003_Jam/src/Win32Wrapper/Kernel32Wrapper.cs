using System.Runtime.InteropServices;

namespace Jam.Win32Wrapper
{
	/// <summary>
	/// Wraps functions of kernel32.
	/// </summary>
	public static class Kernel32Wrapper
	{
		//---------------------------------------------------------------------
		//Public methods
		//---------------------------------------------------------------------
		/// <summary>
		/// Sets the preferred UI languages of the process (Windows 7 / Windows Server 2008 R2 and
		/// newer). Calls SetProcessPreferredUILanguages with language names such as "de-DE".
		/// </summary>
		/// <returns>True if the languages were set.</returns>
		public static bool SetProcessPreferredUILanguages(string[] pLanguages)
		{
			// The API takes a double null-terminated list of null-terminated names.
			string lBuffer = string.Join("\0", pLanguages) + "\0\0";
			// { "de-DE", "en-US" } gives "de-DE\0en-US\0\0" with a count of 2. An empty array
			// sends only the terminators with a count of 0; a null array throws in string.Join.
			uint lCount = (uint)pLanguages.Length;
			return NativeMethods.SetProcessPreferredUILanguages(MUI_LANGUAGE_NAME, lBuffer, ref lCount);
		}

		//---------------------------------------------------------------------
		//Nested classes
		//---------------------------------------------------------------------
		private const uint MUI_LANGUAGE_NAME = 0x8;

		/// <summary>
		/// Class holding the Win32 Api mappings
		/// </summary>
		static class NativeMethods
		{
			/// <summary>
			/// ExactSpelling binds this exact export, as there is no A/W pair; SetLastError keeps
			/// the code for Marshal.GetLastWin32Error after false.
			/// </summary>
			[DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
			[return: MarshalAs(UnmanagedType.Bool)]
			internal static extern bool SetProcessPreferredUILanguages(uint pFlags, string pLanguagesBuffer, ref uint pNumLanguages);
		}
	}
}
