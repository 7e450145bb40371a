/*
 * Creates WCF client channels for a service contract at a WCFServiceHost's endpoint and caches
 * them in a static pool keyed by address, host, callback and logging settings. Every public
 * overload ends in the synchronized GetWFCObject. It first asks GetChannelFromChannelPool for a
 * pooled channel that is still open and, while TestChannelBeforeEveryCall is set, still answers.
 * If there is none, it starts the configured RemoteEndPointExe when its process is not running,
 * then builds and tests new channels through CreateNewWFCChannel with retries. New channels go
 * into the pool, and ClientChannelFaulted removes a channel from it once it faults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Authentication;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using Jam.Diagnostics;
using Jam.ExtensionMethods;
using Jam.IO;

namespace Jam.ServiceModel
{
    /// <summary>
    /// Hands out WCF client channels and keeps one pooled channel per endpoint address, host,
    /// callback and logging settings, so repeated calls reuse a channel that still answers.
    /// </summary>
    public static class WCFClientChannelFactory
    {
        /// <summary>
        /// Shared by every caller in the process and changed only inside the methods that lock on
        /// this type. Keys match by the tuple's component-wise equality.
        /// </summary>
        private static readonly Dictionary<Tuple<string, WCFServiceHost, object, bool, string>, IClientChannel> ValidClientChannels = new Dictionary<Tuple<string, WCFServiceHost, object, bool, string>, IClientChannel>();
        /// <summary>
        /// When true, each pool hit makes a TestChannel round trip before the channel is returned;
        /// a channel that fails the test is dropped from the pool.
        /// </summary>
        private static bool _TestChannelBeforeEveryCall = true;

        public static bool TestChannelBeforeEveryCall
        {
            get => _TestChannelBeforeEveryCall;
            set => _TestChannelBeforeEveryCall = value;
        }

        /// <summary>
        /// Uses CallBackDummy with no instance, so CreateNewWFCChannel builds a plain, non-duplex
        /// channel, with 5 creation attempts.
        /// </summary>
        public static T GetWFCObject<T>(WCFServiceHost pServiceHost) where T : class, ITestChannel
        {
            return GetWFCObject<T, CallBackDummy>(pServiceHost, 5);
        }

        public static TService GetWFCObject<TService, TCallback>(WCFServiceHost pServiceHost, TCallback pCallbackInstance = null)
            where TService : class, ITestChannel where TCallback : class
        {
            // Same defaults as the main overload: channels are pooled and message logging is off.
            return GetWFCObject<TService, TCallback>(pServiceHost, 5, pCallbackInstance);
        }

        public static TService GetWFCObject<TService, TCallback>(WCFServiceHost pServiceHost, bool pIsMessageLoggingActive, string pMessageLogFileFolder = null, TCallback pCallbackInstance = null)
            where TService : class, ITestChannel where TCallback : class
        {
            // Always pools the channel; a null folder gives the tracer behaviour's default folder.
            return GetWFCObject<TService, TCallback>(pServiceHost, 5, pCallbackInstance, true, pIsMessageLoggingActive, pMessageLogFileFolder);
        }

        /// <summary>
        /// Synchronized on a static method locks on the type, so this method and
        /// ClientChannelFaulted never change the pool at the same time.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public static TService GetWFCObject<TService, TCallback>(WCFServiceHost pServiceHost, int pMaxAttemptsForCreatingChannel, TCallback pCallbackInstance = null,
            bool pRememberValidChannels = true, bool pIsMessageLoggingActive = false, string pMessageLogFileFolder = null)
            where TService : class, ITestChannel where TCallback : class
        {
            if (string.IsNullOrEmpty(pServiceHost.ProductName))
                throw new InvalidArgumentException(pServiceHost.ProductName, "ProductName of pServiceHost");

            // The address is the endpoint's absolute URI, followed by "/" and the instance
            // identifier when one is set, as WCFServiceHost.AddService hosts it.
            string serviceUrl = pServiceHost.GetEndPointUrl(typeof(TService)).AbsoluteUri;

            if (!string.IsNullOrEmpty(pServiceHost.InstanceIdentifier))
                serviceUrl += "/" + pServiceHost.InstanceIdentifier;

            // The pool key also holds the host, the callback instance and the logging settings, so
            // a channel is reused only for the same ones.
            var instanceIdentifier = Tuple.Create(serviceUrl, pServiceHost, (object) pCallbackInstance, pIsMessageLoggingActive, pMessageLogFileFolder);

            IClientChannel result = null;
            if (pRememberValidChannels)
                result = GetChannelFromChannelPool(instanceIdentifier);

            // A pooled channel is discarded if the local endpoint process is not running, because
            // a channel to a process that has exited cannot answer.
            if (!string.IsNullOrEmpty(pServiceHost.RemoteEndPointExe))
            {
                if (!Processes.Exists(Path.GetFileNameWithoutExtension(pServiceHost.RemoteEndPointExe)))
                {
                    result = null;
                    Files.Exec(pServiceHost.RemoteEndPointExe, string.Empty, 0, true);
                }
            }

            if (result != null)
                return (TService) result;

            IClientChannel createdChannel = null;

            // With zero attempts the channel is created once, without a TestChannel call or a
            // retry, so a dead endpoint only shows up on the first real call.
            if (pMaxAttemptsForCreatingChannel == 0)
                createdChannel = CreateNewWFCChannel<TService, TCallback>(serviceUrl, pServiceHost, pCallbackInstance, pIsMessageLoggingActive, pMessageLogFileFolder);
            else
                for (var retryCount = 0; retryCount < pMaxAttemptsForCreatingChannel; retryCount++)
                {
                    try
                    {
                        // Each attempt builds a new channel, because a channel whose call failed
                        // cannot be reused.
                        createdChannel = CreateNewWFCChannel<TService, TCallback>(serviceUrl, pServiceHost, pCallbackInstance, pIsMessageLoggingActive, pMessageLogFileFolder);
                        ((TService) createdChannel).TestChannel();

                        break;
                    }
                    catch (CommunicationException)
                    {
                        // Only CommunicationException is retried; on the final attempt it is
                        // rethrown, and any other exception ends the loop at once.
                        if (retryCount == pMaxAttemptsForCreatingChannel - 1)
                            throw;

                        // Falls ein EndPoint angegeben wurde, welcher lokal existiert, diesen ggf starten
                        if (!string.IsNullOrEmpty(pServiceHost.RemoteEndPointExe))
                        {
                            if (!Processes.Exists(Path.GetFileNameWithoutExtension(pServiceHost.RemoteEndPointExe)))
                                Files.Exec(pServiceHost.RemoteEndPointExe, string.Empty, 0, true);
                        }

                        // The wait grows linearly. With 5 attempts the pauses are 2500, 5000, 7500
                        // and 10000 ms, 25 s in total before the fifth attempt; that attempt
                        // throws without sleeping.
                        Thread.Sleep(2500 * (retryCount + 1));
                    }
                }

            // Overwrites any entry for this key, including one removed as faulted a moment
            // earlier. A pooled channel that faults leaves the pool at once.
            if (pRememberValidChannels)
            {
                ValidClientChannels[instanceIdentifier] = createdChannel;
                createdChannel.Faulted += ClientChannelFaulted;
            }

            return (TService) createdChannel;
        }

        /// <summary>
        /// Returns null on a miss, for a channel that is faulted, closing or closed, or for one
        /// that fails its test; in each of the last three cases the entry is removed. The method
        /// has no lock of its own and relies on its synchronized caller.
        /// </summary>
        private static IClientChannel GetChannelFromChannelPool(Tuple<string, WCFServiceHost, object, bool, string> instanceIdentifier)
        {
            if (!ValidClientChannels.ContainsKey(instanceIdentifier))
                return null;

            var result = ValidClientChannels[instanceIdentifier];

            if (result.State == CommunicationState.Faulted || result.State == CommunicationState.Closing || result.State == CommunicationState.Closed)
            {
                ValidClientChannels.Remove(instanceIdentifier);
                return null;
            }

            if (TestChannelBeforeEveryCall)
                try
                {
                    ((ITestChannel) result).TestChannel();
                }
                catch (Exception)
                {
                    ValidClientChannels.Remove(instanceIdentifier);
                    result = null;
                }

            return result;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private static IClientChannel CreateNewWFCChannel<T0, T1>(string serviceUrlIdentifier, WCFServiceHost hostInformation, T1 pCallbackInstance = null,
            bool pIsMessageLoggingActive = false, string pMessageLogFileFolder = null)
            where T1 : class
        {
            var isCallbackInstanceDummy = typeof(T1) == typeof(CallBackDummy);

            ChannelFactory<T0> channelFactory;

            // A duplex factory is built only for a real callback type with a non-null instance;
            // CallBackDummy or a null instance gives a plain ChannelFactory.
            if (!isCallbackInstanceDummy && pCallbackInstance != null)
            {
                channelFactory = new DuplexChannelFactory<T0>(pCallbackInstance, hostInformation.WcfBinding, new EndpointAddress(serviceUrlIdentifier));

                if (channelFactory.Credentials != null)
                    channelFactory.Credentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Identification;
            }
            else
                channelFactory = new ChannelFactory<T0>(hostInformation.WcfBinding, new EndpointAddress(serviceUrlIdentifier));

            if (pIsMessageLoggingActive)
            {
                // A null folder uses the behaviour's parameterless constructor, which picks a
                // ProgramData "Logs" folder for admins and the desktop otherwise.
                if (pMessageLogFileFolder == null)
                    channelFactory.Endpoint.Behaviors.Add(new WcfMessageTracerEndpointBehaviour(false));
                else
                    channelFactory.Endpoint.Behaviors.Add(new WcfMessageTracerEndpointBehaviour(pMessageLogFileFolder));
            }

            // && binds before ||, so credentials are skipped when a user name has no password, or
            // when the factory has no credentials. An empty user name with any password still
            // passes and is assigned as it is.
            if (hostInformation.Username.IsNotNullOrEmpty() && hostInformation.Password == null || channelFactory.Credentials == null)
                return (IClientChannel) channelFactory.CreateChannel();

            channelFactory.Credentials.Windows.ClientCredential.UserName = hostInformation.Username;
            channelFactory.Credentials.Windows.ClientCredential.Password = hostInformation.Password;

            // The domain is set only when one is given, so an empty value leaves the credential's
            // default in place.
            if (hostInformation.Domain.IsNotNullOrEmpty())
                channelFactory.Credentials.Windows.ClientCredential.Domain = hostInformation.Domain;

            return (IClientChannel) channelFactory.CreateChannel();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private static void ClientChannelFaulted(object sender, EventArgs e)
        {
            // The pool is copied first, because removing entries while enumerating a Dictionary
            // throws InvalidOperationException. Every key whose channel is the same object as the
            // sender is removed.
            foreach (var pooled in new List<KeyValuePair<Tuple<string, WCFServiceHost, object, bool, string>, IClientChannel>>(ValidClientChannels))
            {
                if (ReferenceEquals(pooled.Value, sender))
                    ValidClientChannels.Remove(pooled.Key);
            }
        }
    }
}
