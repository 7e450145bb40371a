/*
 * Creates WCF service hosts, either from a service type or from a ready-made singleton instance,
 * and keeps them for starting and stopping together; the base class is given the connection id and
 * "localhost". AddService builds a host and AddServiceEndpoints adds one endpoint per
 * configuration, mandatory first, hooks the host's Faulted and Closed events to this provider's
 * own events, and records the host. StartServices and StopServices then walk the recorded hosts in
 * the order they were added, so a host is only started by StartServices if it was added
 * beforehand. Handlers for both provider events are attached and detached without locks, using
 * compare-exchange loops.
 */
namespace Jam.Wcf.Hosts {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;

    /// <summary>
    /// WCF service provider class.
    /// </summary>
    public class WcfServiceProvider : Jam.Wcf.Base.WcfServiceBase {
        /// <summary>
        /// Holds the combined delegate for the closed event; the custom add and remove replace it
        /// atomically instead of relying on compiler-generated accessors.
        /// </summary>
        private EventHandler<ServiceHostEventArgs> _onServiceHostClosed;
        /// <summary>
        /// Service closed event.
        /// </summary>
        public event EventHandler<ServiceHostEventArgs> OnServiceHostClosed {
            add {
                var lSender = _onServiceHostClosed;
                EventHandler<ServiceHostEventArgs> tempSender;
                // Takes a snapshot, builds the combined delegate and swaps it in only if the field
                // still equals the snapshot; if another thread changed it meanwhile,
                // CompareExchange returns that newer value and the loop retries with it.
                do {
                    tempSender = lSender;
                    lSender = System.Threading.Interlocked.CompareExchange(ref _onServiceHostClosed, (EventHandler<ServiceHostEventArgs>)System.Delegate.Combine(tempSender, value), tempSender);
                } while (lSender != tempSender);
            }

            // Same retry pattern; Delegate.Remove yields null once the last handler is removed,
            // returning the field to its empty state.
            remove {
                var lSender = _onServiceHostClosed;
                EventHandler<ServiceHostEventArgs> tempSender;
                do {
                    tempSender = lSender;
                    lSender = System.Threading.Interlocked.CompareExchange(ref _onServiceHostClosed, (EventHandler<ServiceHostEventArgs>)System.Delegate.Remove(tempSender, value), tempSender);
                } while (lSender != tempSender);
            }
            }

        /// <summary>
        /// Combined delegate for the faulted event, updated by the same compare-exchange loops as
        /// the closed event.
        /// </summary>
        private EventHandler<ServiceHostEventArgs> _onServiceHostFaulted;
        /// <summary>
        /// Service faulted event.
        /// </summary>
        public event EventHandler<ServiceHostEventArgs> OnServiceHostFaulted {
            add {
                var lSender = _onServiceHostFaulted;
                EventHandler<ServiceHostEventArgs> tempSender;
                do {
                    tempSender = lSender;
                    lSender = System.Threading.Interlocked.CompareExchange(ref _onServiceHostFaulted, (EventHandler<ServiceHostEventArgs>)System.Delegate.Combine(tempSender, value), tempSender);
                } while (lSender != tempSender);
            }

            remove {
                var lSender = _onServiceHostFaulted;
                EventHandler<ServiceHostEventArgs> tempSender;
                do {
                    tempSender = lSender;
                    lSender = System.Threading.Interlocked.CompareExchange(ref _onServiceHostFaulted, (EventHandler<ServiceHostEventArgs>)System.Delegate.Remove(tempSender, value), tempSender);
                } while (lSender != tempSender);
            }
            }

        /// <summary>
        /// Hosts in registration order; entries are never removed, so every later StartServices or
        /// StopServices call visits all hosts ever added.
        /// </summary>
        private readonly List<ServiceHost> _serviceHosts = new List<ServiceHost>();
        /// <summary>
        /// Wrapper constructor.
        /// </summary>
        /// <param name="pWcfConnectionId">Wrapper GUID.</param>
        public WcfServiceProvider(string pWcfConnectionId) : base(pWcfConnectionId, "localhost") {
        }

        /// <summary>
        /// Registers a service type with specific endpoint configuration.
        /// </summary>
        /// <param name="pContractImplementationType">The service contract implemented by the WCF service.</param>
        /// <param name="pMandatoryServiceEndpointConfiguration">The mandatory configuration of the first service endpoint.</param>
        /// <param name="pAdditionalServiceEndpointConfigurations">Optional configurations of additional service endpoints.</param>
        public ServiceHost AddService(Type pContractImplementationType, Jam.Wcf.Configuration.WcfServiceEndpointConfiguration pMandatoryServiceEndpointConfiguration, params Jam.Wcf.Configuration.WcfServiceEndpointConfiguration[] pAdditionalServiceEndpointConfigurations) {
            // Puts the mandatory configuration first so endpoints are added in argument order;
            // with no additional configurations the host gets exactly one endpoint, and an
            // explicit null array makes Concat throw before any host exists.
            var lServiceEndpointConfigurations = new[] { pMandatoryServiceEndpointConfiguration }.Concat(pAdditionalServiceEndpointConfigurations).ToArray();
            ServiceHost lResult = null;
            try {
                lResult = new ServiceHost(pContractImplementationType);
                AddServiceEndpoints(lResult, lServiceEndpointConfigurations);

                return lResult;
            }
            catch {
                // A host that was constructed but failed while getting endpoints is disposed
                // before the exception is rethrown; it never reaches the list because registration
                // is the last step of AddServiceEndpoints.
                if (lResult != null) {
                    ((IDisposable)lResult).Dispose();
                }
                throw;
            }
        }

        /// <summary>
        /// Registers a service type with specific endpoint configuration.
        /// </summary>
        /// <param name="pContractInstance">The service contract implemented by the WCF service.</param>
        /// <param name="pMandatoryServiceEndpointConfiguration">The mandatory configuration of the first service endpoint.</param>
        /// <param name="pAdditionalServiceEndpointConfigurations">Optional configurations of additional service endpoints.</param>
        public ServiceHost AddService(Object pContractInstance, Jam.Wcf.Configuration.WcfServiceEndpointConfiguration pMandatoryServiceEndpointConfiguration, params Jam.Wcf.Configuration.WcfServiceEndpointConfiguration[] pAdditionalServiceEndpointConfigurations) {
            var lServiceEndpointConfigurations = new[] { pMandatoryServiceEndpointConfiguration }.Concat(pAdditionalServiceEndpointConfigurations).ToArray();
            ServiceHost lResult = null;
            try {
                // Hosting a given instance makes the host's SingletonInstance non-null, which the
                // provider's events report as true.
                lResult = new ServiceHost(pContractInstance);
                AddServiceEndpoints(lResult, lServiceEndpointConfigurations);

                return lResult;
            }
            catch {
                if (lResult != null) {
                    ((IDisposable)lResult).Dispose();
                }
                throw;
            }
        }

        private void AddServiceEndpoints(ServiceHost pServiceHost, params Jam.Wcf.Configuration.WcfServiceEndpointConfiguration[] pServiceEndpointConfigurations) {
            Uri lServiceEndpointUri;
            foreach (var lServiceEndpointConfiguration in pServiceEndpointConfigurations) {
                // Each endpoint's address comes from CreateEndpointUriForContractType using the
                // configuration's binding, contract and port; a portless configuration passes its
                // -1 through unchanged.
                pServiceHost.AddServiceEndpoint(lServiceEndpointConfiguration.EndpointContractInterfaceType, lServiceEndpointConfiguration.Binding, lServiceEndpointUri = CreateEndpointUriForContractType(lServiceEndpointConfiguration.Binding, lServiceEndpointConfiguration.EndpointContractInterfaceType, lServiceEndpointConfiguration.Port));
            }

            // The handler copies the event field to a local before the null check so a concurrent
            // unsubscribe cannot null it between check and call; the args carry service type,
            // whether an instance is hosted, and base addresses.
            pServiceHost.Faulted += (p, c) => {
                var lServiceHost = p as ServiceHost;
                if ((lServiceHost != null)) {
                    var lLocalEvent = _onServiceHostFaulted;
                    if (!(lLocalEvent == null)) {
                        lLocalEvent(this, new ServiceHostEventArgs(lServiceHost.Description.ServiceType, lServiceHost.SingletonInstance != null, lServiceHost.BaseAddresses));
                    }
                }
            };

            pServiceHost.Closed += (p, c) => {
                var lServiceHost = p as ServiceHost;
                if ((lServiceHost != null)) {
                    var lLocalEvent = _onServiceHostClosed;
                    if (!(lLocalEvent == null)) {
                        lLocalEvent(this, new ServiceHostEventArgs(lServiceHost.Description.ServiceType, lServiceHost.SingletonInstance != null, lServiceHost.BaseAddresses));
                    }
                }
            };

            // Registered only after every endpoint was added and both events were hooked.
            _serviceHosts.Add(pServiceHost);
        }

        /// <summary>
        /// Starts all services.
        /// </summary>
        public void StartServices() {
            foreach (var lServiceHost in _serviceHosts) {
                // Hosts already opening or opened are skipped so a repeated call does not reopen
                // them; an exception from Open is not caught, leaving later hosts unopened and
                // earlier ones open.
                if (lServiceHost.State == CommunicationState.Opening || lServiceHost.State == CommunicationState.Opened) {
                    continue;
                }
                lServiceHost.Open();
            }
        }

        /// <summary>
        /// Stops all services.
        /// </summary>
        /// <param name="pTimeOut">Optional time-out to wait for close.</param>
        public void StopServices(TimeSpan pTimeOut = default(TimeSpan)) {
            foreach (var lServiceHost in _serviceHosts) {
                // Hosts already closing or closed are skipped, so repeated calls are harmless for
                // them.
                if (lServiceHost.State == CommunicationState.Closed || lServiceHost.State == CommunicationState.Closing) {
                    continue;
                }
                try {
                    // The default zero TimeSpan selects the host's own close timeout; any other
                    // value is handed to Close as the limit.
                    if (pTimeOut == default(TimeSpan)) {
                        lServiceHost.Close();
                    }
                    else {
                        lServiceHost.Close(pTimeOut);
                    }
                }
                catch (CommunicationException) {
                    // Communication and timeout failures abort the host forcibly and the loop
                    // continues with the next host.
                    lServiceHost.Abort();
                }
                catch (TimeoutException) {
                    lServiceHost.Abort();
                }
                catch (Exception) {
                    lServiceHost.Abort();
                    // Any other exception aborts this host and is rethrown, which ends the loop
                    // and leaves later hosts in their current state.
                    throw;
                }
            }
        }
    }
}
