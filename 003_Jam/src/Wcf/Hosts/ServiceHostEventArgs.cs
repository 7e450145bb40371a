namespace Jam.Wcf.Hosts {
    using System;
    using System.Collections.ObjectModel;

    /// <summary>
    /// Tells which service host was closed or faulted.
    /// </summary>
    public class ServiceHostEventArgs : EventArgs {
        private readonly Type _serviceType;
        private readonly bool _isSingleton;
        private readonly ReadOnlyCollection<Uri> _baseAddresses;

        /// <summary>
        /// Values are stored as given, without null checks; the collection is kept, not copied, so
        /// it reflects later changes to the list it wraps.
        /// </summary>
        public ServiceHostEventArgs(Type pServiceType, bool pIsSingleton, ReadOnlyCollection<Uri> pBaseAddresses) {
            _serviceType = pServiceType;
            _isSingleton = pIsSingleton;
            _baseAddresses = pBaseAddresses;
        }

        /// <summary>
        /// Gets the type of the hosted service.
        /// </summary>
        public Type ServiceType {
            get {
                return _serviceType;
            }
        }

        /// <summary>
        /// Gets whether the host serves one given instance.
        /// </summary>
        public bool IsSingleton {
            get {
                return _isSingleton;
            }
        }

        /// <summary>
        /// Gets the base addresses of the host.
        /// </summary>
        public ReadOnlyCollection<Uri> BaseAddresses {
            get {
                return _baseAddresses;
            }
        }
    }
}
