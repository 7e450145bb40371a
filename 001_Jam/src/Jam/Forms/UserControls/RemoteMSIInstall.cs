using System;
using System.IO;
using System.Management;
using System.Threading;
using System.Windows.Forms;
using Jam.Properties;

namespace Jam.Forms.UserControls
{
    /// <summary>
    /// Installes the msi on a remote computer
    /// </summary>
    public class RemoteMSIInstall
    {
        #region Fields

        private readonly string cAccessDeniedOrTimeout = Resources.AccessDeniedOrTimeoutExpiredCheckIfUsernamePassword;
        private readonly string cServerNotAccessable = Resources.ServerDoesNotExistsOrAccessDeniedConfigureFirewallOptions;
        private string m_ComputerName;
        private bool m_Localhost;
        private ManagementScope m_WorkingNamespace;

        #endregion Fields

        #region Constructors

        public RemoteMSIInstall()
        {
            m_Localhost = false;
        }

        #endregion Constructors

        #region Public methods

        public void ConnectLocalComputer()
        {
            // This is a localhost.
            m_Localhost = true;
            m_WorkingNamespace = new ManagementScope();
            // The "." host is the local machine; no credentials are set here, so the caller's own
            // identity is used.
            m_WorkingNamespace.Path = new ManagementPath("\\\\.\\root\\cimv2");

            try
            {
                m_WorkingNamespace.Connect();
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                m_WorkingNamespace = null;
                // A COM failure during connect usually means the host cannot be reached or is
                // blocked; the scope is cleared so the object never keeps a half-made connection.
                throw new ArgumentException(cServerNotAccessable, e);
            }
            catch (UnauthorizedAccessException e)
            {
                m_WorkingNamespace = null;
                throw new ArgumentException(cAccessDeniedOrTimeout, e);
            }
        }

        /// <summary>
        /// Connects to instance of WMI on supplied computer with userName and password using local
        /// user credentials
        /// </summary>
        /// <param name="computerName">NetBIOS computer name (ex SERVER)</param>
        /// <param name="connectionTimeout">Timespan that represents how long caller is willing to wait before
        /// timeout is expired</param>
        /// <exception cref="System.ArgumentException">Server is not accessible, supplied user credentials are invalid
        /// or do not have required authority or connection timeout expired</exception>
        public void ConnectRemoteComputer(
            string computerName, TimeSpan connectionTimeout)
        {
            ConnectRemoteComputer(
                computerName, null, null, null, connectionTimeout);
        }

        /// <summary>
        /// Connects to instance of WMI on supplied computer with userName and password
        /// </summary>
        /// <param name="computerName">NetBIOS computer name (ex SERVER)</param>
        /// <param name="domainName">NTLM domain name or null</param>
        /// <param name="userName">We are attempting to connect with</param>
        /// <param name="password">Password or NULL</param>
        /// <param name="connectionTimeout">Timespan that represents how long caller is willing to wait before
        /// timeout is expired</param>
        /// <exception cref="System.ArgumentException">Server is not accessible, supplied user credentials are invalid
        /// or do not have required authority or connection timeout expired</exception>
        public void ConnectRemoteComputer(
            string computerName, string domainName, string userName, string password, TimeSpan connectionTimeout)
        {
            // The computer name is kept because InstallProduct builds the administrative share
            // path from it.
            m_ComputerName = computerName;
            ConnectionOptions options = new ConnectionOptions();
            // Impersonate lets the remote WMI provider act as the connecting user, which the
            // install needs.
            options.Impersonation = ImpersonationLevel.Impersonate;
            options.Authentication = AuthenticationLevel.Default;

            if (string.IsNullOrEmpty(domainName))
            {
                // With no domain, the account is qualified with the target computer's name, so
                // "admin" on SRV becomes "SRV\admin", a local account on that machine.
                if (userName != null)
                {
                    options.Username = computerName + @"\" + userName;
                }
                options.Authority = null;
            }
            else
            {
                if (userName != null)
                {
                    options.Username = userName;
                }
                // The Authority string takes the form "NTLMdomain:" followed by the domain; the
                // user name is passed as given, without a domain prefix.
                options.Authority = "NTLMdomain:" + domainName;
            }

            if (password != null)
            {
                options.Password = password;
            }

            // The timeout applies to WMI calls made through this connection, not only to the first
            // connect.
            options.Timeout = connectionTimeout;

            // This allows us to get necessary privileges to perform software installation
            options.EnablePrivileges = true;
            m_WorkingNamespace = new ManagementScope();
            m_WorkingNamespace.Path = new ManagementPath(@"\\" + computerName + @"\root\cimv2");
            m_WorkingNamespace.Options = options;
            try
            {
                m_WorkingNamespace.Connect();
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                m_WorkingNamespace = null;
                throw new ArgumentException(cServerNotAccessable, e);
            }
            catch (UnauthorizedAccessException e)
            {
                m_WorkingNamespace = null;
                throw new ArgumentException(cAccessDeniedOrTimeout, e);
            }
        }

        /// <summary>
        /// Installs product from MSI file. When installing on a remote computer UNC path to msi file must be supplied
        /// </summary>
        /// <param name="pMsiFilePath">Full or UNC path to msi file</param>
        /// <param name="pInstallOptions">Installation options for msiexec.exe</param>
        /// <param name="allUsers">If true installs for all users else for current user</param>
        /// <exception cref="System.Management.ManagementException">Unknown WMI error or installation failed</exception>
        /// <exception cref="FileNotFoundException">MSI package does not exists</exception>
        public void InstallProduct(string pMsiFilePath, string pInstallOptions, bool allUsers)
        {
            // A failed connect sets the scope to null, so calling this after one throws
            // NullReferenceException rather than this InvalidOperationException.
            if (!m_WorkingNamespace.IsConnected)
            {
                throw new InvalidOperationException(
                    "Object is not bound to WMI namespace. Use one of Connect methods before this operation.");
            }

            ManagementClass installer = new ManagementClass(m_WorkingNamespace, new ManagementPath("Win32_Product"), new ObjectGetOptions());

            try
            {
                try
                {
                    object[] methodArgs = new object[3];
                    if (m_Localhost)
                    {
                        methodArgs[0] = pMsiFilePath;
                    }
                    else
                    {
                        // A remote install runs the package from the target's own drive, so the
                        // path must match where the copy below puts it: "\\SRV\share\a.msi" is
                        // installed from "c:\a.msi".
                        methodArgs[0] = @"c:\" + Path.GetFileName(pMsiFilePath);
                    }
                    methodArgs[1] = pInstallOptions;
                    methodArgs[2] = allUsers;

                    uint ret;
                    // An existing file of the same name on the target is overwritten, so the
                    // supplied package is always the one installed.
                    if (!(m_Localhost))
                    {
                        File.Copy(pMsiFilePath, @"\\" + m_ComputerName + @"\c$\" + Path.GetFileName(pMsiFilePath), true);
                    }
                    // Install on Win32_Product returns a Windows Installer code, where 0 means
                    // success; any other code is turned into an exception, and the remote copy is
                    // then left in place.
                    ret = (uint)installer.InvokeMethod("Install", methodArgs);
                    if (ret != 0)
                    {
                        throw new ManagementException(Resources.InstallationFailedErrorCode + ret);
                    }

                    if (!m_Localhost)
                    {
                        // Delete the file from the client if it's available
                        while (true)
                        {
                            try
                            {
                                if (File.Exists(@"\\" + m_ComputerName + @"\c$\" + Path.GetFileName(pMsiFilePath)))
                                {
                                    File.Delete(@"\\" + m_ComputerName + @"\c$\" + Path.GetFileName(pMsiFilePath));
                                }
                                break;
                            }
                            catch (System.IO.IOException)
                            {
                                //Continue until file can be deleted
                                Thread.Sleep(200);
                            }
                        }
                    }
                }
                catch (ManagementException e)
                {
                    // Any WMI failure, including the failed install code thrown above, is wrapped
                    // again, so the original message is found in InnerException.
                    throw new ManagementException(Resources.InstallationFailedRPCServerFaultError, e);
                }
            }
            finally
            {
                if (installer != null)
                {
                    installer.Dispose();
                }
            }
        }

        #endregion Public methods
    }
}
