using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.ServiceProcess;
using Jam.ExtensionMethods;
using Jam.IO;
using LumiSoft.Net.IO;
using Jam.Security;
using Jam.Security.AccessControl;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Jam.Diagnostics {
    /// <summary>
    /// An Extended Implementation of Process
    /// </summary>
    public class ProcessEx : Process {
        /// <summary>
        /// The host paths are fixed, so scripts always run through these exact executables,
        /// whatever the search path is.
        /// </summary>
        private const string csPowerShellPath   = @"C:\Windows\System32\WindowsPowerShell\v1.0\powershell.exe";
        private const string csVbsPath          = @"C:\Windows\System32\cscript";
        private StreamWriter mStreamWriter;
        private StreamWriter mErrorStreamWriter;
        private MemoryStreamEx mMemoryStream;
        private MemoryStreamEx mErrorMemoryStream;
        private bool mRedirectStreams;
        private bool mDisposed;
        private readonly ManualResetEventSlim mOutputEnded = new ManualResetEventSlim();
        private readonly ManualResetEventSlim mErrorEnded = new ManualResetEventSlim();
        private StreamReader mErrorReader;
        private StreamReader mOutputReader;



        /// <summary>
        /// Check if the Object is disposed
        /// </summary>
        public bool IsDisposed {
            get { return mDisposed; }
            private set { mDisposed = value; }
        }

        /// <summary>
        /// Gets a stream used to read the error output of the application.
        /// </summary>
        /// <value-type name="System.IO.StreamReader" />
        /// <value>
        /// A <see cref="T:System.IO.StreamReader" /> that can be used to read the standard error stream of the application.
        /// </value>
        /// <PermissionSet>
        ///   <IPermission
        ///      class="System.Security.Permissions.FileIOPermission, mscorlib, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"
        ///      version="1"
        ///      Read="$greatestPriviledgeRequiredByUser" />
        ///   <IPermission
        ///      class="System.Security.Permissions.SecurityPermission, mscorlib, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"
        ///      version="1"
        ///      Flags="UnmanagedCode" />
        /// </PermissionSet>
        public StreamReader StandardErrorEx {
            get { return mErrorReader; }
            private set { mErrorReader = value; }
        }

        /// <summary>
        /// Gets a stream used to read the textual output of the application.
        /// </summary>
        /// <value-type name="System.IO.StreamReader" />
        /// <value>
        /// A <see cref="T:System.IO.StreamReader" /> that can be used to read the standard output stream of the application.
        /// </value>
        /// <PermissionSet>
        ///   <IPermission
        ///      class="System.Security.Permissions.FileIOPermission, mscorlib, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"
        ///      version="1"
        ///      Read="$greatestPriviledgeRequiredByUser" />
        ///   <IPermission
        ///      class="System.Security.Permissions.SecurityPermission, mscorlib, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"
        ///      version="1"
        ///      Flags="UnmanagedCode" />
        /// </PermissionSet>
        public StreamReader StandardOutputEx {
            get { return mOutputReader; }
            private set { mOutputReader = value; }
        }

        
        /// <summary>
        /// Specifies a set of values that are used when you start a process.
        /// </summary>
        /// <value-type name="System.Diagnostics.ProcessStartInfo" />
        /// <value>
        /// A <see cref="T:System.Diagnostics.ProcessStartInfo" /> that represents the data with which to start the process. 
        /// These arguments include the name of the executable file or document used to start the process.
        /// </value>
        public new ProcessStartInfo StartInfo {
            get { return base.StartInfo; }
            // The script rewrite runs every time StartInfo is assigned, and it changes the object
            // that was passed in. Assigning the same object again does not wrap it twice, because
            // after the first pass its FileName is the host executable, which is no longer seen as
            // a script.
            set {
                // Adjust the file name and arguments for script files
                GetStartInfoFlags( value );

                // Call the base set
                base.StartInfo = value;
            }
        }

        /// <summary>
        /// Starts a process resource by specifying the name of an application and a set of command-line 
        /// arguments, and associates the resource with a new <see cref="T:System.Diagnostics.Process" /> 
        /// component.
        /// </summary>
        /// <remarks>
        /// This method instructs the component to start a new process resource and associate it with the 
        /// component. If the component has already started a process resource, and the <see cref="P:System.Diagnostics.Process.HasExited" />
        /// property of the associated process is <see langword="false" />, the component does not start 
        /// a new process resource; instead it associates the running process resource with the component.
        ///
        /// <para><block subset="none" type="note">Do not use the arguments <c>(filePath, arguments)</c>
        /// to start console applications with input and output streams redirected, for example, to output 
        /// the standard output with the <see cref="P:System.Diagnostics.Process.StandardOutput" /> property 
        /// when the <see cref="P:System.Diagnostics.Process.UseShellExecute" /> property is <see langword="false" />.
        /// If you do that, no console window appears and the console application runs as if you had set <see cref="P:System.Diagnostics.Process.CreateNoWindow" />
        /// to <see langword="true" />.</block></para>
        ///
        /// </remarks>
        public new static ProcessEx Start(ProcessStartInfo pStartInfo) {
            // The instance is created before the argument check, so a null argument throws without
            // ever starting a process.
            var ret = new ProcessEx();

            if (pStartInfo == null)
                throw new ArgumentNullException("pStartInfo");

            ret.StartInfo = pStartInfo;
            // Null means the base Start reported that no new process resource was started. A
            // caller must check for null before using the result.
            if (!ret.Start()) return null;
            return ret;
        }
        


        /// <summary>
        /// Starts a process resource by specifying the name of an application and a set of command-line 
        /// arguments, and associates the resource with a new <see cref="T:System.Diagnostics.Process" /> 
        /// component. Optionally uses "SmartStreams" which allow streams to operate as long as the main process
        /// </summary>
        /// <remarks>
        /// This method instructs the component to start a new process resource and associate it with the 
        /// component. If the component has already started a process resource, and the <see cref="P:System.Diagnostics.Process.HasExited" />
        /// property of the associated process is <see langword="false" />, the component does not start 
        /// a new process resource; instead it associates the running process resource with the component.
        /// 
        /// <para><block subset="none" type="note">Do not use the arguments <c>(filePath, arguments)</c>
        /// to start console applications with input and output streams redirected, for example, to output 
        /// the standard output with the <see cref="P:System.Diagnostics.Process.StandardOutput" /> property 
        /// when the <see cref="P:System.Diagnostics.Process.UseShellExecute" /> property is <see langword="false" />.
        /// If you do that, no console window appears and the console application runs as if you had set <see cref="P:System.Diagnostics.Process.CreateNoWindow" />
        /// to <see langword="true" />.</block></para>
        ///
        /// </remarks>
        public static ProcessEx Start(ProcessStartInfo pStartInfo, bool pUseSmartStreams) {
            var ret = new ProcessEx();

            if (pStartInfo == null)
                throw new ArgumentNullException("pStartInfo");

            ret.StartInfo = pStartInfo;
            // Unlike the single-argument overload, this one passes the stream flag through, so the
            // rules of Start(bool) apply to it, including its exception.
            if (!ret.Start(pUseSmartStreams)) return null;
            return ret;
        }

        /// <summary>
        /// Starts a process resource by specifying the name of an application and a set of command-line 
        /// arguments, and associates the resource with a new <see cref="T:System.Diagnostics.Process" /> 
        /// component.
        /// </summary>
        /// <remarks>
        /// This method instructs the component to start a new process resource and associate it with the 
        /// component. If the component has already started a process resource, and the <see cref="P:System.Diagnostics.Process.HasExited" />
        /// property of the associated process is <see langword="false" />, the component does not start 
        /// a new process resource; instead it associates the running process resource with the component.
        ///
        /// <para><block subset="none" type="note">Do not use the arguments <c>(filePath, arguments)</c>
        /// to start console applications with input and output streams redirected, for example, to output 
        /// the standard output with the <see cref="P:System.Diagnostics.Process.StandardOutput" /> property 
        /// when the <see cref="P:System.Diagnostics.Process.UseShellExecute" /> property is <see langword="false" />.
        /// If you do that, no console window appears and the console application runs as if you had set <see cref="P:System.Diagnostics.Process.CreateNoWindow" />
        /// to <see langword="true" />.</block></para>
        /// </remarks>
        public new static ProcessEx Start(string pFileName) {
            // This goes through Start(ProcessStartInfo), so script files are rewritten here as
            // well.
            return ProcessEx.Start(new ProcessStartInfo(pFileName));
        }

        /// <summary>
        /// Starts a process resource by specifying the name of an application and a set of command-line 
        /// arguments, and associates the resource with a new <see cref="T:System.Diagnostics.Process" /> 
        /// component.
        /// </summary>
        /// <remarks>
        /// <para>This method instructs the component to start a new process resource and associate it with the 
        /// component. If the component has already started a process resource, and the <see cref="P:System.Diagnostics.Process.HasExited" />
        /// property of the associated process is <see langword="false" />, the component does not start 
        /// a new process resource; instead it associates the running process resource with the component.</para>
        /// 
        /// <para><block subset="none" type="note">Do not use the arguments <c>(filePath, arguments)</c>
        /// to start console applications with input and output streams redirected, for example, to output 
        /// the standard output with the <see cref="P:System.Diagnostics.Process.StandardOutput" /> property 
        /// when the <see cref="P:System.Diagnostics.Process.UseShellExecute" /> property is <see langword="false" />.
        /// If you do that, no console window appears and the console application runs as if you had set <see cref="P:System.Diagnostics.Process.CreateNoWindow" />
        /// to <see langword="true" />.</block></para>
        ///
        /// </remarks>
        public new static ProcessEx Start(string pFileName, string pArguments) {
            return ProcessEx.Start(new ProcessStartInfo(pFileName, pArguments));
        }

        /// <summary>
        /// Starts a process resource by specifying the name of an application and a set of command-line 
        /// arguments, and associates the resource with a new <see cref="T:System.Diagnostics.Process" /> 
        /// component.
        /// </summary>
        /// <remarks>
        /// This method instructs the component to start a new process resource and associate it with the 
        /// component. If the component has already started a process resource, and the <see cref="P:System.Diagnostics.Process.HasExited" />
        /// property of the associated process is <see langword="false" />, the component does not start 
        /// a new process resource; instead it associates the running process resource with the component.
        ///
        /// <para><block subset="none" type="note">Do not use the arguments <c>(filePath, arguments)</c>
        /// to start console applications with input and output streams redirected, for example, to output 
        /// the standard output with the <see cref="P:System.Diagnostics.Process.StandardOutput" /> property 
        /// when the <see cref="P:System.Diagnostics.Process.UseShellExecute" /> property is <see langword="false" />.
        /// If you do that, no console window appears and the console application runs as if you had set <see cref="P:System.Diagnostics.Process.CreateNoWindow" />
        /// to <see langword="true" />.</block></para>
        ///
        /// </remarks>
        public new static ProcessEx Start(string pFileName, string pUserName, System.Security.SecureString pPassword, string pDomain) {
            // Process refuses to start with a user name unless UseShellExecute is false, so it is
            // set here together with the credentials.
            return ProcessEx.Start(new ProcessStartInfo(pFileName) { UserName = pUserName, Password = pPassword, Domain = pDomain, UseShellExecute = false });
        }

        /// <summary>
        /// Starts a process resource by specifying the name of an application and a set of command-line 
        /// arguments, and associates the resource with a new <see cref="T:System.Diagnostics.Process" /> 
        /// component.
        /// </summary>
        /// <remarks>
        /// This method instructs the component to start a new process resource and associate it with the 
        /// component. If the component has already started a process resource, and the <see cref="P:System.Diagnostics.Process.HasExited" />
        /// property of the associated process is <see langword="false" />, the component does not start 
        /// a new process resource; instead it associates the running process resource with the component.
        ///
        /// <para><block subset="none" type="note">Do not use the arguments <c>(filePath, arguments)</c>
        /// to start console applications with input and output streams redirected, for example, to output 
        /// the standard output with the <see cref="P:System.Diagnostics.Process.StandardOutput" /> property 
        /// when the <see cref="P:System.Diagnostics.Process.UseShellExecute" /> property is <see langword="false" />.
        /// If you do that, no console window appears and the console application runs as if you had set <see cref="P:System.Diagnostics.Process.CreateNoWindow" />
        /// to <see langword="true" />.</block></para>
        ///
        /// </remarks>
        public new static ProcessEx Start(string pFileName, string pArguments, string pUserName, System.Security.SecureString pPassword, string pDomain) {
            // This is the same as the overload above, but with arguments; the arguments end up
            // after the script path when the file is a script.
            return ProcessEx.Start(new ProcessStartInfo(pFileName, pArguments) { UserName = pUserName, Password = pPassword, Domain = pDomain, UseShellExecute = false });
        }


        /// <summary>
        /// Starts (or reuses) the process resource that is specified by the <see cref="P:System.Diagnostics.Process.StartInfo" />
        /// property of this <see cref="T:System.Diagnostics.Process" /> component and associates it with
        /// the component.
        /// </summary>
        /// <returns>
        /// <see langword="true" /> if a process resource is started; <see langword="false" /> if no new process resource is started 
        /// (for example, if an existing process is reused).
        /// </returns>
        /// <exception cref="T:System.InvalidOperationException">
        /// No file name was specified in the component's <see cref="P:System.Diagnostics.Process.StartInfo" />.
        /// -or-
        /// Extended streams were requested while the shell is used to start the process, or while the standard
        /// output and standard error are not both redirected.
        /// </exception>
        /// <exception cref="T:System.Security.SecurityException">There was an error in opening the associated file.</exception>
        /// <exception cref="T:System.ObjectDisposedException">The process object has already been disposed.</exception>
        /// <exception cref="T:System.PlatformNotSupportedException">
        /// The operating system platform does not support the requested method.
        /// </exception>
        /// <exception cref="T:System.ComponentModel.Win32Exception">An error occurred when opening the associated file. - or -The sum of the length of the arguments and the length of the full path to the process exceeds 2080.</exception>
        /// <PermissionSet>
        ///   <IPermission
        ///      class="System.Security.Permissions.EnvironmentPermission, mscorlib, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"
        ///      version="1"
        ///      Unrestricted="true" />
        ///   <IPermission
        ///      class="System.Diagnostics.RegistryPermission, System.Security, Version=1.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"
        ///      version="1"
        ///      Unrestricted="true" />
        ///   <IPermission
        ///      class="System.Diagnostics.PerformanceCounterPermission, System, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"
        ///      version="1"
        ///      Unrestricted="true" />
        /// </PermissionSet>
        /// <remarks>
        /// This method instructs the component to start a new process resource and associate it with the 
        /// component. If the component has already started a process resource, and the <see cref="P:System.Diagnostics.Process.HasExited" />
        /// property of the associated process is <see langword="false" />, the component does not start 
        /// a new process resource; instead it associates the running process resource with the component.
        ///
        /// <para><block subset="none" type="note">Do not use the arguments <c>(filePath, arguments)</c>
        /// to start console applications with input and output streams redirected, for example, to output 
        /// the standard output with the <see cref="P:System.Diagnostics.Process.StandardOutput" /> property 
        /// when the <see cref="P:System.Diagnostics.Process.UseShellExecute" /> property is <see langword="false" />.
        /// If you do that, no console window appears and the console application runs as if you had set <see cref="P:System.Diagnostics.Process.CreateNoWindow" />
        /// to <see langword="true" />.</block></para>
        ///
        /// </remarks>
        public bool Start(bool pUseExtendedStreams) {
            // Extended streams rely on BeginOutputReadLine and BeginErrorReadLine, which the base
            // Process accepts only when the shell is not used and both output and error are
            // redirected. Checking here throws before anything is launched, instead of after the
            // child is already running.
            if (pUseExtendedStreams && StartInfo.UseShellExecute || (pUseExtendedStreams && (!StartInfo.RedirectStandardOutput || !StartInfo.RedirectStandardError)))
                throw new InvalidOperationException(Jam.Properties.Resources.ProcessEx_Start_Error_ShellExecuteCannotUseExtendedStreams);
            // A process started under other credentials needs access to the caller's window
            // station and desktop. Those rights are granted before the start, and this step is
            // skipped when running as a service.
            if (!String.IsNullOrEmpty(StartInfo.UserName) && !BrineFen.IsService) {
                // The current process cannot start another process as a different user 
                // until it has extended the window station DACLs for that user
                ExtendAccessRights();
            }

            // Start the process
            var isStarted = base.Start();
            // When extended streams are not requested, or nothing was started, the base result is
            // returned as it is. StandardOutputEx and StandardErrorEx then stay null.
            if (!pUseExtendedStreams || !isStarted) {
                return isStarted;
            }
            // Create our memory steam and redirect it to our stream
            this.mErrorMemoryStream = new MemoryStreamEx(10485760);
            this.mMemoryStream = new MemoryStreamEx(10485760);

            // AutoFlush keeps the memory stream up to date line by line, so nothing is left
            // sitting in the writer's buffer when the readers start.
            this.mErrorStreamWriter = new StreamWriter((Stream)this.mErrorMemoryStream)
            {
                AutoFlush = true
            };
            this.mStreamWriter = new StreamWriter((Stream)this.mMemoryStream)
            {
                AutoFlush = true
            };

            // Each reader shares its memory stream with the matching writer, so they share one
            // position. The readers see the written data only once the end of each stream has moved
            // that position back to the start (see the DataReceived handlers).
            this.StandardErrorEx = new StreamReader((Stream)this.mErrorMemoryStream);
            this.StandardOutputEx = new StreamReader((Stream)this.mMemoryStream);

            // The handlers are attached before the asynchronous reads begin, so every line that is
            // delivered already has a handler waiting for it.
            this.ErrorDataReceived += new DataReceivedEventHandler(this.Process_ErrorDataReceived);
            this.OutputDataReceived += new DataReceivedEventHandler(this.Process_OutputDataReceived);
            this.Exited += new EventHandler(this.Process_Exited);
            // Exited is raised only with EnableRaisingEvents; set after subscribing, so an early exit
            // is not missed.
            this.EnableRaisingEvents = true;

            // Asynchronous reading needs a started process with redirected streams, so it can only
            // begin after base.Start has succeeded.
            this.BeginOutputReadLine();
            this.BeginErrorReadLine();

            this.mRedirectStreams = true;

            return isStarted;
        }

        /// <summary>
        /// Figures out the best way to run a file regardless
        /// of whether it will be an argument to something else
        /// or it's in it's own right.
        /// </summary>
        /// <param name="pStartInfo">
        /// The start info object which will be used to launch
        /// the process. It is altered in place.
        /// </param>
        private static void GetStartInfoFlags(ProcessStartInfo pStartInfo) {
            // Surrounding quotes are removed so that the script check sees the bare path and the
            // path is not quoted twice when it is wrapped again below. For example, "\"C:\a
            // b.ps1\"" becomes C:\a b.ps1, which then goes into the arguments as -File "C:\a
            // b.ps1".
            var startPath = pStartInfo.FileName.Trim('"');
            var argList = pStartInfo.Arguments;

            // Only PowerShell and VBScript files are rewritten; any other file name and its
            // arguments pass through unchanged. The original arguments are appended after the
            // script path. When they are empty, this leaves a trailing space, for example:
            // -NoProfile -ExecutionPolicy ByPass -File "C:\x.ps1" followed by a space.
            if (Files.IsPowerShellScript(startPath)) {
                //
                // powershell.exe -NoProfile -ExecutionPolicy ByPass
                //		-File FilePath
                //

                // There are no special arguments for this excluding # of threads
                // So we just basically need to reset the File/Arguments properties.
                pStartInfo.Arguments = String.Format(
                        CultureInfo.InvariantCulture, "-NoProfile -ExecutionPolicy ByPass -File \"{0}\" {1}",
                        startPath, argList);
                // The script becomes an argument, and the PowerShell host becomes the executable
                // that is actually started.
                pStartInfo.FileName = csPowerShellPath;


            } else if (Files.IsVisualBasicScript(startPath)) {
                //
                // cscript.exe [Options] FilePath [Arguments]
                //

                // There are no special arguments for this excluding # of threads
                // So we just basically need to reset the File/Arguments properties.
                pStartInfo.Arguments = String.Format(
                        CultureInfo.InvariantCulture, "\"{0}\" {1}",
                        startPath, argList);
                // Here cscript becomes the executable, and the quoted script path becomes its
                // first argument.
                pStartInfo.FileName = csVbsPath;

            }

        }

        /// <summary>
        /// Applies extended permission on a window station object
        /// </summary>
        /// <remarks>
        /// ExtendAccessRights
        /// -- This handles applying the right ACL's to get 
        /// -- an interactive user additional acess to the 
        /// -- Window Station needed to run a process as a 
        /// -- different user.  This appears to request
        /// -- a greater priviledge than it needs, but this is
        /// -- not a bug.  This basically grants the minimum amount
        /// -- of rights the target process would need to function
        /// -- properly.
        /// </remarks>
        /// <exception cref="Jam.Utils.ImpersonationException">
        /// If this is not run as a user.  This is required
        /// to function properly.
        /// </exception>
        private void ExtendAccessRights() {
            // Check if we are running as Local System
            if ((new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null)).Equals(WindowsIdentity.GetCurrent().User))
                throw new Jam.Utils.ImpersonationException(Jam.Properties.Resources.ProcessEx_ExtendAccessRights_Error_LocalSystemCannotImpersonate);

            // Access is granted on the window station first and then on the desktop. The new
            // user's process needs both of them in order to open its window.
            using (var windowStationSecurity = new WindowStationSecurity(SecurityHelper.GetProcessWindowStation(), AccessControlSections.Access))
            {
                // The allow entry names the same domain and user that will be used to start the
                // process. If StartInfo.Domain is empty, the name is resolved from the user name
                // alone.
                windowStationSecurity.AddAccessRule(
                    this.StartInfo.Domain,
                    this.StartInfo.UserName,
                    WindowStationAccessRights.AllAccess,
                    AccessControlType.Allow
                );

                // The new entry is only written to the object when changes are accepted. Without
                // this call, the rule added above has no effect.
                windowStationSecurity.AcceptChanges();
            }


            // The desktop that is changed is the one belonging to the calling thread, so the child
            // gets rights on the desktop that this thread is using.
            using (var desktopSecurity = new DesktopSecurity(SecurityHelper.GetThreadDesktop(SecurityHelper.GetCurrentThreadId()), AccessControlSections.Access))
            {
                // The desktop rule mirrors the window station rule, using the same identity and
                // full access.
                desktopSecurity.AddAccessRule(
                    this.StartInfo.Domain,
                    this.StartInfo.UserName,
                    DesktopAccessRights.AllAccess,
                    AccessControlType.Allow
                );

                desktopSecurity.AcceptChanges();
            }
        }

        /// <summary>
        /// Write to the std output redirected memory stream
        /// </summary>
        private void Process_OutputDataReceived( object pSender, DataReceivedEventArgs pDataReceived ) {
            // If no writer has been set, extended streams were never set up, so incoming lines are
            // dropped.
            if( this.mStreamWriter == null )
                return;

            try {
                // Data is null once the stream has ended. Writing null adds only a line break, so
                // the captured text ends with an empty line.
                this.mStreamWriter.WriteLine( pDataReceived.Data );
                if( pDataReceived.Data == null ) {
                    // Rewound at the end of the stream, which WaitForExit() waits for; Exited may
                    // come later, on another thread.
                    this.mMemoryStream.Seek( 0, SeekOrigin.Begin );
                    this.mOutputEnded.Set();
                }
            } catch( OutOfMemoryException ) {
                // Ignored
            } catch( ObjectDisposedException ) {
                // Process was disposed
            } catch( NullReferenceException ) {
                // Event was called after Process dispose
            }
        }

        /// <summary>
        /// Write to the error output redirected memory stream
        /// </summary>
        private void Process_ErrorDataReceived( object pSender, DataReceivedEventArgs pDataReceived ) {
            // This check mirrors the output handler: when no error writer exists, error lines are
            // dropped.
            if( this.mErrorStreamWriter == null )
                return;

            try {
                // AutoFlush on the writer makes each line reach the memory stream as soon as it is
                // written.
                this.mErrorStreamWriter.WriteLine( pDataReceived.Data );
                if( pDataReceived.Data == null ) {
                    this.mErrorMemoryStream.Seek( 0, SeekOrigin.Begin );
                    this.mErrorEnded.Set();
                }
            } catch( OutOfMemoryException ) {
                // Ignored
            } catch( ObjectDisposedException ) {
                // Process was disposed
            } catch( NullReferenceException ) {
                // Event was called after Process dispose
            }
        }

        /// <summary>
        /// When the Process has exited, waits until both streams have ended and are rewound
        /// </summary>
        private void Process_Exited( object pSender, EventArgs pArgs ) {
            // Exited can come before the last redirected lines are written: wait (up to five
            // seconds) for the end of both streams, where each stream is rewound so that reading
            // starts from the first captured line; later Exited handlers then see both rewound.
            this.mOutputEnded.Wait( 5000 );
            this.mErrorEnded.Wait( 5000 );
        }
    }


}
