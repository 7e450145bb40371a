namespace Jam.Wcf.Configuration {
    using System;
    using System.ServiceModel.Channels;

    /// <summary>
    /// WCF service endpoint configuration class.
    /// </summary>
    public class WcfServiceEndpointConfiguration {
        /// <summary>
        /// All three fields are readonly, so a configuration cannot change after construction and
        /// one instance can be passed to several AddService calls.
        /// </summary>
        private readonly Binding _binding;
        private readonly int _port;
        private readonly Type _endpointContractInterfaceType;

        /// <summary>
        /// Gets the encapsulating binding.
        /// </summary>
        public Binding Binding {
            get {
                return _binding;
            }
        }

        /// <summary>
        /// Gets the port (if applicable).
        /// </summary>
        public int Port {
            get {
                return _port;
            }
        }

        /// <summary>
        /// Gets the endpoint contract.
        /// </summary>
        public Type EndpointContractInterfaceType {
            get {
                return _endpointContractInterfaceType;
            }
        }

        /// <summary>
        /// Configuration constructor without port.
        /// </summary>
        public WcfServiceEndpointConfiguration(Binding pBinding, Type pEndpointContractInterface) {
            _binding = pBinding;
            _endpointContractInterfaceType = pEndpointContractInterface;
            // -1 marks that no port was given. Port returns it unchanged.
            _port = -1;
        }

        /// <summary>
        /// Configuration constructor with port.
        /// </summary>
        public WcfServiceEndpointConfiguration(Binding pBinding, Type pEndpointContractInterface, int pPort) {
            _binding = pBinding;
            _endpointContractInterfaceType = pEndpointContractInterface;
            // The value is stored as given, with no range check. Validation, if any, is left to
            // whoever builds the endpoint address from it.
            _port = pPort;
        }
    }
}
