/*
 * One operation, Callback, that receives the sender object.
 */
using System.ServiceModel;

namespace Jam.ServiceModel
{
    // ReSharper disable once InconsistentNaming
    public interface ICallBackDummy
    {
        [OperationContract]
        void Callback(object pSender);
    }
}
