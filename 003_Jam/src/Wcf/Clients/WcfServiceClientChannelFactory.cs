/*
 * Builds WCF client channels for the contract type TWcfContract against an endpoint address that
 * the base class derives from the binding, the contract type, the machine name and an optional
 * port. Constructors only capture the binding, the computed endpoint URI and an optional endpoint
 * identity. The ChannelFactory property turns these into one ChannelFactory on first access and
 * reuses it afterwards. CreateChannel wraps a new proxy from that shared factory on each call, and
 * Dispose closes the factory once.
 */
namespace Jam.Wcf.Clients
{

    using Jam.Wcf.Base;
    
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    public class WcfServiceClientChannelFactory<TWcfContract> : WcfServiceBase, IDisposable
    {

        #region Members

        /// <summary>
        /// Set by Dispose(bool) so that later calls return at once.
        /// </summary>
        private bool mDisposed;

        /// <summary>
        /// Null until the ChannelFactory property first reads it or a subclass assigns one through
        /// the protected setter.
        /// </summary>
        private ChannelFactory<TWcfContract> mChannelFactory;

        /// <summary>
        /// Null unless an identity-taking constructor was used; this decides which EndpointAddress
        /// constructor the ChannelFactory getter calls.
        /// </summary>
        private readonly EndpointIdentity mEndpointIdentity;

        private readonly Uri mEndpointUri;

        private readonly Binding mUsedBinding;

        #endregion

        #region Constructors

        public WcfServiceClientChannelFactory(
            string   pWcfConnectionId,
            Binding  pBinding,
            string   pServiceMachine = "localhost"
        ) : base(
            pWcfConnectionId,
            pServiceMachine
        )
        {
            mUsedBinding          = pBinding;
            // The port-less overload passes -1 where the other overload passes the caller's port,
            // so the base class gets the same arguments apart from the port.
            mEndpointUri          = CreateEndpointUriForContractType(pBinding, typeof(TWcfContract), -1);
        }


        public WcfServiceClientChannelFactory(
            string      pWcfConnectionId,
            Binding     pBinding,
            int         pServicePort,
            string      pServiceMachine = "localhost"
        ) :  base(
            pWcfConnectionId,
            pServiceMachine
        )
        {
            mUsedBinding          = pBinding;
            mEndpointUri          = CreateEndpointUriForContractType(pBinding, typeof(TWcfContract), pServicePort);
        }
        

        /// <summary>
        /// Chains to the port-less constructor first, so the binding and URI are already set when
        /// the body assigns the identity.
        /// </summary>
        public WcfServiceClientChannelFactory(
            string          pWcfConnectionId,
            Binding         pBinding,
            EndpointIdentity pEndpointIdentity,
            string          pServiceMachine = "localhost"
        ) : this(
            pWcfConnectionId,
            pBinding,
            pServiceMachine
        )
        {
            mEndpointIdentity = pEndpointIdentity;
        }

        public WcfServiceClientChannelFactory(
            string          pWcfConnectionId,
            Binding         pBinding,
            EndpointIdentity pEndpointIdentity,
            int             pServicePort,
            string          pServiceMachine = "localhost"
        ) : this(
            pWcfConnectionId,
            pBinding,
            pServicePort,
            pServiceMachine
        )
        {
            mEndpointIdentity = pEndpointIdentity;
        }

        #endregion

        #region Properties

        protected EndpointIdentity EndpointIdentity
        {
            get { return mEndpointIdentity; }
        }

        protected Uri EndpointUri
        {
            get { return mEndpointUri; }
        }

        protected Binding UsedBinding
        {
            get { return mUsedBinding; }
        }


        public virtual ChannelFactory<TWcfContract> ChannelFactory
        {
            get
            {
                // Built lazily, so the binding, URI and identity from the constructor are combined
                // only when a channel is created or the factory is closed.
                if (mChannelFactory == null)
                {
                    if (EndpointIdentity != null)
                    {
                        mChannelFactory = new ChannelFactory<TWcfContract>(
                            UsedBinding,
                            new EndpointAddress(
                                EndpointUri,
                                EndpointIdentity
                            )
                        );
                    }
                    else
                    {
                        mChannelFactory = new ChannelFactory<TWcfContract>(
                            UsedBinding,
                            new EndpointAddress(
                                EndpointUri
                            )
                        );
                    }
                }
                return mChannelFactory;
            }
            // Lets a subclass supply its own factory; once it is non-null, the getter returns it
            // unchanged.
            protected set { mChannelFactory = value; }
        }
        #endregion

        #region Methods

        public WcfClientChannel<TWcfContract> CreateChannel()
        {
            // Every call yields a separate proxy, and all of them share this factory and therefore
            // the same binding and address.
            return new WcfClientChannel<TWcfContract>(ChannelFactory.CreateChannel());
        }


        // Protected implementation of Dispose pattern. 
        protected virtual void Dispose(bool pDisposeManaged)
        {
            // Any Dispose call after the first does nothing.
            if (mDisposed) return;

            if (pDisposeManaged)
            {
                try
                {
                    // Reading ChannelFactory here builds the factory if none exists yet. If Close
                    // throws a CommunicationException or TimeoutException, Abort tears the factory
                    // down without a graceful shutdown, so Dispose does not pass those exceptions
                    // on.
                    ChannelFactory.Close();
                }
                catch (CommunicationException)
                {
                    ChannelFactory.Abort();
                }
                catch (TimeoutException)
                {
                    ChannelFactory.Abort();
                }
            }
            // Set even when pDisposeManaged is false, in which case the factory is left open.
            mDisposed = true;
            
        }

        public void Dispose()
        {
            Dispose(true);
            // Take yourself off the Finalization queue 
            // to prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
