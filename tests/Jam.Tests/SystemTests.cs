using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Jam.ActiveDirectory;
using Jam.Net;
using Jam.Runtime.InteropServices;
using Jam.Security.AccessControl;
using Jam.Text;
using Jam.Utils;
using Jam.Win32Wrapper;
using Xunit;

namespace Jam.Tests
{
    public class SystemTests
    {
        // The LDAP escapes and quotes go, the attribute type stays.
        [Fact]
        public void RemoveLDIFTokensStripsEscapesAndQuotes()
        {
            // The escaped comma inside the quoted value survives as a plain comma, so only the
            // quoting and the backslash go.
            Assert.Equal("CN=a,b", ADUtils.RemoveLDIFTokens("CN=\"a\\,b\""));
        }

        // A CIDR range knows its bounds, size and members; a dash range enumerates its addresses.
        [Fact]
        public void IPAddressRangeParsesCidrAndDashRanges()
        {
            IPAddressRange lSubnet = IPAddressRange.Parse("192.168.1.0/24");
            Assert.Equal(IPAddress.Parse("192.168.1.0"), lSubnet.Begin);
            Assert.Equal(IPAddress.Parse("192.168.1.255"), lSubnet.End);
            // A /24 leaves 8 host bits: 2^8 = 256 addresses, .0 to .255, network and broadcast
            // address included.
            Assert.Equal(256, lSubnet.Count);
            Assert.True(lSubnet.Contains(IPAddress.Parse("192.168.1.77")));
            Assert.False(lSubnet.Contains(IPAddress.Parse("192.168.2.1")));

            Assert.Equal(new[] { "10.0.0.1", "10.0.0.2", "10.0.0.3" },
                IPAddressRange.Parse("10.0.0.1-10.0.0.3").Select(a => a.ToString()).ToArray());
        }

        // Slip: a range ending at 255.255.255.255 wrapped round to 0.0.0.0 and never ended.
        [Fact]
        public void IPAddressRangeEnumerationStopsAtTheLastAddress()
        {
            // A /31 covers exactly two addresses. Take(3) bounds the check, so an enumeration that
            // runs on past .255 gives a third element instead of hanging the test.
            Assert.Equal(new[] { "255.255.255.254", "255.255.255.255" },
                IPAddressRange.Parse("255.255.255.254/31").Take(3).Select(a => a.ToString()).ToArray());
        }

        // A port with an established TCP connection is in use; once closed it is free again.
        [Fact]
        public void NetAddressIsPortOpenSeesAnActiveConnection()
        {
            // Port 0 lets the system pick a free port, so runs on the same machine do not clash.
            var lListener = new TcpListener(IPAddress.Loopback, 0);
            lListener.Start();
            int lPort = ((IPEndPoint)lListener.LocalEndpoint).Port;
            using (var lClient = new TcpClient())
            {
                lClient.Connect(IPAddress.Loopback, lPort);
                using (TcpClient lServerSide = lListener.AcceptTcpClient())
                {
                    // Asserted while both ends of the connection are still open; false means the
                    // port is in use.
                    Assert.False(NetAddress.IsPortOpen(lPort));
                }
            }
            lListener.Stop();

            // The separator between net and mask is a hidden string, empty here.
            Assert.Equal("192.168.1.0255.255.255.0", (string)new NetAddress("192.168.1.0", "255.255.255.0"));
        }

        // Error codes map to their Win32 and HRESULT values; a formatted value carries its unit.
        [Fact]
        public void ErrorCodesAndFormattedObjectGiveTheirValues()
        {
            Assert.True(5 == SystemErrorCode.AccessDenied);
            Assert.Equal(0x80070005u, (uint)HResult.AccessDenied);
            // 0x80070005 is above int.MaxValue, so the int view is negative; both the uint and the
            // int conversion are checked.
            Assert.True(unchecked((int)0x80070005) == HResult.AccessDenied);
            // Index picks the unit from ByteUnit; 2 gives MB here.
            Assert.Equal("5 MB", new FormattedObject("5", typeof(ByteUnit)) { Index = 2 }.ToString());
        }

        // A health record read from bytes decodes its counters and temperatures, and two
        // records read from equal bytes are equal (the byte[] fields were compared by reference).
        [Fact]
        public void NvmeHealthInfoLogDecodesAndComparesByContent()
        {
            byte[] lBytes = new byte[512];
            lBytes[0] = 0x01;                       // critical warning: available spare low
            // 318 K - 273 = 45 °C, which is what Temperature reports.
            BitConverter.GetBytes((short)318).CopyTo(lBytes, 1);   // composite temperature in Kelvin
            // Low byte first: 0x2710 = 10000.
            lBytes[32] = 0x10; lBytes[33] = 0x27;   // data units read: 10000
            BitConverter.GetBytes((ushort)318).CopyTo(lBytes, 200); // sensor 1

            NvmeHealthInfoLog lFirst = ReadRecord(lBytes);
            NvmeHealthInfoLog lSecond = ReadRecord(lBytes);
            // PtrToStructure copies out of the array, so this change does not reach the two
            // records already read.
            lBytes[48] = 1;                         // data units written differ
            NvmeHealthInfoLog lOther = ReadRecord(lBytes);

            // The struct must span all 512 bytes, or fields past its end would not be read from
            // the buffer.
            Assert.Equal(512, Marshal.SizeOf(typeof(NvmeHealthInfoLog)));
            Assert.True(lFirst.CriticalWarning.AvailableSpaceLow);
            Assert.Equal(45, lFirst.Temperature);
            Assert.Equal(10000, (int)lFirst.DataUnitRead);
            Assert.Equal(45, lFirst.TemperatureSensor1);
            Assert.Equal(0, lFirst.TemperatureSensor2);

            Assert.True(lFirst == lSecond);
            Assert.Equal(lFirst.GetHashCode(), lSecond.GetHashCode());
            Assert.True(lFirst != lOther);
        }

        // Slip: SYNCHRONIZE had Delete's value, so All was not the union of the five standard rights.
        [Fact]
        public void StandardAccessRightsAllIsTheUnionOfTheFiveRights()
        {
            Assert.Equal(StandardAccessRights.All, StandardAccessRights.Delete | StandardAccessRights.ReadControl |
                StandardAccessRights.WriteDac | StandardAccessRights.WriteOwner | StandardAccessRights.Synchronize);
            Assert.NotEqual(StandardAccessRights.Delete, StandardAccessRights.Synchronize);
        }

        private static NvmeHealthInfoLog ReadRecord(byte[] pBytes)
        {
            // Pinned so the address stays valid while the record is read; freed in finally, or the
            // array would stay pinned.
            GCHandle lHandle = GCHandle.Alloc(pBytes, GCHandleType.Pinned);
            try
            {
                return (NvmeHealthInfoLog)Marshal.PtrToStructure(lHandle.AddrOfPinnedObject(), typeof(NvmeHealthInfoLog));
            }
            finally
            {
                lHandle.Free();
            }
        }
    }
}
