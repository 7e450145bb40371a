namespace Jam.Wcf.Base
{
    using System;
    using System.Globalization;
    using System.ServiceModel.Channels;

    /// <summary>
    /// Common part of the WCF hosts and clients that find each other by a connection id: every endpoint lives at
    /// {scheme}://{machine}[:{port}]/{connection id}/{contract name}.
    /// </summary>
    public abstract class WcfServiceBase
    {
        #region Members

        private readonly string mWcfConnectionId;

        private readonly string mServiceMachine;

        #endregion

        #region Constructors

        /// <summary>
        /// Neither value is checked here; both end up in every endpoint URI.
        /// </summary>
        protected WcfServiceBase(string pWcfConnectionId, string pServiceMachine)
        {
            mWcfConnectionId = pWcfConnectionId;
            mServiceMachine  = pServiceMachine;
        }

        #endregion

        #region Properties

        public string WcfConnectionId
        {
            get { return mWcfConnectionId; }
        }

        public string ServiceMachine
        {
            get { return mServiceMachine; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The endpoint URI of pContractType for pBinding's scheme. A port of -1 means none; net.pipe never has
        /// one; any other port outside 1..65535 throws an ArgumentException.
        /// </summary>
        protected Uri CreateEndpointUriForContractType(Binding pBinding, Type pContractType, int pPort)
        {
            // -1 is the only value outside 1..65535 allowed and means no port; 0 and other
            // negatives throw.
            if (pPort != -1 && (pPort < 1 || pPort > 65535))
            {
                throw new ArgumentException(Jam.Properties.Resources.WcfServiceBase_InvalidPortArgument, "pPort");
            }

            // net.pipe addresses never carry a port, so any given port is dropped for that scheme.
            var lPort = pPort == -1 || pBinding.Scheme == Uri.UriSchemeNetPipe
                ? string.Empty
                : ":" + pPort.ToString(CultureInfo.InvariantCulture);

            return new Uri(string.Format(CultureInfo.InvariantCulture, "{0}://{1}{2}/{3}/{4}",
                pBinding.Scheme, ServiceMachine, lPort, WcfConnectionId, pContractType.Name));
        }

        #endregion
    }
}
