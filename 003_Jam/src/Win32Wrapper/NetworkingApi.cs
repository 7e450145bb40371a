using System;
using System.Globalization;
using System.ComponentModel; 
using System.Net;
using System.Runtime.InteropServices;

namespace Jam.Win32Wrapper
{
	/// <summary>
	/// Wraps the WNetAddConnection2 and WNetCancelConnection2 Win32 APIs and provides simple .NET access.
	/// </summary>
	public static class NetworkingApi
	{
		//---------------------------------------------------------------------
		//Public methods
		//---------------------------------------------------------------------
		/// <summary>
		/// Calls WNetAddConnection2 through P/Invoke.
		/// </summary>
		/// <param name="pNetResource">The network resource to connect.</param>
		/// <param name="pCredential">Credentials used for the connection.</param>
		/// <param name="pOptions">Options that control Windows Networking behavior.</param>
		public static void AddConnection(NetResource pNetResource, NetworkCredential pCredential, AddConnectionOptions pOptions)
		{
			// A null or empty domain passes the user name alone; otherwise the domain and user
			// name are joined with a backslash (DOMAIN\user), formatted with the invariant culture.
			string userName = string.IsNullOrEmpty(pCredential.Domain) ? pCredential.UserName : string.Format(CultureInfo.InvariantCulture, "{0}\\{1}", pCredential.Domain, pCredential.UserName);

            // The API returns its error code directly, so the result is checked rather than the
            // last Win32 error.
            var result = WindowsNetworkingApiWrapper.WNetAddConnection2(pNetResource, pCredential.Password, userName, pOptions);
			// Zero means success; any other code becomes a Win32Exception carrying the system's
			// message for that code.
			if(result != 0)
				throw new Win32Exception(result);
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// Calls WNetCancelConnection2 API
		/// </summary>
		/// <param name="pName">Resource name (can be a drive letter).</param>
		public static void CancelConnection(string pName, CancelConnectionOptions pOptions = CancelConnectionOptions.None, Boolean pForce = false)
		{
            // With pForce true the connection is dropped even if files or jobs on it are still
            // open.
            var result = WindowsNetworkingApiWrapper.WNetCancelConnection2(pName, pOptions, pForce);
			if(result != 0)
				throw new Win32Exception(result);
		}

		//---------------------------------------------------------------------
		//Nested classes
		//---------------------------------------------------------------------
		/// <summary>
		/// Class holding the Win32 Api mappings
		/// </summary>
		static class WindowsNetworkingApiWrapper
		{
			/// <summary>
			/// CharSet.Unicode binds the wide-character entry point, so the strings are marshalled
			/// as UTF-16.
			/// </summary>
			[DllImport("mpr.dll", CharSet = CharSet.Unicode, SetLastError = true)] 
            internal static extern int WNetAddConnection2(NetResource pNetResource, string pPassword, string pUsername, AddConnectionOptions pFlags);
			
            /// <summary>
            /// The force flag is marshalled as a 4-byte Win32 BOOL.
            /// </summary>
            [DllImport("mpr.dll", CharSet=CharSet.Unicode, SetLastError=true)]
            internal static extern int WNetCancelConnection2(string pName, CancelConnectionOptions pFlags, [MarshalAs(UnmanagedType.Bool)]bool pForce);
		}
	}
}
