using System;

namespace Jam.Win32Wrapper
{
	/// <summary>
	/// The icon size IconExtractor asks SHGetFileInfo for: the SHGFI_ICON flag (0x100) together
	/// with SHGFI_LARGEICON (0x0) or SHGFI_SMALLICON (0x1).
	/// </summary>
	public enum IconType
	{
		/// <summary>SHGFI_ICON | SHGFI_LARGEICON: the large (usually 32x32) icon.</summary>
		LargeIcon = 0x100,
		/// <summary>SHGFI_ICON | SHGFI_SMALLICON: the small (usually 16x16) icon.</summary>
		SmallIcon = 0x101
	}
}
