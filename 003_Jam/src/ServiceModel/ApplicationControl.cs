using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Jam.IO;

namespace Jam.ServiceModel
{
    /// <summary>
    /// The control service a host process offers (hosted by type, so WCF creates its instances): it runs a static
    /// method or a program in that process, or ends it. InstanceWCF is the client side of the same contract.
    /// </summary>
    public class ApplicationControl : IApplicationControl
    {
        private WCFServiceHost _ServiceHost;

        /// <summary>
        /// The host whose endpoint InstanceWCF connects to.
        /// </summary>
        public WCFServiceHost ServiceHost
        {
            get => _ServiceHost;
            set => _ServiceHost = value;
        }

        /// <summary>
        /// A (pooled) client channel to the IApplicationControl service of ServiceHost.
        /// </summary>
        public IApplicationControl InstanceWCF => WCFClientChannelFactory.GetWFCObject<IApplicationControl>(ServiceHost);

        /// <summary>
        /// Loads pAssembly (a file path or an assembly name) and calls the static method pMethodName of
        /// pClassTypeName with pParams.
        /// </summary>
        public void InvokeMethod(string pAssembly, string pClassTypeName, string pMethodName, params object[] pParams)
        {
            var lAssembly = File.Exists(pAssembly) ? Assembly.LoadFrom(pAssembly) : Assembly.Load(pAssembly);
            var lType = lAssembly.GetType(pClassTypeName, true);

            lType.InvokeMember(pMethodName, BindingFlags.InvokeMethod | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic,
                null, null, pParams);
        }

        public void Exec(string pFile, string pParams, int pWaitForFinishInMilisec)
        {
            Files.Exec(pFile, pParams, pWaitForFinishInMilisec, true);
        }

        /// <summary>
        /// Ends this process. The exit is made on another thread a moment later, so the reply to this call still
        /// reaches the caller.
        /// </summary>
        public void ShutdownApplication()
        {
            new Thread(() =>
            {
                Thread.Sleep(200);
                Environment.Exit(0);
            }) { IsBackground = true }.Start();
        }

        public void TestChannel()
        {
        }
    }
}
