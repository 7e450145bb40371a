using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.ServiceProcess;
using System.Threading;
using Jam.Diagnostics;
using Jam.ExtensionMethods;
using Jam.IO;
using Jam.Reflection;
using Jam.Utils;
using Microsoft.Win32;
using Jam.Properties;

namespace Jam.ServiceProcess
{
	/// <summary>
	/// Provides common Service specific functionality.
	///</summary>
	public static class Service
	{
		#region Members
        /// <summary>
        /// Default number of seconds that ActOnService waits for a service to reach its target
        /// status. It is shared by every caller in the process.
        /// </summary>
        private static Int32 _cServiceActTimeout = 30;
		public const string CPaused = "/pause";
        public const Int32 cMaxServiceRestartAttempts = 20;
        /// <summary>
        /// Formatted with the service name, for example "service_Spooler_depSrv.txt". The file sits
        /// next to the executing assembly and lists the dependent services that StopService
        /// stopped.
        /// </summary>
        public const string cServiceStatusFileName = "service_{0}_depSrv.txt";
        /// <summary>
        /// "." is the ServiceController notation for the local machine. Several checks compare
        /// machine names against this exact string, so a caller that passes the real local host
        /// name is treated as remote.
        /// </summary>
        private const string cLocalMachineName = ".";
		#endregion

        #region Properties
            public static Int32 ServiceActTimeout
            {
                get { return _cServiceActTimeout; }
                set { _cServiceActTimeout = value; }
            }
        #endregion

		#region Public methods
			/// <summary>
            /// Brings a Service into the specified status.
            /// </summary>
            /// <param name="pServiceName">Name of the service to act on.</param>
            /// <param name="pStatus">The status to bring the service into.</param>
            public static void ActOnService(string pServiceName, ServiceControllerStatus pStatus)
			{
			    // Uses the current ServiceActTimeout at call time, so changing the property
			    // affects later calls only.
			    ActOnService(pServiceName, pStatus, ServiceActTimeout);
			}
            
			/// <summary>
			/// Brings a Service into the specified status.
			/// </summary>
			/// <param name="pServiceName">Name of the service to act on.</param>
			/// <param name="pStatus">The status to bring the service into.</param>
			/// <param name="pTimeout">Seconds to wait for the service to reach the status.</param>
			public static void ActOnService(string pServiceName, ServiceControllerStatus pStatus, Int32 pTimeout)
			{
			    ActOnService(pServiceName, pStatus, pTimeout, cLocalMachineName);
			}

            /// <summary>
            /// Brings a Service into the specified status.
            /// </summary>
            /// <param name="pServiceName">Name of the service to act on.</param>
            /// <param name="pStatus">The status to bring the service into.</param>
            /// <param name="pTimeout">Seconds to wait for the service to reach the status.</param>
            /// <param name="pMachineName">Machine the service is running on.</param>
			public static void ActOnService(string pServiceName, ServiceControllerStatus pStatus, Int32 pTimeout, string pMachineName)
            {
                // The ServiceController is disposed at the end of each call. Status is read fresh
                // from the controller on each access below.
                using (var sc = new ServiceController(pServiceName, pMachineName))
                {
                    // Stays Running for the start branches. Only the pause and stop branches
                    // change it before the final wait.
                    var targetStatus = ServiceControllerStatus.Running;
                    switch (pStatus)
                    {
                        case ServiceControllerStatus.Paused:
                            // Already paused: returns without waiting or calling Pause a second
                            // time.
                            if (sc.Status == ServiceControllerStatus.Paused)
                            {
                                return;
                            }
                            sc.Pause();
                            targetStatus = ServiceControllerStatus.Paused;
                            break;
                        // PausePending is treated the same as Paused: the service is paused and
                        // the wait is for Paused.
                        case ServiceControllerStatus.PausePending:
                            if (sc.Status != ServiceControllerStatus.Paused)
                            {
                                sc.Pause();
                            }
                            else
                            {
                                return;
                            }
                            targetStatus = ServiceControllerStatus.Paused;
                            break;
                        // ContinuePending starts the service rather than continuing it. A paused
                        // service therefore gets Start, not Continue, on this path.
                        case ServiceControllerStatus.ContinuePending:
                            if (sc.Status != ServiceControllerStatus.Running)
                            {
                                // The disabled check comes before Start so that the caller gets a
                                // ServiceStartException naming the display name.
                                if (GetServiceStartTyp(pServiceName, pMachineName) == ServiceStartMode.Disabled)
                                {
                                    throw new ServiceStartException(Resources.ServiceDisabled.FormatString(sc.DisplayName));
                                }
                                sc.Start();
                                break;
                            }
                            return;
                        // StopPending and Stopped behave the same: stop if not already stopped,
                        // then wait for Stopped.
                        case ServiceControllerStatus.StopPending:
                            if (sc.Status != ServiceControllerStatus.Stopped)
                            {
                                sc.Stop();
                                targetStatus = ServiceControllerStatus.Stopped;
                                break;
                            }
                            return;
                        case ServiceControllerStatus.Stopped:
                            if (sc.Status != ServiceControllerStatus.Stopped)
                            {
                                sc.Stop();
                                targetStatus = ServiceControllerStatus.Stopped;
                                break;
                            }
                            return;
                        case ServiceControllerStatus.StartPending:
                            if (sc.Status != ServiceControllerStatus.Running)
                            {
                                if (GetServiceStartTyp(pServiceName, pMachineName) == ServiceStartMode.Disabled)
                                {
                                    throw new ServiceStartException(Resources.ServiceDisabled.FormatString(sc.DisplayName));
                                }
                                sc.Start();
                                break;
                            }
                            return;
                        // Covers Running and any other value. This is the only branch that resumes
                        // a paused service with Continue.
                        default:
                            if (sc.Status != ServiceControllerStatus.Running)
                            {
                                // A start already in progress is not started again. Breaking out
                                // still waits for Running below.
                                if (sc.Status == ServiceControllerStatus.StartPending)
                                {
                                    break;
                                }

                                if (GetServiceStartTyp(pServiceName, pMachineName) == ServiceStartMode.Disabled)
                                {
                                    throw new ServiceStartException(Resources.ServiceDisabled.FormatString(sc.DisplayName));
                                }
                                
                                if (sc.Status == ServiceControllerStatus.Paused)
                                {
                                    sc.Continue();
                                }
                                else
                                {
                                    sc.Start();
                                }
                                break;
                            }
                            return;
                    }
                    // The timeout is in seconds, for example 30 gives a 00:00:30 TimeSpan. If the
                    // status is not reached in time, WaitForStatus throws
                    // System.ServiceProcess.TimeoutException.
                    sc.WaitForStatus(targetStatus, new TimeSpan(0, 0, pTimeout));
                }
            }

		    /// <summary>
            /// Returns all services which do depend on the perticular service.
            /// </summary>
            /// <param name="pServiceName">The service to check for dependant services.</param>
            /// <returns>A collection of services.</returns>
            public static StringCollection DirectChildren(string pServiceName)
            {
                return DirectChildren(pServiceName, cLocalMachineName);
            }

            /// <summary>
            /// Returns all services which do depend on the perticular service.
            /// </summary>
            /// <param name="pServiceName">The service to check for dependant services.</param>
            /// <param name="pMachineName">Machine, on which the service is running.</param>
            /// <returns>A collection of services.</returns>
            public static StringCollection DirectChildren(string pServiceName, string pMachineName)
            {
                // false asks for the services that depend on pServiceName.
                var directChildsCol = __InternalgetDependentServiceNames(pServiceName, false, pMachineName);
                // The loop runs backwards because items are removed from the collection while it
                // is walked.
                for (int i = directChildsCol.Count - 1; i >= 0; i--)
                {
                    var item = directChildsCol[i];
                    // Drops any dependent service that itself depends on another service in the
                    // list. Only the dependents that no other listed dependent needs are kept. For
                    // example, if B and C depend on A and C also depends on B, only B remains.
                    if (HaveCommonElements(__InternalgetDependentServiceNames(item, true, pMachineName), directChildsCol))
                    {
                        directChildsCol.Remove(item);
                    }
                }
                return directChildsCol;
            } //DirectChildren


            /// <summary>
            /// Determine status the current running process is meant to be at.
            /// depending on command line parameters e.g /start etc.
            /// e.g used by window-services to retrieve their status on start-up.
            /// </summary>
            /// <returns>The status the current process is desired to be at
            /// as definied in ServiceControllerStatus.</returns>
			public static ServiceControllerStatus GetDesiredServiceStatus()
			{
				// args[0] is the executable path, so the status keyword is expected in args[1].
				var args = Environment.GetCommandLineArgs();
				if (args.Length > 1)
				{
					// The comparison is lower-cased, so "START" and "Start" match "start". "start"
					// and "stop" have no slash, while CPaused is "/pause".
					var parameter = args[1].ToLower(CultureInfo.CurrentCulture);
					// Each of the three ifs below stands alone and returns on its own match.
					if (parameter == "start")

						return ServiceControllerStatus.Running;
           
						if (parameter == CPaused)

							return ServiceControllerStatus.Paused;

						if (parameter == "stop")

						return ServiceControllerStatus.Stopped;
				}
		
                // default(ServiceControllerStatus) is 0, which is not one of the named statuses
                // (Stopped is 1). It is returned when there is no argument or the argument is
                // unrecognised.
                return default(ServiceControllerStatus);
			}

			/// <summary>
			/// Gets the full path to the service file.
			/// </summary>
			/// <param name="pServiceName">Name of the service.</param>
			/// <returns>Full filename of the service.</returns>
			public static string GetPathOfService(string pServiceName)
			{
				// Reads the local registry only, whatever machine the service is meant for.
				using (var subKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + pServiceName))
				{
					if (subKey == null)
					{
						throw new ArgumentException("Service issue: {0} does not exist as an installed service.".FormatString(pServiceName));
					}
					// Only quote characters at the ends are removed. Any arguments stored after
					// the executable in ImagePath stay in the returned string. A missing value
					// gives an empty string.
					return subKey.GetValue("ImagePath", string.Empty).ToString().Trim('"');
				}
			}

			/// <summary>
			/// Get the account type under which service is running.
            /// If none known <see cref="ServiceLogOnType.None"/> is returned
			/// </summary>
			/// <param name="pServicename">Name of service.</param>
			/// <returns>Log-on type.</returns>
			public static ServiceLogOnType GetServiceLogOnType(string pServicename)
			{
				string UserName;

				// The name is escaped so that a quote or backslash in it cannot end the WQL string
				// literal.
				using (var Searcher = new ManagementObjectSearcher(
					new SelectQuery("Select * from Win32_Service where Name='{0}'".FormatString(EscapeWqlValue(pServicename)))))
				{
					using (var ObjectCollectionInstance = Searcher.Get().GetEnumerator())
					{
						// Only the first matching service is examined, because every path inside
						// the loop returns.
						while (ObjectCollectionInstance.MoveNext())
						{
							var PropertyInfoInstance = ObjectCollectionInstance.Current;
							UserName = (string) PropertyInfoInstance["StartName"];
							Console.WriteLine(
								"Service '{0}' started under Account: '{1}' ...".FormatString(PropertyInfoInstance["Name"],
								                                                               PropertyInfoInstance["StartName"]));
							// LocalSystem is compared exactly, the NT Authority accounts ignoring
							// case. Any other account yields Other.
							if (UserName == "LocalSystem")
							{
								return ServiceLogOnType.LocalSystem;
							}

							if (string.Equals(UserName, @"NT Authority\LocalService", StringComparison.OrdinalIgnoreCase))
							{
								return ServiceLogOnType.LocalService;
							}

							if (string.Equals(UserName, @"NT Authority\NetworkService", StringComparison.OrdinalIgnoreCase))
							{
								return ServiceLogOnType.NetworkService;
							}

							return ServiceLogOnType.Other;
						}
					}
					// Reached only when WMI reports no service with this name.
					return ServiceLogOnType.None;
				}
			}

            /// <summary>
            /// Gets the name of the servie, telling which assembly it servies.
            /// </summary>
            /// <param name="pPathToServiceExe">Path to the .exe file of the service.</param>
            /// <returns>Name of the service or an empty string.</returns>
            public static string GetServiceNameOfAssembly(string pPathToServiceExe)
            {
                string assemblyToCheckFullName;
                // A relative path is resolved against the current working directory, not against
                // the service executable's folder.
                if (!Path.IsPathRooted(pPathToServiceExe))
                {
                    assemblyToCheckFullName = new FileInfo(pPathToServiceExe).FullName;
                }
                else
                {
                    assemblyToCheckFullName = pPathToServiceExe;
                }

                // Assembly.LoadFile loads the file into this process. It stays loaded for the
                // process lifetime.
                var asssemblyTypes =
                    ReflectionUtils.GetNonAbstractTypes(typeof(ServiceBase), Assembly.LoadFile(assemblyToCheckFullName));

                if (asssemblyTypes.Length != 0)
                {
                    // Only the first non-abstract ServiceBase type is used. Its constructor runs
                    // here just to read ServiceName.
                    var serviceToInstall =
                    (ServiceBase)ReflectionUtils.CreateInstanceOfType(asssemblyTypes[0]);
                    return serviceToInstall.ServiceName;
                }
                // An empty result flows on into the install, uninstall and restart paths as the
                // service name.
                return string.Empty;
            }

		    /// <summary>
		    /// Gets the current Start-Type of the specified service.
		    /// </summary>
		    /// <param name="pServiceName">Name of the service.</param>
		    /// <returns>Starttype of the service.</returns>
		    public static ServiceStartMode GetServiceStartTyp(string pServiceName)
            {
                return GetServiceStartTyp(pServiceName, cLocalMachineName);
            }

			/// <summary>
			/// Gets the start type of the specified service.
			/// </summary>
			/// <param name="pServiceName">Name of the service.</param>
			/// <param name="pMachine">Machine the service is installed on.</param>
			/// <returns>Starttype of the service.</returns>
			public static ServiceStartMode GetServiceStartTyp(string pServiceName, string pMachine)
			{
                var subKey = @"SYSTEM\CurrentControlSet\Services\" + pServiceName;
				RegistryKey registryKey = null;
				// A remote machine is read through the remote registry, so that machine must allow
				// remote registry access.
				if (!pMachine.Equals(cLocalMachineName, StringComparison.InvariantCulture))
				{
                    using (var localMachine = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, pMachine))
                    {
                        registryKey = localMachine.OpenSubKey(subKey);
                    }
				}else
				{
					registryKey = Registry.LocalMachine.OpenSubKey(subKey);
				}

				// Thrown for a service that is not installed, on either machine.
				if (registryKey == null)
				{
					throw new ArgumentException("Service issue: {0} not existing as an installed service.".FormatString(pServiceName));
				}
				
				var startTyp = registryKey.GetValue("Start", string.Empty);
				// A missing Start value is reported as Automatic.
				if (string.IsNullOrEmpty(startTyp.ToString()))
				{
					return ServiceStartMode.Automatic;
				}
				// The cast needs the value to be a DWORD. Another registry type throws
				// InvalidCastException.
				var value = (int)startTyp;

				// Registry start values are 2 = auto, 3 = demand, 4 = disabled. 0 and 1 (boot and
				// system) fall to the default and are reported as Automatic.
				switch (value)
				{
					case 2:
						return ServiceStartMode.Automatic;
					case 3:
						return ServiceStartMode.Manual;
					case 4:
						return ServiceStartMode.Disabled;
					default:
						return ServiceStartMode.Automatic;
				}
			}

			/// <summary>
			/// Gets the status of the specified service.
			/// </summary>
			/// <param name="pServiceName">Name of the service.</param>
			/// <returns>Status of the service.</returns>
			public static ServiceControllerStatus GetServiceStatus(string pServiceName)
            {
                return GetServiceStatus(pServiceName, ".");
            }

			/// <summary>
			/// Gets the status of the specified service.
			/// </summary>
			/// <param name="pServiceName">Name of the service.</param>
			/// <param name="pMachineName">Name of the machine. '.' means the local machine.</param>
			/// <returns>Status of the service.</returns>
			public static ServiceControllerStatus GetServiceStatus(string pServiceName, string pMachineName)
			{
				// Reading Status throws InvalidOperationException if the service does not exist on
				// that machine.
				using (var controller = new ServiceController(pServiceName, pMachineName))
				{
					return controller.Status;
				}
			}

            /// <summary>
			/// Gets the account name under which the specified service runs.
			/// </summary>
			/// <param name="pServiceName">Name of the service.</param>
			/// <returns>Account name of the service.</returns>
			public static string GetServiceUsername(string pServiceName)
			{
			    using (var searcher = new ManagementObjectSearcher(new SelectQuery(
				string.Format(CultureInfo.InvariantCulture,"Select * from Win32_Service where Name = '{0}'", EscapeWqlValue(pServiceName)))))
			    {
				    using (var servicesList = searcher.Get().GetEnumerator())
				    {
					    while (servicesList.MoveNext())
					    {
						    // Returns on the first match. If WMI finds no match, the loop ends and
						    // the ArgumentException below is thrown.
						    var element = servicesList.Current;

                            using (var service = element)
						    {
						        return service["StartName"].ToString();
						    }
					    }
				    }
				    throw new ArgumentException(string.Format(CultureInfo.CurrentCulture,"The specified service: {0} does not exist as an installed service.", pServiceName));
			    }
			}

            /// <summary>
			/// Handles all Start-Options parsed and evaluating what needs
            /// to be done to install or uninstall a service or to get 
            /// its status.
            /// </summary>
			public static ServiceInstallResult HandleServiceExeParams(Boolean pStartAfterInstall=true)
			{
				// Reads the process command line, not a parameter, so it only applies when called
				// from the service executable itself.
				return InternalHandleServiceExeParams(pStartAfterInstall);
			}

            /// <summary>
            /// Determines if elements are in both lists.
            /// </summary>
            public static Boolean HaveCommonElements(IList pList_A, IList pList_B)
            {
                // Comparison uses IList.Contains, that is Equals on the elements. An empty pList_B
                // always gives false.
                foreach (var elementFromB in pList_B)
                {
                    if (pList_A.Contains(elementFromB))
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Installs a service.
            /// </summary>
            /// <param name="pPathToServiceExe">Full path to the .exe file of the service to install.</param>
			public static ServiceInstallResult InstallService(string pPathToServiceExe, Boolean pStartAfterInstall=true)
			{
				// The service name comes from instantiating the ServiceBase type found in the
				// executable.
				var serviceSourceName = GetServiceNameOfAssembly(pPathToServiceExe);
				var serviceEvenLog = string.Empty;
				var serviceEvenlogSourceExisted = false;
				var serviceInstallResult = ServiceInstallResult.SucessfullyInstalled;
				LogMessage(Resources.ServiceInstallingService.FormatString(serviceSourceName));

				// An existing event source with this name is removed before installing, and its
				// log name is remembered. The finally block can then recreate it afterwards.
				if (EventLog.SourceExists(serviceSourceName))
				{
					serviceEvenLog = EventLog.LogNameFromSourceName(serviceSourceName, ".");
					EventLog.DeleteEventSource(serviceSourceName);
					serviceEvenlogSourceExisted = true;
				}

				try
				{
					// An already installed service is not reinstalled, but it is still started and
					// still reported as SucessfullyInstalled.
					if (IsServiceInstalled(serviceSourceName))
						LogMessage(Resources.ServiceAlreadyInstalled.FormatString(serviceSourceName));
					else
					{
						ManagedInstallerClass.InstallHelper(new[] { pPathToServiceExe });
						LogMessage(Resources.ServiceInstallationComplete);
					}
                    
                    if(pStartAfterInstall)
                    { 
                        LogMessage(Resources.ServiceStartAttempt);
					    // A start failure lands in the catch below, so ErrorDuringInstall can also
					    // mean "installed but not started". A disabled service returns false here
					    // without throwing and still counts as success.
					    SimpleStartService(serviceSourceName);
                        LogMessage(Resources.ServiceRunning);
                    }
				}
				catch (Exception ex)
				{
					LogMessage(Resources.ServiceExceptionOccured + ex);

					Diagnostics.SimpleWindowsEventLog.Write(Resources.ServiceExceptionOccured + ex,
					                                        EventLogEntryType.Error);
					return ServiceInstallResult.ErrorDuringInstall;
				}
				finally
				{
					// The old source is recreated in its previous log only if the install did not
					// register it again. This runs on both success and failure.
					if (serviceEvenlogSourceExisted)
					{
						if (!EventLog.SourceExists(serviceSourceName))
						{
							if (!string.IsNullOrEmpty(serviceEvenLog))
							{
								EventLog.CreateEventSource(serviceSourceName, serviceEvenLog);
							}
						}
					}
				}
				return serviceInstallResult;
			}

			/// <summary>
			/// Determines if the specified service is disabled.
			/// </summary>
			/// <param name="pServiceName">Name of the service.</param>
			/// <returns>True if service is disabled, false if not.</returns>
			public static Boolean IsServiceDisabled(string pServiceName)
            {
                return IsServiceDisabled(pServiceName, ".");
            }

			/// <summary>
			/// Determines if the specified service is disabled.
			/// </summary>
			/// <param name="pServiceName">Name of the service.</param>
			/// <param name="pMachine">Machine the service is installed on.</param>
			/// <returns>True if service is disabled, false if not.</returns>
			public static Boolean IsServiceDisabled(string pServiceName, string pMachine)
			{
				return GetServiceStartTyp(pServiceName, pMachine) == ServiceStartMode.Disabled;
			}
            
            /// <summary>
			/// Determines if specified service is installed.
			/// </summary>
			/// <param name="pServiceName">Name of the service.</param>
			/// <returns>True if service is installed, false if not.</returns>
			public static Boolean IsServiceInstalled(string pServiceName)
            {
                return IsServiceInstalled(pServiceName, ".");
            }

			/// <summary>
			/// Determines if specified service is installed.
			/// </summary>
			/// <param name="pServiceName">Name of the service.</param>
			/// <param name="pMachineName">Machine to look for the service on.</param>
			/// <returns>True if service is installed, false if not.</returns>
			public static bool IsServiceInstalled(string pServiceName, string pMachineName)
			{
				// ServiceName is compared with ordinal, case-sensitive equality.
				return ServiceController.GetServices(pMachineName).Any(service => service.ServiceName == pServiceName);
			}

        /// <summary>
        /// Stops the current process and starts the current process new.
        /// </summary>
        public static void RestartSelf()
        {
            // Only valid when running as a service. The new process started with /restart stops
            // this service and starts it again.
            if (!BrineFen.IsService)
            {
                throw new InvalidOperationException(@"restart_msg");
            }
            Files.Exec(Environment.GetCommandLineArgs()[0], "/restart", 0, true);
        }

        /// <summary>
        /// Restarts the Service and all it's dependent Services.
        /// </summary>
        /// <param name="pServiceName">The service to restart.</param>
        /// <returns>Services which could not be stopped or started, with the pending status.</returns>
        public static Dictionary<string, ServiceControllerStatus> RestartServices(string pServiceName)
        {
            return RestartServices(pServiceName, ".");
        }

        /// <summary>
        /// Restarts the Service and all it's dependent Services.
        /// </summary>
        /// <param name="pServiceName">The service to restart.</param>
        /// <param name="pMachineName">Machine, on which the service is running.</param>
        /// <returns>Services which could not be stopped or started, with the pending status.</returns>
        public static Dictionary<string, ServiceControllerStatus> RestartServices(string pServiceName, string pMachineName)
        {
            var statusCol = new Dictionary<string, ServiceControllerStatus>();

            // Dependents are stopped before the named service. Anything that did not reach Stopped
            // is reported as StopPending.
            foreach (var item in StopService(pServiceName, pMachineName))
            {
                statusCol.Add(item, ServiceControllerStatus.StopPending);
            }

            // A short pause between the stop and start phases.
            Thread.Sleep(200);
            foreach (var item in StartService(pServiceName, pMachineName))
            {
                // A service that failed in both phases keeps its StopPending entry.
                if (!statusCol.ContainsKey(item))
                {
                    statusCol.Add(item, ServiceControllerStatus.StartPending);
                }
            }
            return statusCol;
        } //RestartServices

        /// <summary>
            /// Sets the Service to a particular Start-Mode.
            /// </summary>
            /// <param name="pServiceName">The service to set the starttype for.</param>
            /// <param name="pStartMode">The starttype to set.</param>
            public static void SetServiceStartMode(string pServiceName, ServiceStartMode pStartMode)
            {
                SetServiceStartMode(pServiceName, pStartMode, cLocalMachineName);
            }

            /// <summary>
            /// Sets the Service to a particular Start-Mode.
            /// </summary>
            /// <param name="pServiceName">The service to set the starttype for.</param>
            /// <param name="pStartMode">The starttype to set.</param>
            /// <param name="pMachineName">Machine the service is running on.</param>
            public static void SetServiceStartMode(string pServiceName, ServiceStartMode pStartMode, string pMachineName)
            {
                using (var serviceController = new ServiceController(pServiceName, pMachineName))
                {
                    // Changes the start type through the Service Control Manager, because
                    // ServiceController has no setter for it.
                    ServiceStartModeAccessor.Set(serviceController, pStartMode);
                }
            }
            
            /// <summary>
            /// Starts a Service.
            /// Returns false without starting it if the Service is disabled on the local machine.
            /// </summary>
            /// <param name="pServiceName">Name of the service to start.</param>
            /// <param name="pMachineName">Machinename the service is running on</param>
			public static Boolean SimpleStartService(string pServiceName, string pMachineName)
            {
                // The disabled check only happens for the local machine. For a remote machine,
                // ActOnService throws ServiceStartException for a disabled service instead of
                // returning false.
                bool activeMachineIsTargetMachine = pMachineName.Equals(cLocalMachineName, StringComparison.Ordinal);
                if (activeMachineIsTargetMachine && (GetServiceStartTyp(pServiceName, pMachineName) == ServiceStartMode.Disabled))
                {
				    return false;
                }

                ActOnService(pServiceName, ServiceControllerStatus.Running, ServiceActTimeout, pMachineName);
                // Reports whether the service is Running after the wait. A timeout throws from
                // ActOnService rather than returning false.
                return (GetServiceStatus(pServiceName, pMachineName) == ServiceControllerStatus.Running);
            }

            /// <summary>
            /// Starts a Service.
            /// Returns false without starting it if the Service is disabled.
            /// </summary>
            /// <param name="pServiceName">Name of the service to start.</param>
			public static Boolean SimpleStartService(string pServiceName)
            {
                return SimpleStartService(pServiceName, cLocalMachineName);
            }

            /// <summary>
            /// Stops a Service.
            /// </summary>
            /// <param name="pServiceName">Name of the service to stop.</param>
            /// <param name="pMachineName">Machinename the service is running on</param>
            /// <returns>true if properly stopped.</returns>
            public static Boolean SimpleStopService(string pServiceName, string pMachineName)
            {
                 ActOnService(pServiceName, ServiceControllerStatus.Stopped, ServiceActTimeout, pMachineName);
                 return (GetServiceStatus(pServiceName, pMachineName) == ServiceControllerStatus.Stopped);
            }

            /// <summary>
            /// Stops a Service.
            /// </summary>
            /// <param name="pServiceName">Name of the service to stop.</param>
            /// <returns>true if properly stopped.</returns>
            public static Boolean SimpleStopService(string pServiceName)
            {
                 return SimpleStopService(pServiceName, cLocalMachineName);
            }

            /// <summary>
            /// Starts a Service and the dependent services stopped along with it.
            /// </summary>
            /// <param name="pServiceName">Name of the service to start.</param>
            public static StringCollectionEx StartService(string pServiceName)
            {
                return StartService(pServiceName, ".");
            }

            /// <summary>
            /// Starts a Service and the dependent services stopped along with it.
            /// </summary>
            /// <param name="pServiceName">Name of the service to start.</param>
            /// <param name="pMachineName">Machine the service is running on.</param>
            public static StringCollectionEx StartService(string pServiceName, string pMachineName)
            {
                StringCollectionEx retCol = new StringCollectionEx();

                // The file name depends only on the service name. A later StopService for the same
                // service overwrites the file.
                string statusFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), 
                    cServiceStatusFileName.FormatString(pServiceName));
				if (File.Exists(statusFilePath))
				{
					var fileEntries =
						new StringCollectionEx(Files.ReadFromTxtFile(statusFilePath), new[] {Environment.NewLine});
					var fileEntriesToModify = new StringCollectionEx(fileEntries);

					// The loop walks the original list while the copy shrinks. After each service
					// is started, the file is rewritten with what is left, so an interruption
					// leaves only the not-yet-started entries.
					foreach (var entry in fileEntries)
					{
						// Recursion also restarts whatever that dependent's own status file lists,
						// before starting the dependent itself.
						retCol.AddRange(StartService(entry, pMachineName).ToArray());
						fileEntriesToModify.Remove(entry);

						if (fileEntriesToModify.Count > 0)
						{
							Files.SaveToTxtFile(fileEntriesToModify.ToString(Environment.NewLine), statusFilePath, true, false);
						}
						else
						{
							// Deleted once the last entry is handled, so a later StartService does
							// not restart these dependents again.
							File.Delete(statusFilePath);
						}
					}
				}

                // The named service is started after its remembered dependents.
                if (!SimpleStartService(pServiceName, pMachineName))
                {
                    retCol.Add(pServiceName);
                }
                return retCol;
            }

            /// <summary>
            /// Stops a Service and it's running child services.
            /// </summary>
            /// <param name="pServiceName">Name of the service to stop.</param>
            public static StringCollectionEx StopService(string pServiceName)
            {
                return StopService(pServiceName, ".");
            }

            /// <summary>
            /// Stops a Service and it's running child services.
            /// </summary>
            /// <param name="pServiceName">Name of the service to stop.</param>
            /// <param name="pMachineName">Machine the service is running on.</param>
            public static StringCollectionEx StopService(string pServiceName, string pMachineName)
            {
                ServiceControllerStatus stat = default(ServiceControllerStatus);
                var ret = new StringCollectionEx();
                var fileEntries = new StringCollectionEx();
                // Only direct children are walked here. Deeper dependents are reached through the
                // recursive StopService call, which stops them before their parent.
                foreach (var item in DirectChildren(pServiceName, pMachineName))
                {
                    stat = GetServiceStatus(item, pMachineName);
                    // Only dependents that were running or starting are remembered. Dependents
                    // that were already stopped are not started again later.
                    if (stat == ServiceControllerStatus.Running || stat == ServiceControllerStatus.StartPending)
                    {
                        fileEntries.Add(item);
                        ret.AddRange(StopService(item, pMachineName).ToArray());
                    }
                }

                // No file is written when there was nothing to stop, so an older file for this
                // service stays as it was.
                if (fileEntries.Count > 0)
                {
                    var statusFilePath =
                        Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                            cServiceStatusFileName.FormatString(pServiceName));
                    Files.SaveToTxtFile(fileEntries.ToString(Environment.NewLine), statusFilePath, false, true);
                }

                // The named service is stopped last, after all of its dependents.
                if (!SimpleStopService(pServiceName, pMachineName))
                {
                    ret.Add(pServiceName);
                }
                return ret;
            }

            /// <summary>
            /// Uninstalls a service.
            /// </summary>
            /// <param name="pPathToServiceExe">Full path to the .exe file of the service to uninstall.</param>
			public static ServiceInstallResult UninstallService(string pPathToServiceExe)
			{
                var serviceSourceName = GetServiceNameOfAssembly(pPathToServiceExe);
                // SucessfullyInstalled doubles as the success value for uninstalling.
                var result = ServiceInstallResult.SucessfullyInstalled;
				var logMessage = Resources.ServiceUninstallingService.FormatString(serviceSourceName);
                LogMessage(logMessage);

				// Uninstalling a service that is not installed counts as success.
				if (!IsServiceInstalled(serviceSourceName))
				{
					LogMessage(Resources.ServiceNotInstalled.FormatString(serviceSourceName));
					return ServiceInstallResult.SucessfullyInstalled;
				}

				try
				{
					LogMessage(Resources.ServiceTryStop);
					// A failed stop is only logged. Removal is still attempted.
					SimpleStopService(serviceSourceName);
					LogMessage(Resources.ServiceStopped);
				}
				catch (Exception ex)
				{
					LogMessage(Resources.ServiceExceptionOccured + ex);
				}

				// Remove service...
				try
				{
					LogMessage(Resources.ServiceRemoveFromSystem);
					// "/u" makes the installer run in uninstall mode for the given assembly.
					ManagedInstallerClass.InstallHelper(new[] { @"/u", pPathToServiceExe });
					LogMessage(Resources.ServiceUninstallSuccess);
					result = ServiceInstallResult.SucessfullyInstalled;
				}
				catch (Exception ex)
				{
					LogMessage(Resources.ServiceExceptionOccured + ex);
					Diagnostics.SimpleWindowsEventLog.Write(Resources.ServiceExceptionOccured + ex,
					                                        EventLogEntryType.Error);
					result = ServiceInstallResult.ErrorDuringInstall;
				}
				return result;
			}
		#endregion

        #region Internal methods
            internal static void LogMessage(string message)
            {
                Console.WriteLine(message);
            }

			internal static void LogConsoleUsageHint(string pPathToServiceExe)
			{
				Console.WriteLine(string.Format(CultureInfo.InvariantCulture, Resources.ServiceInstallationHint,
				                                Path.GetFileName(pPathToServiceExe),
				                                "/install", "/uninstall"));
				// Waits for console input after the hint.
				Utils.Installation.ConsoleAskForOption();
			}

			internal static ServiceInstallResult InternalHandleServiceExeParams(Boolean pStartAfterInstall=true)
			{
				// args[0] is the path of the running executable. It is what gets installed,
				// uninstalled or restarted.
				var args = Environment.GetCommandLineArgs();
				if (args.Length > 1)
				{

					var parameter = args[1].ToLower(CultureInfo.CurrentCulture);
					if (parameter == "/install")
					{
						//Try to install service.
						return InstallService(args[0], pStartAfterInstall);
					}

					if (parameter == "/uninstall")
					{
						//Try to de-install service.
						return UninstallService(args[0]);
					}

                    // RestartAssemblyAsServiceOfEntryAssembly always ends the process with
                    // Environment.Exit, so the return after it is not reached.
                    if (parameter == "/restart")
					{
						//Try to restart form within.
						RestartAssemblyAsServiceOfEntryAssembly(args[0]);
						return ServiceInstallResult.WrongParameters;
					}
					
					//Entered parameters were wrong.
					LogConsoleUsageHint(args[0]);
					return ServiceInstallResult.WrongParameters;
				}
				// No arguments means the executable was started by the Service Control Manager and
				// should run as a service.
				return ServiceInstallResult.ServiceMeantToRun;
			}
        #endregion

        #region Internal fields and methods
        /// <summary>
        /// Wraps the Service Control Manager calls that change a service's start type.
        /// </summary>
        private static class ServiceStartModeAccessor
        {
            /// <summary>
            /// The manager is opened with full access. Opening it needs administrative rights.
            /// </summary>
            private const UInt32 cScManagerAllAccess = 0xF003F;
            private const UInt32 cServiceQueryAndChangeConfig = 0x0003;
            /// <summary>
            /// SERVICE_NO_CHANGE: leaves the service type and error control as they are. Null
            /// strings below leave the remaining settings unchanged.
            /// </summary>
            private const UInt32 cServiceNoChange = 0xFFFFFFFF;

            #region DLL Function calls
            /// <summary>
            /// Doc: http://msdn.microsoft.com/en-us/library/windows/desktop/ms681988(v=vs.85).aspx
            /// </summary>
            [DllImport("advapi32.dll", EntryPoint="ChangeServiceConfig", SetLastError=true, CharSet=CharSet.Unicode)]
            [SecurityCritical]
            private static extern bool ChangeServiceConfig(IntPtr serviceHandle,
                UInt32 serviceType, UInt32 startType, UInt32 errorControl, String binaryPath,
                String loadOrderGroup, IntPtr pTagId, [In] char[] dependencies, String servceStartName,
                String password, String displayName);

            /// <summary>
            /// Doc: http://msdn.microsoft.com/en-us/library/windows/desktop/ms684330(v=vs.85).aspx
            /// </summary>
            [DllImport("advapi32.dll", EntryPoint="OpenService", SetLastError=true, CharSet = CharSet.Auto)]
            [SecurityCritical]
            private static extern IntPtr OpenService(IntPtr databaseHandle, String serviceName, UInt32 dwDesiredAccess);
            
            /// <summary>
            /// Doc: http://msdn.microsoft.com/en-us/library/windows/desktop/ms684323(v=vs.85).aspx
            /// </summary>
            [DllImport("advapi32.dll", EntryPoint="OpenSCManagerW", SetLastError = true, CharSet=CharSet.Unicode, ExactSpelling=true)]
            [SecurityCritical]
            private static extern IntPtr OpenSCManagerW(string lpMachineName, string lpServiceName, UInt32 dwDesiredAccess);
            #endregion

            /// <summary>
            /// The controller's service name and machine name are used. The local machine is
            /// passed to OpenSCManagerW as null.
            /// </summary>
            internal static void Set(ServiceController controller, ServiceStartMode pStartMode)
            {
                var handle = OpenSCManagerW(controller.MachineName == cLocalMachineName ? null : controller.MachineName, null, cScManagerAllAccess);
                if (handle == IntPtr.Zero)
                {
                    throw new ExternalException(@"Open service manager Failed");
                }

                var servicehandle = OpenService(handle, controller.ServiceName, cServiceQueryAndChangeConfig);
                if (servicehandle == IntPtr.Zero)
                {
                    throw new ExternalException("Open Service Failed");
                }

                // Cast to uint works because ServiceStartMode values are the Win32 start types
                // (Automatic = 2, Manual = 3, Disabled = 4).
                bool ret = ChangeServiceConfig(
                    servicehandle,
                    cServiceNoChange,
                    (uint)pStartMode,
                    cServiceNoChange,
                    null,
                    null,
                    IntPtr.Zero,
                    null,
                    null,
                    null,
                    null);

                if (ret == false)
                {
                    // GetLastWin32Error is read right after the call, which SetLastError = true
                    // makes possible.
                    var exception = new Win32Exception(Marshal.GetLastWin32Error());
                    throw new ExternalException("ChangeServiceConfig() Failed" + exception.Message);
                }
            }
        }

        /// <summary>
        /// For a given service-name this method returns all services which are either
        /// dependant on the specified service or a list of all services the
        /// specified service is dependend of.
        /// </summary>
        /// <param name="pServiceName">The service to get the dependencies for.</param>
        /// <param name="pDependent">Direction of the dependency -
        /// services the specified service depends on (true) or services depending on it (false).</param>
        /// <param name="pMachineName">Machine the service is running on.</param>
        /// <returns>Collection of strings with names of dependent services.</returns>
        private static StringCollection __InternalgetDependentServiceNames(string pServiceName, Boolean pDependent, string pMachineName)
        {
            // Reading either property throws InvalidOperationException if the service does not
            // exist.
            using (var serviceController = new ServiceController(pServiceName, pMachineName))
            {
                var servicesList = new StringCollection();
                ServiceController[] ret;
                if (pDependent)
                {
                    ret = serviceController.ServicesDependedOn;
                }
                else
                {
                    ret = serviceController.DependentServices;
                }

                // Only ServiceName is kept, not the display name.
                foreach (var item in ret)
                {
                    servicesList.Add(item.ServiceName);
                }
                return servicesList;
            }
        }

        private static void RestartAssemblyAsServiceOfEntryAssembly(string pPathToServiceExe)
        {
            var serviceSourceName = GetServiceNameOfAssembly(pPathToServiceExe);
            // A second stop attempt is made before falling back to killing the process.
            var stopped = false;
            try
            {
                stopped = SimpleStopService(serviceSourceName);
                if (!stopped)
                {
                    stopped = SimpleStopService(serviceSourceName);
                }
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is System.ServiceProcess.TimeoutException)
            {
                LogMessage(Resources.ServiceExceptionOccured + ex);
            }

            if (!stopped)
            {
                // Kills processes by the executable's file name without extension. The short sleep
                // gives the Service Control Manager time to notice the exit.
                Processes.Kill(Path.GetFileNameWithoutExtension(pPathToServiceExe));
                Thread.Sleep(500);
            }

            Int32 delay = 1000;
            // Up to 20 start attempts. The sleeps after failed attempts are 1000, 1000, 2000,
            // 4000, 7000 ms and so on, because each step adds 1000 times the attempt index.
            for (Int32 attempt = 0; attempt < cMaxServiceRestartAttempts; attempt++)
            {
                try
                {
                    if (SimpleStartService(serviceSourceName))
                    {
                        // The restarting helper process exits with 0 as soon as the service reports
                        // Running.
                        Environment.Exit(0);
                    }
                }
                catch (Exception ex) when (ex is InvalidOperationException || ex is System.ServiceProcess.TimeoutException)
                {
                    LogMessage(Resources.ServiceExceptionOccured + ex);
                }

                //If we are here, something went wrong restarting the service. Increment it's delay time between two restart attempts.
                Thread.Sleep(delay);
                delay += 1000 * attempt;
            }
            // The exit code is the negated timeout, for example -30 with the default, which
            // signals that every attempt failed.
            Environment.Exit(-ServiceActTimeout);
        }

        private static string EscapeWqlValue(string pValue)
        {
            // Backslashes are doubled before quotes are escaped, so the backslash added in front
            // of a quote is not doubled. For example, O'Neil becomes O\'Neil.
            return pValue == null ? null : pValue.Replace(@"\", @"\\").Replace("'", @"\'");
        }
        #endregion
	}
}
