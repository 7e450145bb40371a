/*
 * Message inspectors for the client and the service, and an endpoint behaviour that attaches them.
 * For each request and reply, the tracer reads the message through a buffered copy passed to
 * TraceMessage, replaces the message with the one TraceMessage returns, and labels it with the
 * side and the step. WcfMessageTracerEndpointBehaviour holds the log folder and the debug-console
 * flag, and hands a new tracer with those settings to each client or dispatch runtime it is
 * applied to.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;
using Jam.IO;
using Jam.Utils;

namespace Jam.ServiceModel
{
    public partial class WcfMessageTracer : IDispatchMessageInspector, IClientMessageInspector
    {
        private readonly string _LogFileFolder;
        private readonly bool _OutputMessageToDebugConsole;

        public WcfMessageTracer(string pLogFileFolder, bool pOutputMessageToDebugConsole)
        {
            _LogFileFolder = pLogFileFolder;
            _OutputMessageToDebugConsole = pOutputMessageToDebugConsole;
        }

        public object BeforeSendRequest(ref Message pRequest, IClientChannel pChannel) 
        {
            // A WCF Message can be read only once, and CreateBufferedCopy consumes it. The traced
            // result must therefore be assigned back through ref, or later stages would get a
            // consumed message.
            if (pRequest != null)
                pRequest = TraceMessage(pRequest.CreateBufferedCopy(int.MaxValue), LoggingLocation.Client,
                    "Before Sending Request To Server");
            else
                TraceMessage(null, LoggingLocation.Client, "Before Sending Request To Server");

            // The return value is the correlation state passed to AfterReceiveReply; null, because
            // the reply trace does not use it.
            return null;
        }

        // client receives a reply
        public void AfterReceiveReply(ref Message pReply, object pCorrelationState) 
        {
            if (pReply != null)
                pReply = TraceMessage(pReply.CreateBufferedCopy(int.MaxValue), LoggingLocation.Client,
                    "After Receiving Reply From Server");
            else
                TraceMessage(null, LoggingLocation.Client, "After Receiving Reply From Server");
        }

        // service receives a request
        public object AfterReceiveRequest(
            ref Message pRequest,
            IClientChannel pChannel,
            InstanceContext pInstanceContext)
        {
            if (pRequest != null)
                pRequest = TraceMessage(pRequest.CreateBufferedCopy(int.MaxValue), LoggingLocation.Service,
                    "After Receiving Request On Server");
            else
                TraceMessage(null, LoggingLocation.Service, "After Receiving Request On Server");

            return null;
        }

        // service sends a reply
        public void BeforeSendReply(ref Message pReply, object pCorrelationState)
        {
            if (pReply != null)
                pReply = TraceMessage(pReply.CreateBufferedCopy(int.MaxValue), LoggingLocation.Service,
                    "Before Sending Reply From Service");
            else
                TraceMessage(null, LoggingLocation.Service, "Before Sending Reply From Service");
        }

        /// <summary>
        /// Tells TraceMessage on which side of the call the message was seen.
        /// </summary>
        private enum LoggingLocation
        {
            Client,
            Service
        }
    }

        [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
    public sealed class WcfMessageTracerEndpointBehaviour : Attribute, IEndpointBehavior
    {
        private readonly string _LogFileFolder;
        private readonly bool _OutputMessageToDebugConsole;

        public WcfMessageTracerEndpointBehaviour(bool pOutputMessageToDebugConsole = false)
        {
            _OutputMessageToDebugConsole = pOutputMessageToDebugConsole;

            // An admin logs under ProgramData\Logs; anyone else logs to the desktop.
            if (Functions.IsAdmin())
            {
                _LogFileFolder = Path.Combine(Paths.GetFolderPath(Paths.SpecialFolder.ProgramData), "Logs");
                return;
            }

            // Path.Combine with a single argument returns the desktop path unchanged.
            _LogFileFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
        }

        public WcfMessageTracerEndpointBehaviour(string pLogFileFolder, bool pOutputMessageToDebugConsole = false)
        {
            _OutputMessageToDebugConsole = pOutputMessageToDebugConsole;
            _LogFileFolder = pLogFileFolder;
        }

        /// <summary>
        /// Nothing to check or add; only the two Apply methods act.
        /// </summary>
        public void Validate(ServiceEndpoint pEndpoint) { }

        public void AddBindingParameters(ServiceEndpoint pEndpoint, BindingParameterCollection pBindingParameters) { }

        // service
        public void ApplyDispatchBehavior(ServiceEndpoint pEndpoint, EndpointDispatcher pEndpointDispatcher)
        {
            // Service side: each endpoint dispatcher gets its own tracer instance.
            pEndpointDispatcher.DispatchRuntime.MessageInspectors.Add(new WcfMessageTracer(_LogFileFolder, _OutputMessageToDebugConsole));
        }

        // client
        public void ApplyClientBehavior(ServiceEndpoint pEndpoint, ClientRuntime pClientRuntime)
        {
            // Client side: used by the channel factories that WCFClientChannelFactory builds with
            // logging on.
            pClientRuntime.MessageInspectors.Add(new WcfMessageTracer(_LogFileFolder, _OutputMessageToDebugConsole));
        }
    }
}
