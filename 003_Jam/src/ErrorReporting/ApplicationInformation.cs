using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Jam.ErrorReporting;
using Jam.ExtensionMethods;

namespace Jam.ErrorReporting
{
    /// <summary>
    /// Describes the general information of an application
    /// </summary>
    public class ApplicationInformation
    {
        /// <summary>
        /// Holds the product edition as text; the constructor fills it from the core object's
        /// product type.
        /// </summary>
        private string productType;
        #region private fields
        private string applicationName;
        private string applicationVersion;
        private string commandlineArguments;
        private string kernelVersion;
        private long physicalMemoryUsage;
        private long privateMemoryUsage;
        private DateTime startTime;
        private long virtualMemoryUsage;
        #endregion

        /// <summary>
        /// Default constructor
        /// </summary>
        public ApplicationInformation()
        {
        }

        /// <summary>
        /// Constructor which fills the information class with the data of the specified process and additional information.
        /// </summary>
        /// <param name="pProcess">Process which shall contain the error</param>
        /// <param name="pAdditionalInformation">Additional information about the environment</param>
        public ApplicationInformation(Process pProcess, IDictionary<string, string> pAdditionalInformation)
        {
            if (pProcess == null)
            {
                throw new ArgumentNullException(nameof(pProcess));
            }

            if (pAdditionalInformation == null)
            {
                throw new ArgumentNullException(nameof(pAdditionalInformation));
            }

            StartTime = pProcess.StartTime;
            PhysicalMemoryUsage = pProcess.WorkingSet64;
            PrivateMemoryUsage = pProcess.PrivateMemorySize64;
            VirtualMemoryUsage = pProcess.VirtualMemorySize64;
            // This is the command line of the current process, not of pProcess. The two match only
            // when the passed process is the running one.
            CommandlineArguments = Environment.CommandLine;
            // Versions are stored as strings so the class serializes to XML without depending on
            // the version types.
            ApplicationVersion = ErrorReport.VersionOfApplication.ToString();
            KernelVersion = ErrorReport.VersionOfKernel.ToString();
            ProductType = BrineFen.CoreObject.ProductType.ToString();
            ApplicationName = BrineFen.CoreObject.Product;
            // Each dictionary entry is copied into a serializable pair, because the XML serializer
            // cannot write dictionaries. Duplicate keys cannot arise here, since the source
            // dictionary already forbids them.
            AdditionalInformation.AddRange(pAdditionalInformation.Select(e => new SerializableKeyValuePair<string, string>(e.Key, e.Value)));
        }

        /// <summary>
        /// List of additional environment information
        /// </summary>
        [XmlArrayItem("AdditionalInformation")]
        public List<SerializableKeyValuePair<string, string>> AdditionalInformation { get; } = new List<SerializableKeyValuePair<string, string>>();

        /// <summary>
        /// Name of affected application
        /// </summary>
        public string ApplicationName
        {
            get { return applicationName; }
            set { applicationName = value; }
        }

        /// <summary>
        /// Version of affected application
        /// </summary>
        public string ApplicationVersion
        {
            get { return applicationVersion; }
            set { applicationVersion = value; }
        }

        /// <summary>
        /// Commandline arguments passed to affected application.
        /// </summary>
        public string CommandlineArguments
        {
            get { return commandlineArguments; }
            set { commandlineArguments = value; }
        }

        /// <summary>
        /// Kernel version
        /// </summary>
        public string KernelVersion
        {
            get { return kernelVersion; }
            set { kernelVersion = value; }
        }

        /// <summary>
        /// Physical memory usage in Bytes
        /// </summary>
        public long PhysicalMemoryUsage
        {
            get { return physicalMemoryUsage; }
            set { physicalMemoryUsage = value; }
        }

        /// <summary>
        /// Physical memory usage in MByte
        /// </summary>
        [XmlIgnore]
        public double PhysicalMemoryUsageInMb
        {
            // Dividing by 1024 twice turns bytes into MB; 52,428,800 bytes gives 50.0. The float
            // arithmetic can lose precision on very large byte counts before the result widens to
            // double.
            get { return (PhysicalMemoryUsage / 1024f / 1024f); }
        }

        /// <summary>
        /// Private memory usage in Bytes
        /// </summary>
        public long PrivateMemoryUsage
        {
            get { return privateMemoryUsage; }
            set { privateMemoryUsage = value; }
        }

        /// <summary>
        /// Private memory usage in MByte
        /// </summary>
        [XmlIgnore]
        public double PrivateMemoryUsageInMb
        {
            get { return (PrivateMemoryUsage / 1024f / 1024f); }
        }

        /// <summary>
        /// Product subversion
        /// </summary>
        public string ProductType
        {
            get
            {
                return productType;
            }
            set
            {
                productType = value;
            }
        }

        /// <summary>
        /// Start time of affected application
        /// </summary>
        public DateTime StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }

        /// <summary>
        /// Virtual memory usage in Bytes
        /// </summary>
        public long VirtualMemoryUsage
        {
            get { return virtualMemoryUsage; }
            set { virtualMemoryUsage = value; }
        }

        /// <summary>
        /// Virtual memory usage in MByte
        /// </summary>
        [XmlIgnore]
        public double VirtualMemoryUsageInMb
        {
            get { return (VirtualMemoryUsage / 1024f / 1024f); }
        }

        /// <summary>
        /// Text representation of application information
        /// </summary>
        /// <returns>Text containing the application information</returns>
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.AppendLine("{0, -30}: {1}".FormatString("StartTime", StartTime));
            // This line reads the live core object rather than the ProductType property. A
            // deserialized instance therefore prints the current product type, not the stored one.
            builder.AppendLine("{0, -30}: {1}".FormatString("ProductType", BrineFen.CoreObject.ProductType.ToString()));
            // The kernel version is shown next to the application version only when it is set. A
            // deserialized instance without that element still prints a clean line.
            if (KernelVersion != null)
            {
                builder.AppendLine("{0, -30}: {1} ({2}: {3})".FormatString("AppVersion", ApplicationVersion, "KernelVersion", KernelVersion));
            }
            else
            {
                builder.AppendLine("{0, -30}: {1}".FormatString("AppVersion", ApplicationVersion));
            }

            // Prints MB with thousands separators and two decimals, e.g. 1234.5 becomes
            // "1,234.50". The separator follows the current culture.
            builder.AppendLine("{0, -30}: {1:#,##0.00}".FormatString("PrivateMemoryUsage", PrivateMemoryUsageInMb));
            builder.AppendLine("{0, -30}: {1:#,##0.00}".FormatString("PhysicalMemoryUsage", PhysicalMemoryUsageInMb));
            builder.AppendLine("{0, -30}: {1:#,##0.00}".FormatString("VirtualMemoryUsage", VirtualMemoryUsageInMb));
            builder.AppendLine("{0, -30}: {1}".FormatString("CommandlineArguments", CommandlineArguments));

            // The trailing blank line is added only when there are extra facts, so an empty list
            // leaves the output unchanged.
            if (AdditionalInformation.Any())
            {
                foreach (var aInfo in AdditionalInformation)
                {
                    // Dots are appended to the key so short keys get a leader line across the
                    // 30-character column.
                    builder.AppendLine("{0, -30}: {1}".FormatString(aInfo.Key + " ..................", aInfo.Value));
                }

                builder.AppendLine();
            }

            return builder.ToString();
        }
    }
}
