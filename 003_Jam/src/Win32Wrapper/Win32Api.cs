using System;
using System.Runtime.InteropServices;

namespace Jam.Win32Wrapper
{
	/// <summary>
	/// The shell32 mappings IconExtractor calls.
	/// </summary>
	public static class Win32Api
	{
		/// <summary>
		/// Fills pFileInfo with what pFlags asks for (SHGFI_* flags, e.g. an IconType) about the
		/// file or folder pPath. With SHGFI_ICON the caller owns pFileInfo.hIcon.
		/// </summary>
		[DllImport("shell32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr SHGetFileInfo(string pPath, uint pFileAttributes, ref SHFILEINFO pFileInfo, uint pFileInfoSize, uint pFlags);
	}
}
