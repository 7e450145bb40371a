/*
 * WCF service contract, also COM-visible, to invoke a method by assembly, type and method name,
 * run a file and wait a set number of milliseconds, or shut the application down.
 */
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace Jam.ServiceModel
{
    [ServiceContract]
    [ComVisible(true)]
    [Guid("A7D55C5D-ED79-4331-9482-80B0067EF48F")]
    public interface IApplicationControl : ITestChannel
    {
        [OperationContract]
        void InvokeMethod(string pAssembly, string pClassTypeName, string pMethodName, params object[] pParams);

        [OperationContract]
        void Exec(string pFile, string pParams, int pWaitForFinishInMilisec);

        [OperationContract]
        void ShutdownApplication();
    }
}
