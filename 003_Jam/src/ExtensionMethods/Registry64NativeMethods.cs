/*
 * Declares P/Invoke entry points into advapi32 for reading the registry: a caller opens a subkey
 * under one of the predefined root handles with RegOpenKeyEx, passes the returned handle to
 * RegQueryValueEx, and then releases it with RegCloseKey. Each function returns a Win32 error
 * code, where 0 means success.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using Microsoft.Win32;

namespace Jam.ExtensionMethods
{
	internal static class Registry64NativeMethods
	{
		internal static readonly UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr( 0x80000002u );
		internal static readonly UIntPtr HKEY_CURRENT_USER = new UIntPtr( 0x80000001u );

		[DllImport( "Advapi32.dll", EntryPoint = "RegOpenKeyEx", CharSet = CharSet.Unicode )]
		internal static extern int RegOpenKeyEx( UIntPtr hKey, string lpSubKey, uint ulOptions, int samDesired, out int phkResult );

		[DllImport( "Advapi32.dll", EntryPoint = "RegCloseKey" ), SecurityCritical]
		internal static extern int RegCloseKey( int hKey );

		/// <summary>
		/// The two overloads differ only in the buffer, text or raw bytes. lpcbData gives that
		/// buffer's size in bytes and receives the size of the data.
		/// </summary>
		[DllImport( "advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegQueryValueEx" )]
		internal static extern int RegQueryValueEx( int hKey, string lpValueName, int lpReserved, ref RegistryValueKind lpType, StringBuilder lpData, ref uint lpcbData );

		[DllImport( "advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegQueryValueEx" )]
		internal static extern int RegQueryValueEx( int hKey, string lpValueName, int lpReserved, ref RegistryValueKind lpType, [Out] byte[] lpData, ref uint lpcbData );
	}
}
