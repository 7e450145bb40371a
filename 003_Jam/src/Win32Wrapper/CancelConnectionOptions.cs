using System;

namespace Jam.Win32Wrapper
{
	/// <summary>
	/// The flags of WNetCancelConnection2.
	/// </summary>
	public enum CancelConnectionOptions
	{
		/// <summary>Cancel the connection only for this logon session.</summary>
		None = 0,
		/// <summary>CONNECT_UPDATE_PROFILE: also forget the remembered connection.</summary>
		UpdateProfile = 1
	}
}
