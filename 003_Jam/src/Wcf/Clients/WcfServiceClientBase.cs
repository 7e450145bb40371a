namespace Jam.Wcf.Clients
{
    using System.ServiceModel.Channels;

    /// <summary>
    /// Base of the service clients: a WcfServiceClientChannelFactory whose subclasses set the ChannelFactory
    /// they need.
    /// </summary>
    public abstract class WcfServiceClientBase<TWcfContract> : WcfServiceClientChannelFactory<TWcfContract>
    {
        #region Constructors

        /// <summary>
        /// The machine defaults to "localhost", so a client reaches a host on the same computer
        /// unless told otherwise.
        /// </summary>
        protected WcfServiceClientBase(string pWcfConnectionId, Binding pBinding, string pServiceMachine = "localhost")
            : base(pWcfConnectionId, pBinding, pServiceMachine)
        {
        }

        #endregion Constructors
    }
}
