namespace Jam.ServiceModel
{
#region Using Directives

using Jam.ExtensionMethods;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

using Jam.IO;
using InvalidArgumentException = Jam.InvalidArgumentException;

#endregion // Using Directives


    /// <summary>
	/// This class is used to quickly setup a WCF service host.
	/// </summary>
    public sealed class WCFServiceHost : IDisposable
    {
	#region Fields

		/// <summary>
		/// Contains the string for Network Service.
		/// </summary>
        public const String NT_AUTHORITY_NETWORKSERVICE = "NT AUTHORITY\\NETWORKSERVICE";
		/// <summary>
		/// Contains the metadata exchange binding.
		/// </summary>
        private readonly Binding mexBinding;
		/// <summary>
		/// Contains the instance identifier.
		/// </summary>
        private String instanceIdentifier;
		/// <summary>
		/// Contains the list of service hosts.
		/// </summary>
        private readonly List<ServiceHost> serviceHosts = new List<ServiceHost>();
		/// <summary>
		/// Contains the password.
		/// </summary>
        private String password;
		/// <summary>
		/// Contains the WCF binding protocol type, either http or net.tcp
		/// </summary>
        private readonly String bindingProtocolType = String.Empty;
		/// <summary>
		/// Contains the port.
		/// </summary>
        private Int32 port = 8072;
		/// <summary>
		/// Contains the product name.
		/// </summary>
        private String productName;
		/// <summary>
		/// Contains the remote endpoint to the executing assembly.
		/// </summary>
        private String remoteEndPointExe;
		/// <summary>
		/// Contains the server.
		/// </summary>
        private String server = "localhost";
		/// <summary>
		/// Contains the username.
		/// </summary>
        private String username;
		/// <summary>
		/// Contains the domain.
		/// </summary>
        private String domain;
		/// <summary>
		/// Contains the default base WCF URl.
		/// </summary>
        private readonly String wcfBaseUri = String.Empty;
		/// <summary>
		/// Contains the WCF Service binding.
		/// </summary>
        private readonly Binding wcfBinding;
		/// <summary>
		/// Contains a Boolean value indicating whether the WCF service has been disposed.
		/// </summary>
        private Boolean isDisposed;

    #endregion // Fields

        #region Types
        public enum WcfBindingType
        {
            HTTP = 1,
            TCP = 2,
            NamedPipe = 3,
            HTTPDual = 4
        }

	    #endregion // Types

    #region Constructors

	    public WCFServiceHost()
		    : this(WcfBindingType.HTTP)
	    {}

        public WCFServiceHost(WcfBindingType bindingType)
        {
            switch (bindingType)
            {
                case WcfBindingType.TCP:
                    this.wcfBaseUri = "{0}://{1}:{2}/{3}/{4}";
                    if (this.Port == 8072)
                    {
                        this.Port = 8074;
                    }
                    this.wcfBinding = CreateBinding(5, WcfBindingType.TCP);
                    this.bindingProtocolType = "net.tcp";
                    break;
                case WcfBindingType.NamedPipe:
                    this.wcfBaseUri = "{0}://{1}/{3}/{4}";
                    this.mexBinding =
                        System.ServiceModel.Description.MetadataExchangeBindings.CreateMexNamedPipeBinding();
                    this.bindingProtocolType = "net.pipe";
                    this.wcfBinding = CreateBinding(5, WcfBindingType.NamedPipe);
                    break;
                case WcfBindingType.HTTPDual:
                    this.wcfBaseUri = "{0}://{1}:{2}/{3}/{4}";
                    this.mexBinding = System.ServiceModel.Description.MetadataExchangeBindings.CreateMexHttpBinding();
                    this.wcfBinding = CreateBinding(5, WcfBindingType.HTTPDual);
                    this.bindingProtocolType = "http";
                    break;
                default:
                    this.wcfBaseUri = "{0}://{1}:{2}/{3}/{4}";
                    this.mexBinding = System.ServiceModel.Description.MetadataExchangeBindings.CreateMexHttpBinding();
                    this.wcfBinding = CreateBinding();
                    this.bindingProtocolType = "http";
                    break;
            }
            // Raise the connection limit
            ServicePointManager.DefaultConnectionLimit = 50;
        }
    #endregion // Constructors

        #region Properties

        public Int32  Port
        {
            get { return port; }
            set { port = value; }
        }

        /// <summary>
        /// Gets or sets the default connection limit.
        /// </summary>
        public static Int32 MaxConnections
        {
            get { return ServicePointManager.DefaultConnectionLimit; }
            set { ServicePointManager.DefaultConnectionLimit = value; }
        }

        /// <summary>
        /// Gets the WCF binding protocol type, i.e. http or net.tcp.
        /// </summary>
        public String BindingTypeProtocolType
        {
            get { return bindingProtocolType; }
        }

        /// <summary>
        /// Gets or sets the instance identifier of the WCF service.
        /// </summary>
        public String InstanceIdentifier
        {
            get { return instanceIdentifier; }
            set { instanceIdentifier = value; }
        }

        /// <summary>
        /// Gets or sets the password of the WCF service.
        /// </summary>
        public String Password
        {
            get { return password; }
            set { password = value; }
        }

        /// <summary>
        /// Gets or sets the product name of the WCF service.
        /// </summary>
        public String ProductName
        {
            get { return productName; }
            set { productName = value; }
        }

        /// <summary>
        /// Gets or sets the remote endpoint executable of the WCF service.
        /// </summary>
        public String RemoteEndPointExe
        {
            get { return remoteEndPointExe; }
            set { remoteEndPointExe = value; }
        }

        /// <summary>
        /// Gets or sets the server of the WCF service.
        /// </summary>
        public String Server
        {
            get { return server; }
            set { server = value; }
        }

        /// <summary>
        /// Gets or sets the username of the WCF service.
        /// </summary>
        public String Username
        {
            get { return username; }
            set { username = value; }
        }

        public String Domain
        {
            get { return domain; }
            set { domain = value; }
        }
        /// <summary>
        /// Gets the format of the WCF endpoint URI: {0} protocol, {1} server, {2} port, {3} product name, {4} contract name.
        /// </summary>
        public String WCFBaseUri
        {
            get { return wcfBaseUri; }
        }

        /// <summary>
        /// Gets the WCF service binding.
        /// </summary>
        public Binding WcfBinding
        {
            get { return wcfBinding; }
        }

        public static Binding CreateBinding()
        {
            return CreateBinding(5, WcfBindingType.HTTP);
        }
        /// <summary>
        /// Creates a WCF binding.
        /// </summary>
        /// <returns>Returns a binding object.</returns>
        public static Binding CreateBinding(Int32 pTimeout, WcfBindingType bindingType)
        {
            switch (bindingType)
            {
                case WcfBindingType.HTTP:
                    BasicHttpBinding httpBinding = new BasicHttpBinding();
                    // Mono's listener cannot read an MTOM request (FormatException on the MIME content type), so text there.
                    httpBinding.MessageEncoding = Type.GetType("Mono.Runtime") != null ? WSMessageEncoding.Text : WSMessageEncoding.Mtom;
                    httpBinding.BypassProxyOnLocal = true;
                    httpBinding.MaxReceivedMessageSize = Int32.MaxValue;
                    httpBinding.TransferMode = TransferMode.Buffered;
                    httpBinding.MaxBufferSize = Int32.MaxValue;
                    httpBinding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;
                    httpBinding.ReaderQuotas.MaxArrayLength = httpBinding.ReaderQuotas.MaxStringContentLength;
                    httpBinding.ReceiveTimeout = new TimeSpan(0, pTimeout, 0);
                    httpBinding.SendTimeout = httpBinding.ReceiveTimeout;
                    return httpBinding;

                case WcfBindingType.HTTPDual:
                    WSDualHttpBinding dualHttpBinding = new WSDualHttpBinding();
                    dualHttpBinding.MessageEncoding = WSMessageEncoding.Mtom;
                    dualHttpBinding.Security.Mode = WSDualHttpSecurityMode.None;
                    dualHttpBinding.BypassProxyOnLocal = true;
                    dualHttpBinding.MaxReceivedMessageSize = Int32.MaxValue;
                    dualHttpBinding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;
                    dualHttpBinding.ReaderQuotas.MaxArrayLength = dualHttpBinding.ReaderQuotas.MaxStringContentLength;
                    dualHttpBinding.ReceiveTimeout = new TimeSpan(0, pTimeout, 0);
                    dualHttpBinding.SendTimeout = dualHttpBinding.ReceiveTimeout;
                    return dualHttpBinding;

                case WcfBindingType.TCP:
                    NetTcpBinding tcpBinding = new NetTcpBinding();
                    tcpBinding.Security.Mode = SecurityMode.Transport;
                    tcpBinding.MaxReceivedMessageSize = Int32.MaxValue;
                    tcpBinding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Windows;
                    tcpBinding.Security.Transport.ProtectionLevel = ProtectionLevel.EncryptAndSign;
                    tcpBinding.TransferMode = TransferMode.Buffered;
                    tcpBinding.PortSharingEnabled = true;
                    tcpBinding.MaxBufferSize = Int32.MaxValue;
                    tcpBinding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;
                    tcpBinding.ReaderQuotas.MaxArrayLength = tcpBinding.ReaderQuotas.MaxStringContentLength;
                    tcpBinding.ReceiveTimeout = new TimeSpan(0, pTimeout, 0);
                    tcpBinding.SendTimeout = tcpBinding.ReceiveTimeout;
                    return tcpBinding;

                case WcfBindingType.NamedPipe:
                    NetNamedPipeBinding pipeBinding = new NetNamedPipeBinding();
                    pipeBinding.TransferMode = TransferMode.Buffered;
                    pipeBinding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;
                    pipeBinding.ReaderQuotas.MaxArrayLength = pipeBinding.ReaderQuotas.MaxStringContentLength;
                    pipeBinding.ReceiveTimeout = new TimeSpan(0, pTimeout, 0);
                    pipeBinding.SendTimeout = pipeBinding.ReceiveTimeout;
                    pipeBinding.MaxReceivedMessageSize = Int32.MaxValue;
                    pipeBinding.MaxBufferSize = Int32.MaxValue;
                    return pipeBinding;

                default:
                    throw new InvalidArgumentException("bindingType is invalid.");
            }
        }

        #endregion // Properties

        #region WcfDatabaseEndPointRegistration Methods
        /// <summary>
        /// Configures the WCF service host.
        /// </summary>
        /// <param name="pServerInformation">The server information.</param>
        /// <param name="pUseIpAsServer">A Boolean value indicating whether to use an IP address as the server. False to use the 
        /// server host name.</param>
        /// <returns>Returns true if configured; otherwise false.</returns>
        public Boolean Configure(WcfServerInformation pServerInformation, Boolean pUseIpAsServer)
        {
            Boolean isConfigured = true;

            if (pServerInformation.IpAddress.IsNotNull() && pUseIpAsServer)
            {
                this.Server = pServerInformation.IpAddress.ToString();
            }
            else
            {
                if (pServerInformation.HostName.IsNotNullOrEmpty())
                {
                    this.Server = pServerInformation.HostName;
                }
                else
                {
                    this.Server = String.Empty;
                    isConfigured = false;
                }
            }

            this.Username = pServerInformation.Username.IsNotNullOrEmpty() ? pServerInformation.Username : String.Empty;
            this.Password = pServerInformation.Password.IsNotNullOrEmpty() ? pServerInformation.Password : String.Empty;
            this.Domain = pServerInformation.Domain.IsNotNullOrEmpty() ? pServerInformation.Domain : String.Empty;

            return isConfigured;
        }

        public void AddFirewallWcfRules(String pDescription)
        {
            String args = String.Empty;
            if (Environment.OSVersion.Version.Major >= 6)
            {
                args = "advfirewall firewall add rule name=\"{0}\" dir=in action=allow protocol=TCP localport={1} description=\"{2}\"".FormatString(RemoveQuotes(this.ProductName), this.Port, RemoveQuotes(pDescription));
            }
            else
            {
                args = "add allowedprogram \"{0} {2}\" {0} ENABLE TCP {1}".FormatString(RemoveQuotes(this.ProductName), this.Port, RemoveQuotes(pDescription));
            }

            Files.Exec("NetSh", args, true);
        }

        public void AddHttpUrlReservationPermission(String pUser)
        {
            String args = default(String);
            if (Environment.OSVersion.Version.Major >= 6)
            {
                args = "http add urlacl URL=http://+:{0}/ USER={1}".FormatString(this.Port, RemoveQuotes(pUser));
            }
            else
            {
                String accountSid = ((System.Security.Principal.SecurityIdentifier)new System.Security.Principal.NTAccount(pUser).Translate(typeof(System.Security.Principal.SecurityIdentifier))).ToString();
                args = "http add urlacl url=http://+:{0}/ sddl=D:(A;;GX;;;{1})".FormatString(this.Port, accountSid);
            }

            Files.Exec("NetSh", args, true);
        }

        /// <summary>
        /// Removes double quotes from a value that is passed as a command argument.
        /// </summary>
        private static String RemoveQuotes(String pValue)
        {
            return pValue == null ? null : pValue.Replace("\"", String.Empty);
        }
        #endregion // WcfDatabaseEndPointRegistration Methods

        #region WCFServiceHost Methods
        public ServiceHost AddService<T>(Type pServiceObject, Boolean pIsMessageLoggingActive = false, String pMessageLogFileFolder = null)
        {
            return AddService<T>(pServiceObject, 5, pIsMessageLoggingActive, pMessageLogFileFolder);
        }
        public ServiceHost AddService<T>(Object pServiceObject, Boolean pIsMessageLoggingActive = false, String pMessageLogFileFolder = null)
        {
            return AddService<T>(pServiceObject, 5, pIsMessageLoggingActive, pMessageLogFileFolder);
        }
        public ServiceHost AddService<T>(Type pServiceObject, Int32 pTimeout, Boolean pIsMessageLoggingActive = false, String pMessageLogFileFolder = null)
        {
            return AddService<T>((Object)pServiceObject, pTimeout, pIsMessageLoggingActive, pMessageLogFileFolder);
        }
        public ServiceHost AddService<T>(Object pServiceObject, Int32 pTimeout, Boolean pIsMessageLoggingActive = false, String pMessageLogFileFolder = null)
        {
            if(String.IsNullOrEmpty(ProductName))
            {
                throw new InvalidArgumentException(ProductName, "The ProductName must be specified as the last segment of the base URI");
            }

            var s = GetEndPointUrl(typeof(T)).ToString();
            if (this.InstanceIdentifier.IsNotNullOrEmpty())
            {
                s += "/" + this.InstanceIdentifier;
            }
            Console.WriteLine(s);
            
            ServiceHost serviceHost;
            var type = pServiceObject as Type;
            if (type != null)
            {
                serviceHost = new ServiceHost(type, new[] { new Uri(s) });
            }
            else
            {
                serviceHost = new ServiceHost(pServiceObject, new[] { new Uri(s) });
            }
            
            this.WcfBinding.ReceiveTimeout = new TimeSpan(0, pTimeout, 0);
            serviceHost.AddServiceEndpoint(typeof(T), this.WcfBinding, String.Empty);
            if (pIsMessageLoggingActive)
            {
                foreach (ServiceEndpoint endpoint in serviceHost.Description.Endpoints)
                {
                    if (pMessageLogFileFolder == null)
                    {
                        endpoint.Behaviors.Add(new WcfMessageTracerEndpointBehaviour(false));
                    }
                    else
                    {
                        endpoint.Behaviors.Add(new WcfMessageTracerEndpointBehaviour(pMessageLogFileFolder, false));
                    }
                }
            }

            var serviceMetadataBehavior = serviceHost.Description.Behaviors.Find<ServiceMetadataBehavior>();
            if (serviceMetadataBehavior == null)
            {
                serviceMetadataBehavior = new ServiceMetadataBehavior();
            }
            try
            {
                SetPolicyVersion(serviceMetadataBehavior);
            }
            catch (MissingMethodException)
            {
                // Mono has no setter for MetadataExporter.PolicyVersion; its exporter keeps its default.
            }
            serviceHost.Description.Behaviors.Add(serviceMetadataBehavior);
            if (this.mexBinding != null)
            {
                serviceHost.AddServiceEndpoint(typeof(IMetadataExchange), this.mexBinding, "mex");
            }

            var serviceDebugBehavior = serviceHost.Description.Behaviors.Find<ServiceDebugBehavior>();
            if (serviceDebugBehavior == null)
            {
                serviceDebugBehavior = new ServiceDebugBehavior();
                serviceDebugBehavior.IncludeExceptionDetailInFaults = true;
                serviceHost.Description.Behaviors.Add(serviceDebugBehavior);
            }
            else
            {
                serviceDebugBehavior.IncludeExceptionDetailInFaults = true;
            }

            this.serviceHosts.Add(serviceHost);
            return serviceHost;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void SetPolicyVersion(ServiceMetadataBehavior pServiceMetadataBehavior)
        {
            pServiceMetadataBehavior.MetadataExporter.PolicyVersion = PolicyVersion.Policy15;
        }

        /// <summary>
        /// Destroys all invocation services.
        /// </summary>
        public void DestroyServices()
        {
            foreach (ServiceHost serviceHost in this.serviceHosts)
            {
                serviceHost.Close();
            }
        }

        /// <summary>
        /// Gets the HTTP URL of the WCF service.
        /// </summary>
        /// <param name="pWCFInterfaceType">Type of the WCF interface to retrieve an endpoint URI for.</param>
        /// <returns>Returns a URL.</returns>
        public Uri GetEndPointUrl(Type pWCFInterfaceType)
        {
            if (pWCFInterfaceType.IsInterface == false)
            {
                throw new ArgumentException("The type parameter was not an interface, expecting a WCF Service Contract Interface definition.", "pWCFInterfaceType");
            }
            
            IPAddress pwca;
            if (IPAddress.TryParse(this.Server, out pwca) && pwca.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
            {
                var pwcae = "[" + this.Server + "]";
               return new Uri(this.WCFBaseUri.FormatStringInv(this.BindingTypeProtocolType, pwcae, this.Port, this.ProductName, pWCFInterfaceType.Name));
            }
            
            return new Uri(this.WCFBaseUri.FormatStringInv(this.BindingTypeProtocolType, this.Server, this.Port, this.ProductName, pWCFInterfaceType.Name));
        }

        /// <summary>
        /// Removes all firewall WCF firewall rules.
        /// </summary>
        public void RemoveFirewallWCFRules()
        {
            String args = String.Empty;
            if (Environment.OSVersion.Version.Major >= 6)
            {
                args = "advfirewall firewall delete rule name=\"{0}\"".FormatString(RemoveQuotes(this.ProductName));
            }
            else
            {
                args = "firewall delete allowedprogram \"{0}\"".FormatString(RemoveQuotes(this.ProductName));
            }

            Files.Exec("NetSh", args, true);
        }

        /// <summary>
        /// Starts all WCF invocation services.
        /// </summary>
        public void StartServices()
        {
            foreach (var serviceHost in this.serviceHosts)
            {
                try
                {
                    serviceHost.Open();
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }
        #endregion // WCFServiceHost Methods

        #region IDisposable Methods
        /// <summary>
		/// Destroys an instance of this class and releases all memory it is using.
		/// </summary>
        ~WCFServiceHost()
        {
            Dispose(false);
        }

        /// <summary>
        /// Destroys an instance of this class and releases all memory it is using.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Destroys an instance of this class and releases all memory it is using.
        /// </summary>
        /// <param name="pIsDisposing">True to indicate the object is disposing.</param>
        private void Dispose(Boolean pIsDisposing)
        {
            if (this.isDisposed)
                return;

            if (pIsDisposing)
            {
                foreach (var serviceHost in this.serviceHosts)
                {
                    ((IDisposable)serviceHost).Dispose();
                }
            }

            this.isDisposed = true;
        }
        #endregion IDisposable Methods
    }
}
