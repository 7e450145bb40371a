namespace Jam.ServiceModel
{
    /// <summary>
    /// Stands as the callback type when a channel has no callback; WCFClientChannelFactory then builds a plain
    /// request/reply channel.
    /// </summary>
    public sealed class CallBackDummy : ICallBackDummy
    {
        public void Callback(object pSender)
        {
        }
    }
}
