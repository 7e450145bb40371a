using System.Net;
using System.Net.Sockets;
using Jam.Diagnostics.Testsuite.Interfaces;
using Jam.Diagnostics.Testsuite.Results;
using Jam.Diagnostics.Testsuite.Utils;
using Jam.ExtensionMethods;
using Jam.Properties;

namespace Jam.Diagnostics.Testsuite.Tests.Network {
    /// <summary>
    ///     Tests the availability of an Port.
    /// </summary>
    public class PortAvailableTest : DiagnosticTestBase {
        /// <summary>
        ///     Initializes a new instance of the <see cref="PortAvailableTest" /> class.
        /// </summary>
        /// <param name="pPort">The port that needs to be checked.</param>
        /// <param name="pHost">The hostname where the port is running.(localhost by default)</param>
        public PortAvailableTest(int pPort, string pHost = "127.0.0.1")
            : this(pPort, Dns.GetHostAddresses(pHost)[0]) {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="PortAvailableTest" /> class.
        /// </summary>
        /// <param name="pPort">The port that needs to be checked.</param>
        /// <param name="pHost">The host address object where the port is running</param>
        public PortAvailableTest(int pPort, IPAddress pHost) {
            // Name and description come from resources so the result reads in the current UI
            // culture.
            this.Name = Resources.PortAvailabilityTest;
            this.Port = pPort;
            this.Description = Resources.PortAvailableTestDescription;
            this.Host = pHost;
        }

        /// <summary>
        ///     Host on which the port is expected to run
        /// </summary>
        public IPAddress Host { get; set; }

        /// <summary>
        ///     The Port-Number which is being checked.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        ///     Executes the diagnostic test which should be carried out.
        /// </summary>
        public override IDiagnosticTestResult Execute() {
            DiagnosticDefaultTestResult toReturn = new DiagnosticDefaultTestResult();
            try {
                //
                // open test socket to find out, whether the port is used
                //
                using (
                    Socket socket = new Socket(
                        this.Host.AddressFamily,
                        SocketType.Stream,
                        ProtocolType.Tcp)
                        ) {
                    // A successful connect means something is already listening, which this test
                    // treats as the port being taken.
                    socket.Connect(this.Host, this.Port);
                    // Connect throws rather than returning on refusal, so this branch is only
                    // reached when a listener accepted.
                    if (socket.Connected) {
                        toReturn.State = DiagnosticTestState.Failure;
                        toReturn.Message = Resources.Port0On1IsUsed.FormatString(this.Port, this.Host);
                        return toReturn;
                    }
                }
            } catch (SocketException e) {
                // 10060 is the Winsock connection-timeout code; a timeout leaves it unknown
                // whether the port is free, hence Warning rather than Success.
                if (e.ErrorCode == 10060) {
                    //
                    // a timeout occured, so this port could not be used
                    //
                    toReturn.State = DiagnosticTestState.Warning;
                    toReturn.Message = Resources.TheConnectionTo01TookToLong.FormatString(this.Host, this.Port);
                    return toReturn;
                }
            }

            // Any other socket error, such as connection refused, falls through here and counts as
            // the port being free; non-socket exceptions propagate.
            toReturn.State = DiagnosticTestState.Success;
            toReturn.Message = Resources.Port0On1IsUnused.FormatString(this.Port, this.Host);

            return toReturn;
        }
    }
}
