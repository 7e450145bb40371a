using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Jam.Win32Wrapper
{
	/// <summary>
	/// The SHFILEINFO structure SHGetFileInfo fills: the icon handle and index, the attributes,
	/// the display name and the type name of a file.
	/// </summary>
	[SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores")]
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	public struct SHFILEINFO
	{
		/// <summary>
		/// CharSet.Auto must match SHGetFileInfo's declaration so both sides use the same character
		/// width.
		/// </summary>
		public IntPtr hIcon;
		public int iIcon;
		public uint dwAttributes;
		/// <summary>
		/// The field order and these buffer sizes must match the native struct.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
		public string szDisplayName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
		public string szTypeName;
	}
}
