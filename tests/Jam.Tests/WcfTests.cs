using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Jam.ServiceModel;
using Jam.Wcf.Clients;
using Jam.Wcf.Configuration;
using Jam.Wcf.Hosts;
using Xunit;

namespace Jam.Tests
{
    [ServiceContract]
    public interface IWcfTestEcho : ITestChannel
    {
        [OperationContract]
        string Echo(string pText);
    }

    public class WcfTestEcho : IWcfTestEcho
    {
        public string Echo(string pText) { return "echo:" + pText; }

        public void TestChannel() { }
    }

    /// <summary>
    /// Real services on 127.0.0.1, each on a port that was free a moment before (WCFClientChannelFactory's pool is
    /// static, hence the collection).
    /// </summary>
    [Collection("Wcf")]
    public class WcfTests
    {
        internal static int FreePort()
        {
            // Port 0 lets the system pick a free port. The listener is stopped so the service can
            // bind it, though something else may take it in between.
            var lListener = new TcpListener(IPAddress.Loopback, 0);
            lListener.Start();
            var lPort = ((IPEndPoint)lListener.LocalEndpoint).Port;
            lListener.Stop();
            return lPort;
        }

        private static WCFServiceHost StartEchoHost(WCFServiceHost.WcfBindingType pType, string pProduct, int pPort,
            string pInstance = null, string pLogFolder = null)
        {
            var lHost = new WCFServiceHost(pType) { ProductName = pProduct, Server = "127.0.0.1", Port = pPort, InstanceIdentifier = pInstance };
            lHost.WcfBinding.SendTimeout = TimeSpan.FromSeconds(20);
            // Message logging is on only when a folder is given.
            lHost.AddService<IWcfTestEcho>(typeof(WcfTestEcho), pLogFolder != null, pLogFolder);
            lHost.StartServices();
            return lHost;
        }

        [Theory]
        [InlineData(WCFServiceHost.WcfBindingType.HTTP)]
        [InlineData(WCFServiceHost.WcfBindingType.TCP)]
        public void N1_HostedContractAnswersThroughAPooledChannel(WCFServiceHost.WcfBindingType pType)
        {
            using (var lHost = StartEchoHost(pType, "JamN1", FreePort()))
            {
                var lProxy = WCFClientChannelFactory.GetWFCObject<IWcfTestEcho>(lHost);

                Assert.Equal("echo:hi", lProxy.Echo("hi"));
                // A second request for the same host returns the pooled proxy itself.
                Assert.Same(lProxy, WCFClientChannelFactory.GetWFCObject<IWcfTestEcho>(lHost));
            }
        }

        [Fact]
        public void N2_RequestsAndRepliesAreWrittenToTheFolder()
        {
            var lFolder = Path.Combine(Path.GetTempPath(), "JamN2_" + Guid.NewGuid().ToString("N"));
            try
            {
                using (var lHost = StartEchoHost(WCFServiceHost.WcfBindingType.HTTP, "JamN2", FreePort(), null, lFolder))
                {
                    // Client and service log into the same folder, so all four stages end up in
                    // one file.
                    var lProxy = WCFClientChannelFactory.GetWFCObject<IWcfTestEcho, CallBackDummy>(lHost, true, lFolder);
                    Assert.Equal("echo:logged", lProxy.Echo("logged"));
                }

                // Read only after the host is disposed.
                var lLog = File.ReadAllText(Path.Combine(lFolder, "WcfMessages.log"));
                Assert.Contains("Client: Before Sending Request To Server", lLog);
                Assert.Contains("Service: After Receiving Request On Server", lLog);
                Assert.Contains("Service: Before Sending Reply From Service", lLog);
                Assert.Contains("Client: After Receiving Reply From Server", lLog);
                Assert.Contains("echo:logged", lLog);
            }
            finally
            {
                if (Directory.Exists(lFolder))
                    Directory.Delete(lFolder, true);
            }
        }

        [Fact]
        public void N4_EndpointsByConnectionId()
        {
            var lPort = FreePort();
            var lBinding = new NetTcpBinding();
            var lProvider = new WcfServiceProvider("JamN4");
            ServiceHostEventArgs lClosed = null;
            // Captured here and checked only after StopServices.
            lProvider.OnServiceHostClosed += (s, e) => lClosed = e;
            lProvider.AddService(typeof(WcfTestEcho), new WcfServiceEndpointConfiguration(lBinding, typeof(IWcfTestEcho), lPort));
            lProvider.StartServices();
            try
            {
                using (var lFactory = new WcfServiceClientChannelFactory<IWcfTestEcho>("JamN4", lBinding, lPort, "127.0.0.1"))
                using (var lChannel = lFactory.CreateChannel())
                {
                    Assert.Equal(new Uri("net.tcp://127.0.0.1:" + lPort + "/JamN4/IWcfTestEcho"), lFactory.ChannelFactory.Endpoint.Address.Uri);
                    Assert.Equal("echo:hi", lChannel.ContractInstance.Echo("hi"));
                    Assert.True(lChannel.IsOpen);

                    // After CloseOrAbort the channel reports closed and no longer open.
                    lChannel.CloseOrAbort();
                    Assert.True(lChannel.IsClosed);
                    Assert.False(lChannel.IsOpen);
                }
            }
            finally
            {
                lProvider.StopServices();
            }

            Assert.Equal(typeof(WcfTestEcho), lClosed.ServiceType);
            // A service added by type is not a singleton.
            Assert.False(lClosed.IsSingleton);
        }

        /// <summary>
        /// Without a Server the host is localhost; the default ports are 8072 for HTTP and 8074 for
        /// TCP, and named pipes carry no port.
        /// </summary>
        [Theory]
        [InlineData(WCFServiceHost.WcfBindingType.HTTP, "http://localhost:8072/P/IWcfTestEcho")]
        [InlineData(WCFServiceHost.WcfBindingType.TCP, "net.tcp://localhost:8074/P/IWcfTestEcho")]
        [InlineData(WCFServiceHost.WcfBindingType.NamedPipe, "net.pipe://localhost/P/IWcfTestEcho")]
        public void EndPointUrl_HasTheProtocolOfTheBinding(WCFServiceHost.WcfBindingType pType, string pExpected)
        {
            using (var lHost = new WCFServiceHost(pType) { ProductName = "P" })
            {
                Assert.Equal(new Uri(pExpected), lHost.GetEndPointUrl(typeof(IWcfTestEcho)));
            }
        }

        [Fact]
        public void ClientChannel_ReachesTheInstanceIdentifiersEndpoint()
        {
            // The instance identifier must reach the address the client channel uses, or the call
            // would miss the service.
            using (var lHost = StartEchoHost(WCFServiceHost.WcfBindingType.HTTP, "JamInstance", FreePort(), "second"))
            {
                Assert.Equal("echo:x", WCFClientChannelFactory.GetWFCObject<IWcfTestEcho>(lHost).Echo("x"));
            }
        }

        [Fact]
        public void ChannelPool_KeepsApartLoggingSettingsAndHosts()
        {
            var lPort = FreePort();
            var lFolder = Path.Combine(Path.GetTempPath(), "JamPool_" + Guid.NewGuid().ToString("N"));
            try
            {
                IWcfTestEcho lPlain;
                using (var lHost = StartEchoHost(WCFServiceHost.WcfBindingType.HTTP, "JamPool", lPort))
                {
                    lPlain = WCFClientChannelFactory.GetWFCObject<IWcfTestEcho>(lHost);
                    var lLogged = WCFClientChannelFactory.GetWFCObject<IWcfTestEcho, CallBackDummy>(lHost, true, lFolder);

                    // The logging settings are part of the pool key, so a logged proxy is kept
                    // apart from the plain one.
                    Assert.NotSame(lPlain, lLogged);
                    lLogged.Echo("x");
                    Assert.Contains("Client: Before Sending Request To Server", File.ReadAllText(Path.Combine(lFolder, "WcfMessages.log")));
                }

                using (var lNewHost = StartEchoHost(WCFServiceHost.WcfBindingType.HTTP, "JamPool", lPort))
                {
                    // A new host object with the same product and port must get a fresh proxy, not
                    // the one from the disposed host.
                    Assert.NotSame(lPlain, WCFClientChannelFactory.GetWFCObject<IWcfTestEcho>(lNewHost));
                }
            }
            finally
            {
                if (Directory.Exists(lFolder))
                    Directory.Delete(lFolder, true);
            }
        }

        [Fact]
        public void EndpointUri_PortRulesAndChannelCheck()
        {
            // Named pipes ignore the port.
            var lPipe = new WcfServiceClientChannelFactory<IWcfTestEcho>("id", new NetNamedPipeBinding(), 9000);
            Assert.Equal(new Uri("net.pipe://localhost/id/IWcfTestEcho"), lPipe.ChannelFactory.Endpoint.Address.Uri);

            // Without a port the address carries none.
            var lNoPort = new WcfServiceClientChannelFactory<IWcfTestEcho>("id", new NetTcpBinding());
            Assert.Equal(new Uri("net.tcp://localhost/id/IWcfTestEcho"), lNoPort.ChannelFactory.Endpoint.Address.Uri);

            // Ports must lie in 1..65535.
            Assert.Throws<ArgumentException>(() => new WcfServiceClientChannelFactory<IWcfTestEcho>("id", new NetTcpBinding(), 0));
            Assert.Throws<ArgumentException>(() => new WcfServiceClientChannelFactory<IWcfTestEcho>("id", new NetTcpBinding(), 65536));
            // A plain service object is not a channel and is rejected.
            Assert.Throws<ArgumentException>(() => new WcfClientChannel<IWcfTestEcho>(new WcfTestEcho()));
        }
    }
}
