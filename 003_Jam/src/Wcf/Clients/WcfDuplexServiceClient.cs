/*
 * Builds a duplex WCF client: after the base constructor runs, it creates a single TC callback
 * object and then a DuplexChannelFactory that uses UsedBinding and EndpointUri and delivers
 * service callbacks to that object.
 */
using System.ServiceModel;

namespace Jam.Wcf.Clients
{
    public class WcfDuplexServiceClient<T, TC> : WcfServiceClientBase<T>
        where T : class, Jam.ServiceModel.ITestChannel where TC : class, new()
    {
        #region Public properties

        public TC CallbackObjectInstance { get; private set; }

        #endregion Public properties

        #region Constructors

        public WcfDuplexServiceClient(string pWcfConnectionId, System.ServiceModel.Channels.Binding pCustomBinding, string pServiceMachine = "localhost")
            : base(pWcfConnectionId, pCustomBinding, pServiceMachine)
        {
            // The callback object must exist before the factory is created, because the factory
            // takes it as its callback target.
            CallbackObjectInstance = new TC();
            ChannelFactory = new DuplexChannelFactory<T>(CallbackObjectInstance, UsedBinding, new EndpointAddress(EndpointUri));
        }

        #endregion Constructors
    }
}
