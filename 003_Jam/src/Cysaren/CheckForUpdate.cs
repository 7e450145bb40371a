using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Jam.ExtensionMethods;
using Jam.IO;
using Jam.License;
using Jam.Net;
using Jam.Reflection;

namespace Jam
{
    /// <summary>
    /// Checks for the availability of updates and keys, downloads and installs them and can show information about changes.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Disposable.
    /// </para>
    /// </remarks>
    public sealed class CheckForUpdate : IDisposable
    {
        #region private members

        #region constants

        private const string FGeneralAutomaticChecksEnabled   = "Cysaren.CheckForUpdate.AutomaticChecksEnabled";
        private const string FGeneralLastCheck                = "Cysaren.CheckForUpdate.LastCheck";
        private const string FStrUrlProductReadme             = "https://www.{0}.vendor.example/";
        private const string FStrUrlUpdateBase                = "https://update.vendor.example/";
        private const string FStrUrlCustomerBase              = "https://customers.vendor.example/";
        private const string FStrUrlChangelog                 = "https://www.{0}.vendor.example/{1}/changes.shtml";
        private const string FStrUrlUpdateDownloadCountrySuf  = "https://customers.vendor.example/?language={0}";
        private const string FStrUrlVersionInfo               = "https://update.vendor.example/functions/getCurrentVersion.php?version=1&article={0}&full={1}";
        private const string FStrUrlDownloadNewVersion        = "https://update.vendor.example/functions/getUpdateDownloadURL.php?directDownloadUsername={0}&directDownloadKey={1}";
        private const string FStrUrlDownloadNewKey            = "https://customers.vendor.example/directDownload.php?directDownloadUsername={0}&directDownloadKey={1}&validateKey=1&language={2}";
        private const string FStrUrlNewKey                    = "https://update.vendor.example/functions/getUpdateDownloadKey.php";
        private const string FStrUrlProductHomepage           = "https://www.{0}.vendor.example/{1}/";
        private const string FStrUrlPurchase                  = "https://update.vendor.example/functions/getUpdateDownloadURL.php?article_no={0}";
        /// <summary>
        /// The placeholders are in reverse order: the first argument is the language and the second
        /// is the article.
        /// </summary>
        private const string FStrUrlFree                      = "https://customers.vendor.example/downloadTrial.php?article_no={1}&language={0}";

        #endregion
        /// <summary>
        /// Both fields are read from BrineFen.CoreObject when each instance is created.
        /// </summary>
        private readonly ILicense                                FLicenseAdapter = BrineFen.CoreObject.LicenseAdapter;
        private readonly BrineFenObject                      FCysarenUtilsObject = BrineFen.CoreObject;

        private static readonly HttpClientHandler                FHttpClientHandler;
        private static readonly HttpClient                       FHttpClient;

        private readonly WebClient                               FDownloadClient = new WebClient();

        private string                                           FDownloadLocalFullName;

        /// <summary>
        /// Instances are created only by Check and CheckAsync, from the parsed server answer.
        /// </summary>
        private CheckForUpdate(Version pNewVersion, Version pNewKey, int pMinSupportedOsBuildNumber)
        {
            NewVersion = pNewVersion;
            LastKeyUpdate = pNewKey;
            MinSupportedOsBuildNumber = pMinSupportedOsBuildNumber;
        }

        #region static private members

        private static DateTime LastCheckTime
        {
            get
            {
                DateTime lTime = (DateTime?) ReflectionUtils.UserSettings[FGeneralLastCheck] ?? DateTime.MinValue;
                return lTime;
            }
            set
            {
                // Same rule as AutomaticChecksEnabled: the settings are saved only when the value
                // actually changes.
                if (Equals(ReflectionUtils.UserSettings[FGeneralLastCheck], value))
                {
                    return;
                }
                ReflectionUtils.UserSettings[FGeneralLastCheck] = value;
                ReflectionUtils.UserSettings.Save();
            }
        }

        /// <summary>
        /// Builds a URL on the servers set in UpdateBaseUrl and CustomerBaseUrl.
        /// </summary>
        private static string OnServer(string pStrUrl) => pStrUrl.Replace(FStrUrlUpdateBase, UpdateBaseUrl).Replace(FStrUrlCustomerBase, CustomerBaseUrl);

        static CheckForUpdate()
        {
            // The proxy settings are read once, when the type is initialised; later changes to
            // InternetSettingsProxy do not reach the shared HttpClient.
            FHttpClientHandler = new HttpClientHandler {Proxy = new WebProxy(InternetSettingsProxy.HttpProxyURL), UseProxy = InternetSettingsProxy.IsEnabled};
            FHttpClient = new HttpClient(FHttpClientHandler);
            
            ProductInfoHeaderValue lProductHeader;

            // The settings must be registered before Reload, or the stored values are not loaded
            // for them.
            ReflectionUtils.CreateAndAddSetting(FGeneralAutomaticChecksEnabled, typeof(bool?), false, ReflectionUtils.UserSettings);
            ReflectionUtils.CreateAndAddSetting(FGeneralLastCheck, typeof(DateTime), false, ReflectionUtils.UserSettings);
            ReflectionUtils.UserSettings.Reload();

            FHttpClient.DefaultRequestHeaders.UserAgent.Add(lProductHeader = new ProductInfoHeaderValue(BrineFen.CoreObject.ProductVarName, BrineFen.CoreObject.Version.ToString()));
        }

        #endregion

        #endregion

        #region public properties

        #region static members

        /// <summary>
        /// Gets or sets whether automatic checks are enabled.
        /// </summary>
        public static bool AutomaticChecksEnabled
        {
            get
            {
                // An unset value is null, so automatic checks count as enabled until they are
                // switched off explicitly.
                bool? lEnabled = (bool?)ReflectionUtils.UserSettings[FGeneralAutomaticChecksEnabled] ?? true;
                return lEnabled.Value;
            }
            set
            {
                // Skips Save when the value is unchanged, so repeated assignments do not rewrite
                // the settings file.
                if (Equals(ReflectionUtils.UserSettings[FGeneralAutomaticChecksEnabled], value))
                {
                    return;
                }

                ReflectionUtils.UserSettings[FGeneralAutomaticChecksEnabled] = value;
                ReflectionUtils.UserSettings.Save();
            }
        }

        /// <summary>
        /// Gets or sets the base address of the update server (by default https://update.vendor.example/).
        /// </summary>
        public static string UpdateBaseUrl { get; set; } = FStrUrlUpdateBase;

        /// <summary>
        /// Gets or sets the base address of the customer server (by default https://customers.vendor.example/).
        /// </summary>
        public static string CustomerBaseUrl { get; set; } = FStrUrlCustomerBase;
        #endregion

        /// <summary>
        /// Gets the internal WebClient instance that is used to download files.
        /// </summary>
        public WebClient DownloadClient
        {
            get { return FDownloadClient; }
        }

        /// <summary>
        /// Checks if it's time to run an automatic update check (more than 15 days after the last check, if automatic checks are enabled).
        /// </summary>
        /// <returns>True, if the time for an update check has come.</returns>
        public static bool IsAutomaticCheckDue()
        {
            if (AutomaticChecksEnabled)
            {
                var lDiff = DateTime.Now - LastCheckTime;
                // TimeSpan.Days counts whole days only, so 15 days and 23 hours gives 15 and is
                // not yet due; 16 full days must pass. An unset last check reads as
                // DateTime.MinValue, so the first check is due at once.
                return lDiff.Days > 15;
            }
            
            return false;
        }

        /// <summary>
        /// Gets whether the currently used operating system is supported.
        /// </summary>
        public bool IsOperatingSystemSupported => Environment.OSVersion.Version.Build >= MinSupportedOsBuildNumber;

        /// <summary>
        /// Gets whether an update is available.
        /// </summary>
        public bool IsUpdateAvailable => NewVersion > BrineFen.CoreObject.Version;

        /// <summary>
        /// Gets the version of the last key update.
        /// </summary>
        public Version LastKeyUpdate { get; }

        /// <summary>
        /// Gets the minimum supported operating system build number.
        /// </summary>
        public int MinSupportedOsBuildNumber { get; }

        /// <summary>
        /// Gets the version number of the new product version that is available.
        /// </summary>
        public Version NewVersion { get; }
        #endregion

        #region public methods

        /// <summary>
        /// Checks for available updates and keys.
        /// </summary>
        /// <returns>A new instance of the CheckForUpdate class.</returns>
        [Obsolete("Use CheckAsync instead. (31.07.2019)")]
        public static CheckForUpdate Check(CheckForUpdateQaOption pQaOption = CheckForUpdateQaOption.None)
        {
            // Stored before the request, so a failed check still counts as the last check.
            LastCheckTime = DateTime.Now;

            string lStrUrl = OnServer(FStrUrlVersionInfo).FormatString(BrineFen.CoreObject.ArticleNumber, BrineFen.CoreObject.IsFullVersion ? 1 : 0);
            var    lUrlRequest = (HttpWebRequest)WebRequest.Create(new Uri(lStrUrl));

            // Sets the product and version as the user agent, in the form "Product-Version".
            lUrlRequest.UserAgent = BrineFen.CoreObject.Product + @"-" + (BrineFen.CoreObject.Version?.ToString());

            // Without an enabled proxy, the request keeps the default proxy of WebRequest.
            if (InternetSettingsProxy.IsEnabled)
            {
                lUrlRequest.Proxy = new WebProxy(InternetSettingsProxy.HttpProxyURL);
            }

            string lStrBody;

            using (WebResponse lResponse = lUrlRequest.GetResponse())
            {
                using (Stream lResponseStream = lResponse.GetResponseStream())
                {
                    if (lResponseStream == null)
                    {
                        // A missing response stream ends the check with null instead of an
                        // instance.
                        return null;
                    }

                    using (var lReader = new StreamReader(lResponseStream, Encoding.UTF8))
                    {
                        lStrBody = lReader.ReadToEnd();
                    }
                }
            }

            // Parse the XML document:
            var   lDocument = XDocument.Parse(lStrBody);
            // These element reads are not null-conditional, so a missing version or build element
            // throws NullReferenceException. Only lastkeyupdate may be missing.
            string lVersionNumber  = lDocument.Root.Element("version").Value;
            string lBuildNumber    = lDocument.Root.Element("build").Value;
            var   lElement       = lDocument.Root.Element("lastkeyupdate");
            string lKeyDateNumber  = lElement?.Value;

            Version lNewVersion = ParseVersionFromString(lVersionNumber);
            int     lBuildNum = int.Parse(lBuildNumber, CultureInfo.InvariantCulture);
            Version lNewKey = string.IsNullOrEmpty(lKeyDateNumber) ? null : ParseVersionFromString(lKeyDateNumber);

            Version lCurrentVersion = BrineFen.CoreObject.Version;
            if (pQaOption == CheckForUpdateQaOption.ForceUpdateAvailable ||
                pQaOption == CheckForUpdateQaOption.ForceOsNotSupported)
            {
                lNewVersion = new Version(lCurrentVersion.Major, lCurrentVersion.Minor, lCurrentVersion.Build + 1);
            }

            if (pQaOption == CheckForUpdateQaOption.ForceNewMajorVersion)
            {
                lNewVersion = new Version(lCurrentVersion.Major + 1, lCurrentVersion.Minor, lCurrentVersion.Build);
            }

            if (pQaOption == CheckForUpdateQaOption.ForceOsNotSupported)
            {
                lBuildNum = int.MaxValue;
            }

            return new CheckForUpdate(lNewVersion, lNewKey, lBuildNum);
        }

        /// <summary>
        /// Checks for available updates and keys asynchronously.
        /// </summary>
        /// <returns>A new instance of the CheckForUpdate class.</returns>
        public static async Task<CheckForUpdate> CheckAsync(CancellationToken pCancellationToken, CheckForUpdateQaOption pQaOption = CheckForUpdateQaOption.None)
        {
            // The check time is stored before the request, so a check that fails or is cancelled
            // still postpones the next automatic check.
            LastCheckTime = DateTime.Now;

            string     lStrUrl = OnServer(FStrUrlVersionInfo).FormatString(BrineFen.CoreObject.ArticleNumber, BrineFen.CoreObject.IsFullVersion ? 1 : 0);
            Uri        lUrl = new Uri(lStrUrl);
            string     lStrBody;

            // The status code is not checked; whatever body comes back is parsed as XML, and a
            // body that is not XML throws from XDocument.Parse.
            using (HttpResponseMessage lResponse = await FHttpClient.GetAsync(lUrl, pCancellationToken))
            {
                lStrBody = await lResponse.Content.ReadAsStringAsync();
            }

            // Parse the XML document:
            var lDocument = XDocument.Parse(lStrBody);
            // The null-conditional reads do not make these elements optional: a missing version
            // reaches ParseVersionFromString as null and a missing build reaches int.Parse as
            // null, and both throw. Only lastkeyupdate may be absent.
            string lVersionNumber = lDocument.Root?.Element("version")?.Value;
            string lBuildNumber = lDocument.Root?.Element("build")?.Value;
            string lKeyDateNumber = lDocument.Root?.Element("lastkeyupdate")?.Value;

            Version lNewVersion = ParseVersionFromString(lVersionNumber);
            int lBuildNum = int.Parse(lBuildNumber, CultureInfo.InvariantCulture);
            Version lNewKey = string.IsNullOrEmpty(lKeyDateNumber) ? null : ParseVersionFromString(lKeyDateNumber);

            Version lCurrentVersion = BrineFen.CoreObject.Version;
            // ForceOsNotSupported also forces an available update, so the OS check is reached.
            // With a current version of 2.3.4 this yields 2.3.5.
            if (pQaOption == CheckForUpdateQaOption.ForceUpdateAvailable ||
                pQaOption == CheckForUpdateQaOption.ForceOsNotSupported)
            {
                lNewVersion = new Version(lCurrentVersion.Major, lCurrentVersion.Minor, lCurrentVersion.Build + 1);
            }

            // Raises only the major part: 2.3.4 becomes 3.3.4.
            if (pQaOption == CheckForUpdateQaOption.ForceNewMajorVersion)
            {
                lNewVersion = new Version(lCurrentVersion.Major + 1, lCurrentVersion.Minor, lCurrentVersion.Build);
            }

            if (pQaOption == CheckForUpdateQaOption.ForceOsNotSupported)
            {
                // No OS build can reach int.MaxValue, so IsOperatingSystemSupported is always
                // false.
                lBuildNum = int.MaxValue;
            }

            return new CheckForUpdate(lNewVersion, lNewKey, lBuildNum);
        }

        /// <summary>
        /// Starts the (asynchronous) download of the new version.
        /// </summary>
        /// <param name="pNewKey">If new version comes with a new key, you can give this also, otherwise leave this parameter empty.</param>
        public void DownloadNewVersionAsync(string pNewKey)
        {
            string lStrKey;
            // A full product downloads the update installer; other product types download the full
            // installer under the plain product name. An existing file of the same name in the
            // temp folder is overwritten.
            var    lStrFilename = BrineFen.CoreObject.ProductType == ProductType.Full ?
                string.Format(CultureInfo.InvariantCulture, @"{0}_Update.exe", BrineFen.CoreObject.Product) :
                string.Format(CultureInfo.InvariantCulture, @"{0}.exe", BrineFen.CoreObject.Product);

            lStrKey = FLicenseAdapter.LicenseKey;
            FDownloadLocalFullName  = Path.Combine(Path.GetTempPath(), lStrFilename);

            // A new key given by the caller replaces the current license key in the download URL.
            if (pNewKey.IsNotNullOrEmpty())
            {
                lStrKey = pNewKey;
            }

            Uri lUrl = BrineFen.CoreObject.ProductType == ProductType.Full ? 
                new Uri(string.Format(CultureInfo.InvariantCulture, OnServer(FStrUrlDownloadNewVersion), FLicenseAdapter.CustomerID, lStrKey)) : 
                new Uri(string.Format(CultureInfo.InvariantCulture, OnServer(FStrUrlPurchase), BrineFen.CoreObject.ArticleNumber));

            // This returns before the file is complete. Completion is reported through the
            // DownloadClient events, and StartInstallation must not run before it.
            DownloadClient.DownloadFileAsync(lUrl, FDownloadLocalFullName);
        }

        /// <summary>
        /// Retrieves a new license key (via the license activation web service).
        /// </summary>
        /// <param name="pPassword">The password.</param>
        /// <returns>The new license key. Null if no license key could be retrieved.</returns>
        [Obsolete("Use GetNewLicenseKeyAsync instead. (31.07.2019)")]
        public async Task<string> GetNewLicenseKey(string pPassword)
        {
            return await GetNewLicenseKeyAsync(pPassword);
        }

        /// <summary>
        /// Retrieves a new license key (via the license activation web service).
        /// </summary>
        /// <param name="pPassword">The password.</param>
        /// <returns>The new license key. Null if no license key could be retrieved.</returns>
        public async Task<string> GetNewLicenseKeyAsync(string pPassword)
        {
            var    lValues = new Dictionary<string, string>
            {
                { "customerID", FLicenseAdapter.CustomerID.ToString(CultureInfo.InvariantCulture) },
                { "password", pPassword },
                { "currentKey", FLicenseAdapter.LicenseKey }
            };
            string lStrResult = string.Empty;

            // The status code is not checked. Any body other than "unauthorized" (in any letter
            // case) is returned as the key, and an empty body comes back as an empty string.
            using (var lContent = new FormUrlEncodedContent(lValues))
            using (HttpResponseMessage lResponse = await FHttpClient.PostAsync(new Uri(OnServer(FStrUrlNewKey)), lContent))
            {
                lStrResult = await lResponse.Content.ReadAsStringAsync();

                if ("unauthorized".Equals(lStrResult, StringComparison.OrdinalIgnoreCase))
                {
                    throw new UnauthorizedAccessException();
                }
            }

            return lStrResult;
        }

        /// <summary>
        /// Splits on '.', takes the major from the first part and the minor and build from the
        /// first two characters of the second part, so "3.14" gives 3.1.4 and "3.1" throws
        /// IndexOutOfRangeException. Anything after the second character or after a second dot is
        /// ignored. A null string throws.
        /// </summary>
        private static Version ParseVersionFromString(string pStrVersion)
        {
            string[] lStrSplit = pStrVersion.Split('.');
            var      lVersion = new Version(int.Parse(lStrSplit[0], CultureInfo.InvariantCulture), int.Parse(lStrSplit[1][0].ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture), int.Parse(lStrSplit[1][1].ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture));

            return lVersion;
        }

        /// <summary>
        /// Starts the installation of the new version after the download is complete.
        /// </summary>
        /// <param name="pNewKey">If a new key was downloaded, you can give this also, otherwise leave this parameter empty.</param>
        /// <remarks>
        /// <para>
        /// After the installation process was started, you <b>must</b> kill your application.
        /// </para>
        /// </remarks>
        public void StartInstallation(string pNewKey)
        {
            // Delete what we downloaded after the next reboot:
            Files.DeleteAfterReboot(FDownloadLocalFullName);

            // The runas verb asks for elevation and works only with UseShellExecute. If the user
            // declines the prompt, Process.Start throws Win32Exception.
            var lStartInfo = new ProcessStartInfo(FDownloadLocalFullName)
            {
                UseShellExecute = true,
                Verb            = @"runas",
                Arguments       = @"/LANG:" + Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToUpperInvariant()
            };

            if (pNewKey.IsNotNullOrEmpty())
            {   // Update key:
                // The key is appended after a comma, for example "/LANG:DE,<key>".
                lStartInfo.Arguments += @"," + pNewKey;
            }

            Process.Start(lStartInfo);
        }

        /// <summary>
        /// Visits the product's site.
        /// </summary>
        public void VisitSite()
        {
            // Country code:
            bool lIsDe = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName == "de";
            // Only a German UI selects the "de" site; every other language gets "com".
            string lStrHomeCode = lIsDe ? "de" : "com";
            
            ProductType lType = BrineFen.CoreObject.ProductType;

            switch (lType)
            {
                // Product types without a branch here open no page.
                default:
                    break;
                case ProductType.Full:
                    // With a license adapter, the customer ID and the license key are both put
                    // into the query string of the customer area address.
                    Process.Start(FLicenseAdapter != null ?
                        string.Format(CultureInfo.InvariantCulture, UpdateBaseUrl + "customerArea.php?customerid={0}&key={1}&country={2}", FLicenseAdapter.CustomerID, FLicenseAdapter.LicenseKey, lStrHomeCode) :
                        string.Format(CultureInfo.InvariantCulture, UpdateBaseUrl + "customerArea.php?country={0}", lStrHomeCode));
                    break;
                case ProductType.Evaluate:
                    // The purchase template already holds "?article_no=", so the language is
                    // appended with "&". Its value is "de" or "com", not a language code.
                    Process.Start(string.Format(CultureInfo.InvariantCulture, OnServer(FStrUrlPurchase) + "&language={1}", BrineFen.CoreObject.ArticleNumber, lStrHomeCode));

                    break;
                case ProductType.Freeware:
                    {
                        // Unlike the other branches, this one uses "en" rather than "com" for the
                        // non-German case.
                        string lStrCountry = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName == "de" ? "de" : "en";
                        Process.Start(OnServer(FStrUrlFree).FormatStringInv(lStrCountry, FCysarenUtilsObject.ProductVarName.ToLowerInvariant()));
                    }
                    break;
            }
        }

        /// <summary>
        /// Visits the changelog site for your language.
        /// </summary>
        public void VisitChangeLogSite()
        {
            bool lIsDe = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName == "de";
            string strHome = lIsDe ? "de" : "com";
            // The first placeholder selects the "de" or "com" host, and the second is the
            // lower-cased product name used as the path.
            Process.Start(FStrUrlChangelog.FormatStringInv(strHome, FCysarenUtilsObject.ProductVarName.ToLowerInvariant()));
        }
        #endregion

        #region IDisposable implementation

        /// <summary>
        /// Gets whether this instance was disposed.
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Repeated calls do nothing. Only the WebClient belongs to the instance; the static
        /// HttpClient is shared and stays alive.
        /// </summary>
        private void Dispose(bool pDisposing)
        {
            if (IsDisposed)
            { return; }

            if (pDisposing)
            {   // free other state (managed objects).
                DownloadClient?.Dispose();
            }

            IsDisposed = true;
        }
        #endregion
    }
}
