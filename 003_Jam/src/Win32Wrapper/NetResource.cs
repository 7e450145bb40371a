using System;
using System.Runtime.InteropServices;

namespace Jam.Win32Wrapper
{
	/// <summary>
	/// The NETRESOURCE structure WNetAddConnection2 takes: which network resource to connect and
	/// to which local name.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public class NetResource
	{
		/// <summary>dwScope: RESOURCE_CONNECTED (1), RESOURCE_GLOBALNET (2), RESOURCE_REMEMBERED (3). Ignored by WNetAddConnection2.</summary>
		public int Scope;
		/// <summary>dwType: RESOURCETYPE_ANY (0), RESOURCETYPE_DISK (1), RESOURCETYPE_PRINT (2).</summary>
		public int Type;
		/// <summary>dwDisplayType: RESOURCEDISPLAYTYPE_* value. Ignored by WNetAddConnection2.</summary>
		public int DisplayType;
		/// <summary>dwUsage: RESOURCEUSAGE_* flags. Ignored by WNetAddConnection2.</summary>
		public int Usage;
		/// <summary>lpLocalName: the local device to redirect ("Z:", "LPT1"), or null for a connection without a device.</summary>
		public string LocalName;
		/// <summary>lpRemoteName: the network resource, e.g. "\\server\share".</summary>
		public string RemoteName;
		/// <summary>lpComment: a comment from the provider.</summary>
		public string Comment;
		/// <summary>lpProvider: the network provider to use, or null to let Windows choose.</summary>
		public string Provider;
	}
}
