using System;

namespace Jam.Win32Wrapper
{
	/// <summary>
	/// The CONNECT_* flags of WNetAddConnection2.
	/// </summary>
	[Flags]
	public enum AddConnectionOptions
	{
		/// <summary>
		/// [Flags]: values combine with |, e.g. Interactive | Prompt gives 0x18; each value must
		/// equal its Win32 constant.
		/// </summary>
		None = 0,
		/// <summary>CONNECT_UPDATE_PROFILE: remember the connection and restore it at the next logon.</summary>
		UpdateProfile = 0x1,
		/// <summary>CONNECT_TEMPORARY: the connection is for browsing only.</summary>
		Temporary = 0x4,
		/// <summary>CONNECT_INTERACTIVE: the system may ask the user for authentication.</summary>
		Interactive = 0x8,
		/// <summary>CONNECT_PROMPT: always ask the user (with Interactive) instead of trying defaults first.</summary>
		Prompt = 0x10,
		/// <summary>CONNECT_REDIRECT: redirect a local device even if no local name is given.</summary>
		Redirect = 0x80,
		/// <summary>CONNECT_CURRENT_MEDIA: use only the current media.</summary>
		CurrentMedia = 0x200,
		/// <summary>CONNECT_COMMANDLINE: prompt on the command line instead of a dialog.</summary>
		CommandLine = 0x800,
		/// <summary>CONNECT_CMD_SAVECRED: save the credentials typed on the command line.</summary>
		CommandSaveCredentials = 0x1000
	}
}
