/*
 * Holds an IP address together with a mask and formats the pair as one string through ToString and
 * an implicit string conversion. It also offers a static check of whether a local TCP port appears
 * in any active connection.
 */
using System.Net;
using System.Net.NetworkInformation;
using jz = global::FxResources.Jam.Utils.Strings;

namespace Jam.Net
{
   /// <summary>
   /// NetAddress represents either a single IP address or network (a set of IP addresses).
   /// </summary>
   public struct NetAddress
   {
      private IPAddress net;

      private IPAddress netMask;

      /// <summary>
      /// The call to this() zeroes both fields first, so the struct is fully assigned before the
      /// property setters run.
      /// </summary>
      public NetAddress(IPAddress pNet, IPAddress pNetMask) : this()
      {
         Net = pNet;
         NetMask = pNetMask;
      }

      public NetAddress(string pNet, string pNetMask) : this()
      {
         // IPAddress.Parse throws on text that is not a valid address.
         Net = IPAddress.Parse(pNet);
         NetMask = IPAddress.Parse(pNetMask);
      }

      public IPAddress Net {
         // A readonly getter can be called on readonly instances without the struct being copied.
         readonly get {
            return net;
         }
         set {
            net = value;
         }
      }

      public IPAddress NetMask {
         readonly get {
            return netMask;
         }
         set {
            netMask = value;
         }
      }

      public static bool IsPortOpen(int pPort)
      {
         IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
         TcpConnectionInformation[] connections = properties.GetActiveTcpConnections();
         // Returns false as soon as any active TCP connection uses the port as its local port;
         // only current connections are examined.
         for (int i = 0; i < connections.Length; i++)
            if (connections[i].LocalEndPoint.Port == pPort)
               return false;

         return true;
      }

      public static implicit operator string(NetAddress pInstance)
      {
         return pInstance.ToString();
      }

      public override string ToString()
      {
         // Both Net and NetMask must be set, because each is dereferenced here.
         return Net.ToString() + jz.dvr(15892) + NetMask.ToString();
      }
   }
}
