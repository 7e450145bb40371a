/*
 * WCF service contract exposing one parameterless operation with no result.
 */
using System.ServiceModel;

namespace Jam.ServiceModel
{
    [ServiceContract]
    public interface ITestChannel
    {
        [OperationContract]
        void TestChannel();
    }
}
