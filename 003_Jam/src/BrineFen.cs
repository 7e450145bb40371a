using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Media;
using Jam.ExtensionMethods;
using Jam.License;
using Jam.ResourceUtils;
using Jam.Forms;
using Jam.Win32Wrapper;
using System.Diagnostics;
using System.IO;
using Jam.Diagnostics.Logging.WindowsEventLog;
using Jam.ErrorReporting;
using Jam.Text;
using Jam.TemplateEngine;

namespace Jam
{
	public static class BrineFen
	{
		#region Private fields

		/// <summary>
		/// Created on first read of CoreObject; assigning null makes the next read create a fresh
		/// default object.
		/// </summary>
		private static BrineFenObject _coreObject;
		private static bool _initialized;
		private static bool _isService;

		#endregion

		#region Public properties

		/// <summary>
		/// This object can be used to set specific preferences regarding
		/// the core functionality of the kernel.
		/// </summary>
		public static BrineFenObject CoreObject {
			get {
				if (_coreObject == null) {
					_coreObject = new BrineFenObject();
				}
				return _coreObject;
			}
			set
			{
				_coreObject = value;
			}
		}

		public static bool IsService {
			get { return _isService; }
			set { _isService = value; }
		}

		#endregion

		/// <summary>
		/// Initializes the sending of error reports.
		/// </summary>
		/// <remarks>See http://msdn.microsoft.com/en-us/library/t02044aa.aspx .</remarks>
		[Obsolete("Use Jam.ErrorReporting.ErrorReport instead. 11.08.2016")]
		public static void InitSendErrorReport()
		{
			// Application and kernel version both come from the same CoreObject.Version.
			ErrorReport.ApplicationName = CoreObject.Product;
			ErrorReport.VersionOfApplication = CoreObject.Version;
			ErrorReport.VersionOfKernel = CoreObject.Version;
		}

		/// <summary>
		/// Initializes the kernel.
		/// </summary>
		/// <param name="pIsOldBugReportingUsed"><value>True</value>, if the application should
		/// handle unhandled exceptions based on the old bug reporting scheme; otherwise <value>False</value>.</param>
		/// <remarks>
		/// <para>This method must be called when the application is started.</para>
		/// </remarks>
		public static void Initialize(bool pIsOldBugReportingUsed)
		{
			// A second call always throws.
			if (_initialized)
				throw new InvalidOperationException(ResourceStrings.GetString(22755));

			// With old bug reporting enabled, this setup runs first, before language and resource
			// setup.
			if (pIsOldBugReportingUsed) {
				InitExceptionHandling();
			}
			InitUILanguages();

			InitResourceProviders();

			// Set only after every step has finished, so a call that throws part-way leaves the
			// flag false and a later call repeats all steps.
			_initialized = true;
		}

		/// <summary>
		/// Initializes the kernel.
		/// </summary>
		/// <remarks>
		/// <para>This method must be called when the application is started.</para>
		/// </remarks>
		public static void Initialize()
		{
			Initialize(false);
		}

		/// <summary>
		/// Sets the thread UI culture to the current language.
		/// </summary>
		/// <remarks>On Windows 7 / Windows Server 2008 R2 and newer this method also calls the Windows API
		/// function SetProcessPreferredUILanguages.</remarks>
		private static void InitUILanguages()
		{
			// Language setup applies only when the process main module's company name matches
			// exactly (ordinal); otherwise, or when it has none, the UI culture is left unchanged.
			if (!string.Equals(Process.GetCurrentProcess().MainModule.FileVersionInfo.CompanyName, ResourceStrings.GetString(22710), StringComparison.Ordinal))
				return;

			string directory = Assembly.GetExecutingAssembly().Location;
			// Location is empty for an assembly loaded from bytes, so the path is rebuilt from the
			// CodeBase URI instead.
			if (directory.IsNullOrEmpty())
			{
				directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase);
				directory = new Uri(directory).AbsolutePath;
				// AbsolutePath keeps percent escapes such as %20, so they are decoded back to
				// plain characters.
				directory = Uri.UnescapeDataString(directory);
			}
			string languageFilePath = Path.Combine(Path.GetDirectoryName(directory), ResourceStrings.GetString(22715));
			if (Directory.Exists(languageFilePath))
			{
				// The language is switched only when the folder holds at least one matching file;
				// an empty or missing folder falls through to the default language below.
				if (Directory.GetFiles(languageFilePath, ResourceStrings.GetString(22694)).Length > 0)
				{
					Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfoByIetfLanguageTag(ResourceStrings.GetString(22715));
					// Setting the default as well makes threads created later start with the same
					// UI culture.
					CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.GetCultureInfoByIetfLanguageTag(ResourceStrings.GetString(22715));

					if (Environment.OSVersion.IsWindows7WindowsServer2008R2OrNewer())
					{
						Kernel32Wrapper.SetProcessPreferredUILanguages(new[] { ResourceStrings.GetString(22688) });
					}
					// Returns so that the default-language block below does not overwrite this
					// choice.
					return;
				}
			}

			// Fallback used when no language folder with matching files exists.
			Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfoByIetfLanguageTag(ResourceStrings.GetString(22702));
			CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.GetCultureInfoByIetfLanguageTag(ResourceStrings.GetString(22702));

			if (Environment.OSVersion.IsWindows7WindowsServer2008R2OrNewer())
			{
				Kernel32Wrapper.SetProcessPreferredUILanguages(new[] { ResourceStrings.GetString(22697) });
			}
		}

		/// <summary>
		/// Initializes the exception handling of the kernel.
		/// </summary>
		[Obsolete("Use Jam.ErrorReporting.ErrorReport instead. 11.08.2016")]
		private static void InitExceptionHandling()
		{
			// Services never register these handlers, so IsService must be set before
			// Initialize(true) is called.
			if (IsService)
				return;

			InitSendErrorReport();
			ErrorReport.RegisterExceptionHandlers(CoreObject.ProductMailAddress);
		}

		private static void InitResourceProviders()
		{
			// All three mappings go into the shared default provider instance.
			ResourceProvider provider = ResourceProvider.DefaultInstance;

			provider.Register(new ITypeResourceAccessor[] { new TimeTemplateObjectResourceMapping() });
			provider.Register(new ITypeResourceAccessor[] { new TimeUnitResourceMapping() });
			provider.Register(new ITypeResourceAccessor[] { new EventLogLevelResourceMapping() });
		}
	}

	/// <summary>
	/// The BrineFenObject identifies the scope of the kernel.
	/// </summary>
	/// <remarks>Use the BrineFen.CoreObject to set specific preferences regarding the scope of the kernel.</remarks>
	[ComVisible(true)]
	public class BrineFenObject
	{
		public BrineFenObject()
		{
		}

		#region Private fields

		private ProductType? _productType;
		private Version _version;
		private int _articleGroupId;
		private int _articleNumber;
		private string _edition;
		private string _extendedVersionInfo;
		private ImageSource _image;
		private string _product;
		private string _productVarName;

		#endregion

		/// <summary>
		/// Returns the copyright notice.
		/// </summary>
		public static string Copyright
		{
			// Uses the year at the moment of reading, so the notice follows the system clock.
			get { return string.Format(CultureInfo.CurrentCulture, Properties.Resources.Copyright, DateTime.Now.Year); }
		}

		/// <summary>
		/// Gets the homepage for the current product.
		/// </summary>
		/// <remarks>This property can be used for the About dialog.</remarks>
		public static string Homepage
		{
			get { return string.Format(CultureInfo.CurrentCulture, ResourceStrings.GetString(22679), Properties.Resources.DomainSuffix); }
		}

        public string Ordering {
            // ArticleNumber and ArticleGroupId are 0 until assigned, and 0 is then formatted into
            // the address.
            get { return string.Format(CultureInfo.CurrentCulture, ResourceStrings.GetString(22900), ArticleNumber, ArticleGroupId, Properties.Resources.TwoLetterIsoCode); }
        }

		/// <summary>
		/// Returns the address for support requirements of the current product.
		/// </summary>
		/// <remarks>This property can be used for the About dialog.</remarks>
		public static string SupportAddress
		{
			get { return string.Format(CultureInfo.CurrentCulture, ResourceStrings.GetString(22826), Properties.Resources.DomainSuffix); }
		}

		/// <summary>
		/// Gets or sets the article group id used for the order of a product.
		/// </summary>
		/// <value>Any acceptable integer, which is interpreted as the group id.</value>
		public int ArticleGroupId
		{
			get { return _articleGroupId; }
			set { _articleGroupId = value; }
		}

		/// <summary>
		/// Gets or sets the article number.
		/// </summary>
		/// <value>ArticleNumber is the number used for the order of a product.</value>
		public int ArticleNumber
		{
			get { return _articleNumber; }
			set { _articleNumber = value; }
		}

		/// <summary>
		/// Gets or sets the edition.
		/// </summary>
		/// <value>The edition of the product.</value>
		public string Edition
		{
			get { return _edition; }
			set { _edition = value; }
		}

		/// <summary>
		/// Gets or sets extended information about the version of the product.
		/// </summary>
		public string ExtendedVersionInfo
		{
			get { return _extendedVersionInfo; }
			set { _extendedVersionInfo = value; }
		}

		/// <summary>
		/// Gets or sets the image of the product, usually its logotype.
		/// </summary>
		/// <value>An WPF image source.</value>
		public ImageSource Image
		{
			get { return _image; }
			set
			{
				_image = value;
			}
		}

		/// <summary>
		/// Returns true if the active product is a full version or a freeware, otherwise false.
		/// </summary>
		/// <value>A <see cref="System.Boolean"/> value indicating whether a product is a trial or demo or not.</value>
		/// <remarks>This property can be used to create something like an <i>AboutDialog</i>.</remarks>
		public bool IsFullVersion
		{
			// False until ProductType is set to Full or Freeware, because an unset type reads as
			// Evaluate.
			get { return (ProductType == ProductType.Full || ProductType == ProductType.Freeware); }
		}

		/// <summary>
		/// Returns the root page of the online database for the Knowledge Base.
		/// </summary>
		public string KnowledgeBaseRootPage {
			get {
				String result = ResourceStrings.GetString(23033) + Properties.Resources.DomainSuffix + ResourceStrings.GetString(22981);

				return result;
			}
		}

		/// <summary>
		/// Returns the online database for the Knowledge Base entry of the current product.
		/// </summary>
		/// <remarks>This property can be used for an Link Label in the About dialog and closely
		/// tied to the ProductPage property .</remarks>
		public string KnowledgeBasePage {
			// Needs ProductVarName to be set; calling ToLowerInvariant on null throws.
			get { return KnowledgeBaseRootPage + ProductVarName.ToLowerInvariant() + ResourceStrings.GetString(22983); }
		}

		/// <summary>
		/// Gets or sets the marketing name of the product.
		/// </summary>
		public string Product
		{
			get { return _product; }
			set { _product = value; }
		}

		/// <summary>
		/// Returns the email address used for the feedback functions.
		/// </summary>
		public string ProductMailAddress {
			get { return string.Format(CultureInfo.CurrentCulture, ResourceStrings.GetString(22977), ProductVarName, Properties.Resources.DomainSuffix); }
		}

		/// <summary>
		/// Returns the object page of the online database for the current product.
		/// </summary>
		/// <remarks>This property can be used for an Link Label in the About dialog.</remarks>
		public string ProductPage {
			get {
				// With no short name, the general page is returned instead of a product page.
				if (string.IsNullOrEmpty(ProductVarName))
					return string.Format(CultureInfo.CurrentCulture, ResourceStrings.GetString(22974), Properties.Resources.DomainSuffix);
				return string.Format(CultureInfo.CurrentCulture, ResourceStrings.GetString(22931), Properties.Resources.DomainSuffix, ProductVarName.ToLowerInvariant());
			}
		}

		/// <summary>
		/// Gets or sets the usage type.
		/// </summary>
		/// <value>The usage type that the current product is in.</value>
		/// <seealso cref="ProductType">ProductType</seealso>
		public ProductType ProductType
		{
			get
			{
				// The Evaluate default is stored on the first read, so later reads return it
				// without recomputing.
				if (!_productType.HasValue)
					_productType = ProductType.Evaluate;
	
				return _productType.Value;
			}
			set
			{
				_productType = value;
			}
		}

		/// <summary>
		/// Gets or sets the canonical short name of the product.
		/// </summary>
		public string ProductVarName
		{
			get
			{
				return _productVarName;
			}
			set
			{
				_productVarName = value;
			}
		}

		/// <summary>
		/// Gets or sets the version of this product.
		/// </summary>
		/// <value>The version of this product.</value>
		public virtual Version Version
		{
			get
			{
				if (_version == null)
				{
					// GetEntryAssembly is null when the process was started by unmanaged code, so
					// the main module's file version is used.
					Assembly process = Assembly.GetEntryAssembly();
					if (process != null)
					{
						_version = process.GetName().Version;
					}
					else
					{
						FileVersionInfo info = FileVersionInfo.GetVersionInfo(Process.GetCurrentProcess().MainModule.FileName);
						_version = new Version(info.FileVersion);
					}
				}
				return _version;
			}
			set
			{
				// Assigning null makes the next read detect the version again.
				_version = value;
			}
		}

		/// <summary>
		/// Returns the display version.
		/// </summary>
		/// <value>A representation of the version in a format ready for use
		/// in some kind of <i>About</i> dialog.</value>
		public Version VersionShort
		{
			// Goes through the virtual Version, so an override in a subclass also changes this
			// value.
			get { return Version.ToDisplayVersion(); }
		}

		/// <summary>
		/// Each instance starts with its own adapter; assign to replace it.
		/// </summary>
		public ILicense LicenseAdapter { get; set; } = new ArmadilloLicenseAdapter();
	}
}
