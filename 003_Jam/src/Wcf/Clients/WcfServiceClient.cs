/*
 * Creates a plain ChannelFactory for contract T from the UsedBinding and EndpointUri that the base
 * class supplies once its constructor has run; the machine name defaults to localhost.
 */
using System.ServiceModel;

namespace Jam.Wcf.Clients
{
    public class WcfServiceClient<T> : WcfServiceClientBase<T>
    {
        #region Constructors

        public WcfServiceClient(string pWcfConnectionId, System.ServiceModel.Channels.Binding pCustomBinding, string pServiceMachine = "localhost")
            : base(pWcfConnectionId, pCustomBinding, pServiceMachine)
        {
            ChannelFactory = new ChannelFactory<T>(UsedBinding, new EndpointAddress(EndpointUri));
        }

        #endregion Constructors
    }
}
