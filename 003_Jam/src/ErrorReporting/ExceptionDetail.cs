using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using Jam.Diagnostics;
using Jam.ExtensionMethods;
using Jam.IO;
using Jam.Reflection;
using Jam.Utils;

namespace Jam.ErrorReporting
{
    /// <summary>
    /// Provides a base class for storing and serializing information about exceptions.
    /// </summary>
    public class ExceptionDetail
    {
        /// <summary>
        /// Every report gets a fresh ReportId, and it names both files written for the report:
        /// ErrorReport_{id}.xml from SaveReport and ErrorReport_{id}.jpg from ScreenshotPath. For
        /// example, id "abc" pairs ErrorReport_abc.xml with ErrorReport_abc.jpg.
        /// </summary>
        private ApplicationInformation appInfo;
        private ExceptionInformation exceptionInfo;
        private readonly Collection<AssemblyInformation> loadedAssemblies;
        private OSInformation osInfo;
        private string reportId;
        private Bitmap screenshot;
        private string userDescription;
        private string userEmail;
        private readonly Collection<Win32ModuleInformation> win32Modules;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExceptionDetail" /> class.
        /// </summary>
        public ExceptionDetail()
        {
            // The collections are created here because they have no setters. XmlSerializer fills
            // get-only collections by adding to the existing instance, so they must not be null
            // when a report is loaded.
            loadedAssemblies = new Collection<AssemblyInformation>();
            win32Modules = new Collection<Win32ModuleInformation>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExceptionDetail" /> class.
        /// </summary>
        /// <param name="pExceptionObject">The exception object.</param>
        /// <param name="pEventArgs">The <see cref="UnhandledExceptionEventArgs" /> instance containing the event data.</param>
        /// <param name="pAdditionalInformation">The additional information.</param>
        public ExceptionDetail(object pExceptionObject, UnhandledExceptionEventArgs pEventArgs,
            IDictionary<string, string> pAdditionalInformation)
        {
            if (pExceptionObject == null)
            {
                throw new ArgumentNullException("pExceptionObject");
            }

            if (pEventArgs == null)
            {
                throw new ArgumentNullException("pEventArgs");
            }

            if (pAdditionalInformation == null)
            {
                throw new ArgumentNullException("pAdditionalInformation");
            }

            ReportId = Guid.NewGuid().ToString();
            // The same process object supplies both the application details and the native module
            // list below.
            Process current = Process.GetCurrentProcess();
            AppInfo = new ApplicationInformation(current, pAdditionalInformation);
            OSInfo = new OSInformation(pEventArgs);
            ExceptionInfo = new ExceptionInformation(pExceptionObject);
            loadedAssemblies = new Collection<AssemblyInformation>();
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            for (int i = 0; i < assemblies.Length; i++)
            {
                Assembly a = assemblies[i];
                // Dynamic assemblies are skipped because reading Location on them throws
                // NotSupportedException.
                if (!a.IsDynamic)
                {
                    // Assemblies loaded from a byte array have an empty Location and are left out
                    // of the list.
                    if (!string.IsNullOrEmpty(a.Location))
                    {
                        LoadedAssemblies.Add(new AssemblyInformation(a.Location));
                    }
                }
            }

            win32Modules = new Collection<Win32ModuleInformation>();
            foreach (ProcessModule mod in current.Modules)
            {
                Win32Modules.Add(new Win32ModuleInformation(mod.FileName));
            }

            // Only a Win32Exception escaping the capture is dropped here, so the report is still
            // built without an image.
            if (ErrorReport.TakesScreenshot)
            {
                try
                {
                    TakeScreenshot();
                }
                catch (Win32Exception)
                {
                    // Catch P/Invoke errors from  the screenshot
                }
            }
        }

        /// <summary>
        /// Returns application information about the application related to the
        /// exception.
        /// </summary>
        public ApplicationInformation AppInfo
        {
            get => appInfo;
            set => appInfo = value;
        }

        /// <summary>
        /// Returns specific information about the exception that occurred.
        /// </summary>
        public ExceptionInformation ExceptionInfo
        {
            get => exceptionInfo;
            set => exceptionInfo = value;
        }

        /// <summary>
        /// Returns a collection of managed assemblies that has been loaded into the process.
        /// </summary>
        public Collection<AssemblyInformation> LoadedAssemblies => loadedAssemblies;

        /// <summary>
        /// Returns information about the operating system.
        /// </summary>
        public OSInformation OSInfo
        {
            get => osInfo;
            set => osInfo = value;
        }

        /// <summary>
        /// Returns a unique identifier for the error report.
        /// </summary>
        public string ReportId
        {
            get => reportId;
            set => reportId = value;
        }

        /// <summary>
        /// Returns a screenshot of the applications screen at the time of the error.
        /// </summary>
        [XmlIgnore]
        public Bitmap Screenshot
        {
            get => screenshot;
            set => screenshot = value;
        }

        /// <summary>
        /// Returns the path to the screenshot.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [XmlElement("Screenshot")]
        public string ScreenshotPath
        {
            get
            {
                // Reading this property has side effects. It creates the report folder and writes
                // the JPEG to disk each time it is read, and XmlSerializer reads it during
                // SaveReport. Returning null leaves the element out of the XML.
                if (Screenshot != null)
                {
                    if (!Directory.Exists(ErrorReport.ErrorReportFolder))
                    {
                        Directory.CreateDirectory(ErrorReport.ErrorReportFolder);
                    }

                    string filePath = Path.Combine(ErrorReport.ErrorReportFolder,
                        "ErrorReport_{0}.jpg".FormatString(ReportId));
                    Screenshot.Save(filePath, ImageFormat.Jpeg);
                    return filePath;
                }

                return null;
            }

            set
            {
                if (value != null)
                {
                    // A path to a file that no longer exists is ignored, which leaves Screenshot
                    // null after loading.
                    if (File.Exists(value))
                    {
                        using (Stream fileStream = File.Open(value, FileMode.Open))
                        {
                            Image file = Image.FromStream(fileStream);
                            // The image is copied into a new Bitmap before the stream closes. An
                            // Image from Image.FromStream needs its stream open for as long as the
                            // image is used.
                            Screenshot = new Bitmap(file);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a response from the user describing the error.
        /// </summary>
        public string UserDescription
        {
            get => userDescription;
            set => userDescription = value;
        }

        /// <summary>
        /// The user's email address
        /// </summary>
        public string UserEmail
        {
            get => userEmail;
            set => userEmail = value;
        }

        /// <summary>
        /// Returns a collection of win32 modules loaded into the process.
        /// </summary>
        public Collection<Win32ModuleInformation> Win32Modules => win32Modules;

        /// <summary>
        /// Loads all of the stored error reports from the path specified by
        /// <see cref="ErrorReport.ErrorReportFolder" />.
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<ExceptionDetail> LoadReports()
        {
            // Directory.GetFiles throws DirectoryNotFoundException when the folder does not exist.
            // Every .xml file in the folder is treated as a report, and the order follows
            // GetFiles, which is not sorted.
            string[] reportPath = Directory.GetFiles(ErrorReport.ErrorReportFolder, "*.xml");
            Collection<ExceptionDetail> reports = new Collection<ExceptionDetail>();
            foreach (string t in reportPath)
            {
                string xml = Files.ReadFromTxtFile(t);
                reports.Add(ReflectionUtils.DeserializeFromXML<ExceptionDetail>(xml));
            }

            return reports;
        }

        /// <summary>
        /// Saves an error report to the <see cref="ErrorReport.ErrorReportFolder" />.
        /// </summary>
        public void SaveReport()
        {
            // Serializing reads ScreenshotPath, so the screenshot JPEG is written during this
            // call.
            string xml = ReflectionUtils.SerializeAsXML(this);
            string filePath = Path.Combine(ErrorReport.ErrorReportFolder, "ErrorReport_{0}.xml".FormatString(ReportId));
            Files.SaveToTxtFile(xml, filePath);
        }

        /// <summary>
        /// Returns a <see langword="string" /> that represents the information represented
        /// by this instance.
        /// </summary>
        /// <returns>
        /// A <see langword="string" /> that represents the information represented
        /// by this instance.
        /// </returns>
        public override string ToString()
        {
            // Sections print in a fixed order: application, OS, user description (only when not
            // empty), exception, assemblies, modules. A null section appends nothing.
            StringBuilder builder = new StringBuilder();
            builder.Append(AppInfo);
            builder.AppendLine();
            builder.Append(OSInfo);
            builder.AppendLine();
            if (!string.IsNullOrEmpty(UserDescription))
            {
                builder.AppendLine("User Description:");
                builder.AppendLine(UserDescription);
                builder.AppendLine();
            }

            builder.Append(ExceptionInfo);
            builder.AppendLine();
            AppendLoadedAssemblies(builder);
            builder.AppendLine();
            AppendWin32Modules(builder);
            builder.AppendLine();
            return builder.ToString();
        }

        private void AppendLoadedAssemblies(StringBuilder builder)
        {
            builder.AppendLine("Loaded .NET Assemblies");
            // The entries are sorted, so the listing does not follow the order in which modules
            // were loaded.
            StringCollectionEx assemblies = new StringCollectionEx
            {
                TrimLines = false,
                Sorted = true
            };
            foreach (AssemblyInformation info in LoadedAssemblies)
            {
                assemblies.Add(info.ToString());
            }

            builder.AppendLine(assemblies.ToString());
        }

        private void AppendWin32Modules(StringBuilder builder)
        {
            builder.AppendLine("Loaded Win32 Modules");
            StringCollectionEx modules = new StringCollectionEx
            {
                TrimLines = false,
                Sorted = true
            };
            foreach (Win32ModuleInformation info in Win32Modules)
            {
                modules.Add(info.ToString());
            }

            builder.AppendLine(modules.ToString());
        }

        /// <summary>
        /// Only the display containing point (0,0) is captured, which is the primary screen. Other
        /// monitors are not included.
        /// </summary>
        private void TakeScreenshot()
        {
            try
            {
                Rectangle ssz = Screen.GetBounds(Point.Empty);
                // Screenshot is assigned before the copy. If CopyFromScreen throws, it keeps a
                // blank bitmap of the screen's size.
                Screenshot = new Bitmap(ssz.Width, ssz.Height);
                using (Graphics ss = Graphics.FromImage(Screenshot))
                {
                    ss.CopyFromScreen(Point.Empty, Point.Empty, ssz.Size);
                }
            }
            catch (Exception e)
            {
                // A failure to write the event log is swallowed, unless a debugger is attached. In
                // that case the logging exception, not e, leaves this method.
                try
                {
                    string msg = "Unable to take screenshot. " + e;
                    SimpleWindowsEventLog.Write(msg, EventLogEntryType.Error);
                }
                catch
                {
                    if (Debugger.IsAttached)
                    {
                        throw;
                    }
                }
            }
        }
    }
}
