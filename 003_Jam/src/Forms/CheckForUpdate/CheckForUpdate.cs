/*
 * Checks an update server for a newer release of the running product, reports the result in
 * Windows task dialogs and can download and start the installer. AutomaticCheck and ShowDialog
 * both run IsUpdateAvailable on a BackgroundWorker. That call fills m_LatestVersion, or
 * m_Exception on failure, and the worker stores its answer in m_UpdateAvailable for the dialog
 * methods to read. From the update-available dialog the user can download directly, trade a
 * password for a new license key when the major version rises, or be sent to a download page
 * through VisitSite. Every server URL passes through OnServer so that BaseUrl can redirect it.
 */
using System;
using System.ComponentModel;
using System.Configuration.Internal;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Jam;
using Jam.Diagnostics;
using Jam.Reflection;
using Jam.Security;
using Jam.Utils;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Net.Security;
using Jam.Net;
using Jam.IO;
using System.Threading;
using Jam.Forms.CheckForUpdate;
using System.Windows.Forms;
using static Jam.BrineFen;
using System.ServiceModel;
using Jam.ExtensionMethods;
using Jam.ServiceModel;
using Microsoft.WindowsAPICodePack.Dialogs.Controls;

namespace Jam.Forms.CheckForUpdate
{
    /// <summary>
    /// Static entry point with shared mutable state in three static fields, so the check and dialog
    /// methods are meant to run one flow at a time.
    /// </summary>
    public static class CheckForUpdate
    {
        #region Constants

        /// <summary>
        /// Key of the user setting that holds the nullable flag read by AutomaticChecksEnabled.
        /// </summary>
        private const string cAutomaticChecksEnabled = "Jam.Forms.CheckForUpdate.AutomaticChecksEnabled";
        /// <summary>
        /// Host prefix that OnServer looks for in every URL template below and swaps for BaseUrl.
        /// </summary>
        private const string cBaseUrl                = "https://www.vendor-updates.example/";
        /// <summary>
        /// Key of the user setting that stores when AutomaticCheck last started a check.
        /// </summary>
        private const string cLastAutomaticCheck     = "Jam.Forms.CheckForUpdate.LastAutomaticCheck";
        /// <summary>
        /// The URL templates below hold composite-format placeholders filled at the call sites;
        /// cUrlTrialFreewareDownload takes the language as {0} and the article number as {1},
        /// matching the argument order in VisitSite.
        /// </summary>
        private const string cUrlCustomersArea       = "https://www.vendor-updates.example/customers/?language={0}";
        private const string cUrlFullDLL             = "https://www.vendor-updates.example/functions/getUpdateDownloadURL.php?directDownloadUsername={0}&directDownloadKey={1}";
        private const string cUrlFullDownload        = "https://www.vendor-updates.example/customers/directDownload.php?directDownloadUsername={0}&directDownloadKey={1}&validateKey=1&language={2}";
        private const string cUrlGetCurrentVersion   = "https://www.vendor-updates.example/functions/getCurrentVersion.php?article={0}&full={1}";
        private const string cUrlGetNewLicenseKey    = "https://www.vendor-updates.example/functions/getUpdateDownloadKey.php?ClientId={0}&Password={1}&CurrentKey={2}";
        private const string cUrlTrialDDL            = "https://www.vendor-updates.example/functions/getUpdateDownloadURL.php?article_no={0}";
        private const string cUrlTrialFreewareDownload = "https://www.vendor-updates.example/customers/downloadTrial.php?article_no={1}&language={0}";

        #endregion

        #region Fields

        /// <summary>
        /// Last exception caught by IsUpdateAvailable or GetNewLicenseKey;
        /// CreateAndShowCheckFailedDialog shows its message, so it must be set before that dialog
        /// opens.
        /// </summary>
        private static Exception m_Exception;
        /// <summary>
        /// Latest version parsed from the server; null until a check succeeds and reset to null by
        /// any failed request.
        /// </summary>
        private static Version m_LatestVersion;
        /// <summary>
        /// Result of the last background check: true or false when the server answered, null when
        /// the check failed or has not yet stored a result.
        /// </summary>
        private static bool? m_UpdateAvailable;

        /// <summary>Die Basisadresse des Update-Servers, auf der die URLs gebildet werden.</summary>
        /// <value>Standardmäßig https://www.vendor-updates.example/.</value>
        public static string BaseUrl { get; set; } = cBaseUrl;

        #endregion

        #region Constructors

        /// <summary>
        /// Registers both settings before first use, so the property getters below can index
        /// UserSettings by these keys.
        /// </summary>
        static CheckForUpdate()
        {
            ReflectionUtils.CreateAndAddSetting(cAutomaticChecksEnabled,   typeof(bool?),   true, ReflectionUtils.UserSettings);
            ReflectionUtils.CreateAndAddSetting(cLastAutomaticCheck,       typeof(DateTime), true, ReflectionUtils.UserSettings);

            // Reloads after adding the settings so that values saved in an earlier session replace
            // the fresh defaults.
            ReflectionUtils.UserSettings.Reload();
        }

        #endregion

        #region Properties

        /// <summary>Legt fest, ob regelmäßig nach Updates gesucht wird.</summary>
        /// <value>Standardmäßig <c>true</c>.</value>
        public static bool AutomaticChecksEnabled
        {
            get
            {
                // A missing or null stored value counts as enabled.
                return (bool)(ReflectionUtils.UserSettings[cAutomaticChecksEnabled] ?? true);
            }

            set
            {
                // Skips writing and saving when the value does not change, so the dialogs can
                // assign the checkbox state after every Show without extra saves.
                if (AutomaticChecksEnabled == value) return;

                ReflectionUtils.UserSettings[cAutomaticChecksEnabled] = value;
                ReflectionUtils.UserSettings.Save();
            }
        }
        
        /// <summary>Aktuellste verfügbare Version.</summary>
        /// <value>Die neuste version vom Server die akutell verfügbar ist.</value>
        public static Version LatestVersion
        {
            get
            {
                // A read before any successful check runs the network check synchronously on the
                // calling thread. It does not update m_UpdateAvailable, and after a failure the
                // property still returns null.
                if (m_LatestVersion == null)
                    IsUpdateAvailable();

                return m_LatestVersion;
            }
        }

        /// <summary>Zeitpunkt der letzten automatischen Prüfung.</summary>
        /// <value>Das in den Benutzereinstellungen gespeicherte Datum der letzten automatischen Prüfung.</value>
        private static DateTime LastAutomaticCheck
        {
            get
            {
                // With no stored value the result is DateTime.MinValue, so the first automatic
                // check always passes the 15-day test in AutomaticCheck.
                return (DateTime)(ReflectionUtils.UserSettings[cLastAutomaticCheck] ?? DateTime.MinValue);
            }

            set
            {
                ReflectionUtils.UserSettings[cLastAutomaticCheck] = value;
                // Saves at once so the timestamp survives even if the program ends before the
                // background check completes.
                ReflectionUtils.UserSettings.Save();
            }
        }
        
        #endregion

        #region Methods

        /// <summary>Startet eines regelmäßigen Update bei dem das MessageBox-Window kein Parent hat.</summary>
        /// <remarks>Nur bei Information of update verfügbar wird ein Dialog angezeigt.</remarks>
        public static void AutomaticCheck()
        {
            AutomaticCheck(IntPtr.Zero);
        }

        /// <summary>Startet eines regelmäßigen Update bei dem das MessageBox-Window einen Parent bekommt.</summary>
        /// <remarks>Nur bei Information of update verfügbar wird ein Dialog angezeigt.</remarks>
        /// <param name="pHandle">Handle zum MessageBox-Window-Parent.</param>
        public static void AutomaticCheck(IntPtr pHandle)
        {
            // On systems older than Vista the automatic check does nothing, because the task
            // dialogs it would show need Vista or later.
            if (!Environment.OSVersion.IsVistaOrLater())
                return;

            if (!AutomaticChecksEnabled)
                return;

            // TimeSpan.Days counts only whole days: a last check 14 days and 23 hours ago gives
            // 14, so no check runs until a full 15 days have passed.
            var oDifference = DateTime.Now - LastAutomaticCheck;
            if (oDifference.Days < 15)
                return;

            // The timestamp is written before the request, so a failed or unanswered check also
            // waits another 15 days.
            LastAutomaticCheck = DateTime.Now;

            var oWorker = new BackgroundWorker();
            oWorker.DoWork += (pSender, pArgs) =>
                              {
                                  // Runs off the UI thread; the only outcome it passes on is
                                  // through the shared m_UpdateAvailable field.
                                  m_UpdateAvailable = IsUpdateAvailable();
                              };
            // BackgroundWorker raises this event through the synchronization context captured by
            // RunWorkerAsync, so when started from the UI thread the dialog opens there.
            oWorker.RunWorkerCompleted += (pSender, pArgs) =>
                                          {
                                              // Errors and failed checks end silently; an
                                              // automatic check shows a dialog only when a newer
                                              // version was found.
                                              if (pArgs.Error != null)
                                                  return;

                                              if (m_UpdateAvailable == null)
                                                  return;

                                              if (!m_UpdateAvailable.Value)
                                                  return;

                                              CreateAndShowUpdateAvailableDialog(pHandle);
                                          };

            oWorker.RunWorkerAsync();
        }

        /// <summary>Startet eine vom Benutzer getriggerte Prüfung bei dem das MessageBox-Window kein Parent hat.</summary>
        public static void ShowDialog()
        {
            ShowDialog(IntPtr.Zero);
        }

        /// <summary>Startet eine vom Benutzer getriggerte Prüfung bei dem das MessageBox-Window einen Parent bekommt.</summary>
        /// <param name="pHandle">Handle zum MessageBox-Window-Parent.</param>
        public static void ShowDialog(IntPtr pHandle)
        {
            // Before Vista a separate form handles the user-triggered check instead of the task
            // dialogs.
            if (!Environment.OSVersion.IsVistaOrLater())
            {
                using (var oDialog = new CheckForUpdateXPFallback(false))
                {
                    oDialog.ShowDialog();
                }
                
                return;
            }

            // Blocks until the checking dialog closes; it returns Ok only after the worker stored
            // a non-null result, and Close after the failure dialog has already been shown.
            var oResult = CreateAndShowCheckDialog(pHandle);

            // Cancel covers both the Cancel button and closing the window, since the check dialog
            // is cancelable.
            if (oResult == TaskDialogResult.Cancel)
                return;

            if (oResult == TaskDialogResult.Close)
                return;

            // Reached only on an Ok result, where the completion handler has just confirmed that
            // m_UpdateAvailable holds a value.
            if (m_UpdateAvailable.Value)
                CreateAndShowUpdateAvailableDialog(pHandle);
            else
                CreateAndShowUpdateNotAvailableDialog(pHandle);
        }

        /// <summary>
        /// Shows a marquee dialog while IsUpdateAvailable runs on a worker, and returns how that
        /// dialog was closed so ShowDialog can decide what to show next.
        /// </summary>
        private static TaskDialogResult CreateAndShowCheckDialog(IntPtr pHandle)
        {
            // Captures the handle in an object so that the completion lambda can still show the
            // failure dialog with the same owner.
            var oModel = new { pHandle = pHandle };
            RunWorkerCompletedEventHandler oEventHandlerOrNull = null;

            using (var oDialog = new TaskDialog())
            {
                oDialog.Cancelable        = true;
                oDialog.Caption           = Properties.Resources.CheckForUpdate_0V1.FormatString(CoreObject.Product, CoreObject.VersionShort);
                oDialog.InstructionText   = Properties.Resources.CheckForUpdate_CheckingForUpdate;
                oDialog.OwnerWindowHandle = oModel.pHandle;
                oDialog.StandardButtons   = TaskDialogStandardButtons.Cancel;
                oDialog.StartupLocation   = TaskDialogStartupLocation.CenterOwner;

                var oProgressBar = new TaskDialogProgressBar();
                oProgressBar.State = TaskDialogProgressBarState.Marquee;
                oDialog.Controls.Add(oProgressBar);

                // The worker starts in the Opened handler and is cancelled in the Closing handler,
                // so both lambdas share this one instance.
                var oWorker = new
                              {
                                  worker = new BackgroundWorker()
                              };
                oWorker.worker.WorkerSupportsCancellation = true;
                oWorker.worker.DoWork += (pO, pEventArgs) =>
                                         {
                                             // The request itself cannot be interrupted;
                                             // cancellation only discards its result afterwards.
                                             var oResult = IsUpdateAvailable();

                                             // When the user cancelled during the request, the
                                             // answer is dropped and m_UpdateAvailable keeps its
                                             // earlier value.
                                             if ((pO as BackgroundWorker).CancellationPending)
                                             {
                                                 pEventArgs.Cancel = true;
                                                 return;
                                             }

                                             m_UpdateAvailable = oResult;
                                         };
                oWorker.worker.RunWorkerCompleted +=
                    oEventHandlerOrNull ?? (oEventHandlerOrNull = (pSender, pEventArgs) =>
                                                                  {
                                                                      // A cancelled worker means the user already closed
                                                                      // the dialog, so there is nothing left to close.
                                                                      if (pEventArgs.Cancelled)
                                                                          return;

                                                                      if (m_UpdateAvailable != null)
                                                                      {
                                                                          oDialog.Close(TaskDialogResult.Ok);
                                                                          return;
                                                                      }

                                                                      // Closes with Close rather than Cancel, so the
                                                                      // Closing handler does not cancel the finished
                                                                      // worker and ShowDialog stops without a result
                                                                      // dialog.
                                                                      oDialog.Close(TaskDialogResult.Close);
                                                                      CreateAndShowCheckFailedDialog(oModel.pHandle);
                                                                  });

                // Starting the worker only once the dialog is open ensures the completion handler
                // never calls Close on a dialog that is not yet shown.
                oDialog.Opened += (pSender, pArgs) =>
                                  {
                                      oWorker.worker.RunWorkerAsync();
                                  };

                oDialog.Closing += (pSender, pArgs) =>
                                   {
                                       // Only a user cancel stops the worker; the programmatic
                                       // closes with Ok or Close pass through.
                                       if (pArgs.TaskDialogResult != TaskDialogResult.Cancel)
                                           return;

                                       oWorker.worker.CancelAsync();
                                   };

                // Show blocks until the dialog closes and returns its TaskDialogResult; the using
                // block then disposes it.
                return oDialog.Show();
            }
        }

        /// <summary>
        /// Shows the last caught exception message in a collapsible details area, with a hint to
        /// contact support.
        /// </summary>
        private static void CreateAndShowCheckFailedDialog(IntPtr pHandle)
        {
            EventHandler oEventHandlerOrNull = null;

            using (var oDialog = new TaskDialog())
            {
                oDialog.Cancelable             = true;
                oDialog.Caption                = Properties.Resources.CheckForUpdate_0V1.FormatString(CoreObject.Product, CoreObject.VersionShort);
                oDialog.DetailsCollapsedLabel  = Properties.Resources.CheckForUpdate_ShowErrorDetails;
                oDialog.DetailsExpandedLabel   = Properties.Resources.CheckForUpdate_HideErrorDetails;
                // Reads m_Exception.Message, which relies on IsUpdateAvailable having stored an
                // exception before reporting failure.
                oDialog.DetailsExpandedText    = Properties.Resources.CheckForUpdate_ErrorMessage0.FormatString(m_Exception.Message);
                oDialog.ExpansionMode          = TaskDialogExpandedDetailsLocation.ExpandContent;
                oDialog.InstructionText        = Properties.Resources.CheckForUpdate_ErrorWhileCheckingForUpdate;
                oDialog.OwnerWindowHandle      = pHandle;
                oDialog.StandardButtons        = TaskDialogStandardButtons.Ok;
                oDialog.Text                   = Properties.Resources.CheckForUpdate_PleaseContactOurSupportIfThisErrorRemains;
                oDialog.Icon                   = TaskDialogStandardIcon.Error;
                oDialog.StartupLocation        = TaskDialogStartupLocation.CenterOwner;
                oDialog.Opened +=
                    oEventHandlerOrNull ?? (oEventHandlerOrNull = (pSender, pArgs) =>
                                                                 {
                                                                     // Assigning the icon again while the dialog is open
                                                                     // applies it to the displayed window.
                                                                     oDialog.Icon = oDialog.Icon;
                                                                 });

                oDialog.Show();
            }
        }

        /// <summary>
        /// Downloads the installer into the temp folder with a progress dialog and, on success,
        /// starts it elevated and silent, passing pKey as the installer password when given.
        /// </summary>
        private static void CreateAndShowDownloadDialog(IntPtr pHandle, string pKey)
        {
            // The temp file is named after the product with a Full suffix for full versions and a
            // Demo suffix for every other product type, so repeated downloads overwrite the same
            // file.
            var oModel = new
                         {
                             pHandle  = pHandle,
                             pKey     = pKey,
                             filePath = Path.Combine(
                                    Path.GetTempPath(), 
                                    string.Format(CultureInfo.InvariantCulture, CoreObject.ProductType == ProductType.Full ? "{0}-Full.exe" : "{0}-Demo.exe", CoreObject.Product)
                                )
                         };
            EventHandler oEventHandlerOrNull = null;
            AsyncCompletedEventHandler oAsyncCompletedEventHandlerOrNull = null;

            var oCancelButtonOrNull = new
                                  {
                                      taskDialog = new TaskDialog()
                                  };

            using (var oCancelDialog = oCancelButtonOrNull.taskDialog)
            {
                oCancelDialog.Cancelable        = true;
                oCancelDialog.Caption           = Properties.Resources.CheckForUpdate_0V1.FormatString(CoreObject.Product, CoreObject.VersionShort);
                oCancelDialog.InstructionText   = Properties.Resources.CheckForUpdate_Downloading;
                oCancelDialog.OwnerWindowHandle = oModel.pHandle;
                // No standard buttons; the only way out for the user is the custom Cancel button
                // added below.
                oCancelDialog.StandardButtons   = TaskDialogStandardButtons.None;
                oCancelDialog.StartupLocation   = TaskDialogStartupLocation.CenterOwner;

                var oCancelButton = new TaskDialogButton();

                oCancelButton.Click     +=
                    oEventHandlerOrNull ?? (oEventHandlerOrNull = (pSender, pArgs) =>
                                                                 {
                                                                     // Closing with Cancel makes the Closing handler
                                                                     // abort the download.
                                                                     oCancelDialog.Close(TaskDialogResult.Cancel);
                                                                 });

                oCancelButton.Default = true;
                oCancelButton.Text    = Properties.Resources.CheckForUpdate_Cancel;
                oCancelDialog.Controls.Add(oCancelButton);

                var oInnerModel = new
                                     {
                                         progressBar = new TaskDialogProgressBar(),
                                         webClient   = new WebClient()
                                     };

                oInnerModel.progressBar.Minimum = 0;
                oInnerModel.progressBar.Maximum = 100;
                oInnerModel.progressBar.Value   = 0;
                oInnerModel.progressBar.State   = TaskDialogProgressBarState.Normal;
                oCancelDialog.Controls.Add(oInnerModel.progressBar);

                // WebClient raises this event while the download runs; the bar follows the
                // reported percentage from 0 to 100.
                oInnerModel.webClient.DownloadProgressChanged += (pSender, pArgs) =>
                                                                 {
                                                                     oInnerModel.progressBar.Value = pArgs.ProgressPercentage;

                                                                     // Once every expected byte has arrived the text
                                                                     // switches to the finished message instead of the
                                                                     // progress figures.
                                                                     if (pArgs.BytesReceived >= pArgs.TotalBytesToReceive)
                                                                     {
                                                                         oCancelDialog.InstructionText = Properties.Resources.CheckForUpdate_DownloadFinished;
                                                                         oCancelDialog.Text            = string.Empty;
                                                                         return;
                                                                     }

                                                                     // Received and total byte counts are converted to MB
                                                                     // values by UnitFormatter for the progress line.
                                                                     var oReceivedUnit = UnitFormatter.FormatByte(pArgs.BytesReceived, Text.ByteUnit.MB).Value;
                                                                     var oTotalUnit    = UnitFormatter.FormatByte(pArgs.TotalBytesToReceive, Text.ByteUnit.MB).Value;
                                                                     oCancelDialog.Text = string.Format(
                                                                             CultureInfo.CurrentCulture,
                                                                             "{0}\n\n{1}", 
                                                                             Properties.Resources.CheckForUpdate_Downloading0V1To2.FormatString(CoreObject.Product, m_LatestVersion, oModel.filePath),
                                                                             Properties.Resources.CheckForUpdate_Completed0Of1MB.FormatString(oReceivedUnit, oTotalUnit)
                                                                         );
                                                                 };
                oInnerModel.webClient.DownloadFileCompleted +=
                    oAsyncCompletedEventHandlerOrNull ?? (oAsyncCompletedEventHandlerOrNull = (pSender, pArgs) =>
                                                                  {
                                                                      // An error, or a downloaded file of exactly 5 bytes,
                                                                      // counts as a failed download unless the user
                                                                      // cancelled; the progress dialog closes and the
                                                                      // failure dialog offers the download page instead.
                                                                      if (!pArgs.Cancelled && (pArgs.Error != null || new FileInfo(oModel.filePath).Length == 5))
                                                                      {
                                                                          oCancelDialog.Close(TaskDialogResult.Close);
                                                                          CreateAndShowDownloadFailedDialog(oModel.pHandle);
                                                                          return;
                                                                      }

                                                                      // A cancelled download needs no further action,
                                                                      // because the cancel button already closed the
                                                                      // dialog.
                                                                      if (pArgs.Cancelled)
                                                                          return;

                                                                      // Passes the installer path to DeleteAfterReboot
                                                                      // before the installer is started.
                                                                      IO.Files.DeleteAfterReboot(oModel.filePath);

                                                                      oCancelDialog.Close(TaskDialogResult.Close);

                                                                      var oProcessStartInfo = new ProcessStartInfo(oModel.filePath);
                                                                      oProcessStartInfo.UseShellExecute = true;
                                                                      // The runas verb asks Windows for elevation through
                                                                      // UAC, which needs UseShellExecute set to true.
                                                                      oProcessStartInfo.Verb            = "runas";
                                                                      oProcessStartInfo.Arguments       = "/verysilent";

                                                                      // A major-version upgrade passes the key from
                                                                      // GetNewLicenseKey to the installer; a plain update
                                                                      // passes null and adds no password argument.
                                                                      if (oModel.pKey.IsNotNullOrEmpty())
                                                                          oProcessStartInfo.Arguments += " /password=" + oModel.pKey;

                                                                      try
                                                                      {
                                                                          // Declining the elevation prompt makes Process.Start
                                                                          // throw Win32Exception, which is caught here.
                                                                          Process.Start(oProcessStartInfo);
                                                                      }
                                                                      catch (Win32Exception)
                                                                      {
                                                                          // Abgebrochen
                                                                      }
                                                                  });

                // The download starts only once the dialog is open, so the progress and completion
                // handlers always have a shown dialog to update and close.
                oCancelDialog.Opened += (pSender, pArgs) =>
                                  {
                                      // Trial and freeware builds fetch by article number; a full
                                      // version identifies itself with the user ID and product key
                                      // from Armadillo.Instance.
                                      if (CoreObject.ProductType != ProductType.Full)
                                          oInnerModel.webClient.DownloadFileAsync(new Uri(OnServer(cUrlTrialDDL).FormatStringInv(CoreObject.ArticleNumber)), oModel.filePath);
                                      else
                                          oInnerModel.webClient.DownloadFileAsync(new Uri(OnServer(cUrlFullDLL).FormatStringInv(Armadillo.Instance.EmbeddedUserIDAsString(), Armadillo.Instance.ProductKey())), oModel.filePath);
                                  };

                oCancelDialog.Closing += (pSender, pArgs) =>
                                   {
                                       if (pArgs.TaskDialogResult != TaskDialogResult.Cancel)
                                           return;

                                       // Only a user cancel aborts the transfer; the Close used
                                       // after completion or failure leaves the finished WebClient
                                       // alone.
                                       oInnerModel.webClient.CancelAsync();
                                   };

                oCancelDialog.Show();
            }
        }

        /// <summary>
        /// Reports a failed download and sends the user to the download page in the browser when
        /// they confirm with OK.
        /// </summary>
        private static void CreateAndShowDownloadFailedDialog(IntPtr pHandle)
        {
            EventHandler oEventHandlerOrNull = null;

            using (var oDialog = new TaskDialog())
            {
                oDialog.Cancelable        = true;
                oDialog.Caption           = Properties.Resources.CheckForUpdate_0V1.FormatString(CoreObject.Product, CoreObject.VersionShort);
                oDialog.OwnerWindowHandle = pHandle;
                oDialog.StandardButtons   = TaskDialogStandardButtons.Ok;
                oDialog.Icon              = TaskDialogStandardIcon.Error;
                oDialog.StartupLocation   = TaskDialogStartupLocation.CenterOwner;
                oDialog.Text              = Properties.Resources.CheckForUpdate_YouWillNowBeGuidedToOurDownloadArea;
                oDialog.Opened +=
                    oEventHandlerOrNull ?? (oEventHandlerOrNull = (pSender, pArgs) =>
                                                                 {
                                                                     oDialog.Icon            = oDialog.Icon;
                                                                     // The instruction text is set only after the dialog
                                                                     // has opened, together with the icon refresh.
                                                                     oDialog.InstructionText = Properties.Resources.CheckForUpdate_ErrorWhileDownloadingFile;
                                                                 });

                oDialog.Closing += (pSender, pArgs) =>
                                   {
                                       // Closing the window gives Cancel and skips the browser;
                                       // only OK calls VisitSite.
                                       if (pArgs.TaskDialogResult == TaskDialogResult.Ok)
                                           VisitSite();
                                   };

                oDialog.Show();
            }
        }

        /// <summary>
        /// Offers the found update with up to three command links and stores the state of the
        /// regular-check checkbox when the dialog closes.
        /// </summary>
        private static void CreateAndShowUpdateAvailableDialog(IntPtr pHandle)
        {
            var oModel = new
                         {
                             pHandle = pHandle,
                         };
            EventHandler oEventHandlerOrNull2 = null, oEventHandlerOrNull3 = null;
            EventHandler oEventHandlerOrNull4 = null;

            using (var oDialog = new TaskDialog())
            {
                oDialog.Cancelable        = true;
                oDialog.Caption           = Properties.Resources.CheckForUpdate_0V1.FormatString(CoreObject.Product, CoreObject.VersionShort);
                oDialog.OwnerWindowHandle = oModel.pHandle;
                oDialog.StandardButtons   = TaskDialogStandardButtons.None;
                oDialog.Icon              = TaskDialogStandardIcon.Information;
                oDialog.StartupLocation   = TaskDialogStartupLocation.CenterOwner;
                // Uses m_LatestVersion, so the caller must run a successful check before showing
                // this dialog.
                oDialog.Text              = Properties.Resources.CheckForUpdate_ANewerVersion0Of1IsNowAvailable.FormatString(m_LatestVersion, CoreObject.Product);

                oDialog.FooterCheckBoxText    = Properties.Resources.CheckForUpdate_CheckForUpdatesRegularly;
                oDialog.FooterCheckBoxChecked = AutomaticChecksEnabled;

                var oDownloadNowCommandLink = new TaskDialogCommandLink("downloadNowCommandLink", Properties.Resources.CheckForUpdate_DownloadNow + "\n" + Properties.Resources.CheckForUpdate_DownloadAndInstallTheLatestVersionOf0.FormatString(CoreObject.Product));
                oDownloadNowCommandLink.Click += (pSender, pArgs) =>
                                                 {
                                                     // When the current major version is at least the new
                                                     // one, the download starts at once with no license
                                                     // key; for example 3.x against 3.y goes straight to
                                                     // the download, while 3.x against 4.0 needs
                                                     // authorization.
                                                     if (CoreObject.Version.Major >= m_LatestVersion.Major)
                                                     {
                                                         oDialog.Close();
                                                         CreateAndShowDownloadDialog(oModel.pHandle, null);
                                                         return;
                                                     }

                                                     var oTryCount = 0;
                                                     string oNewLicenseKeyOrNull = null;

                                                     // Keeps asking for the password until a key comes
                                                     // back, the user cancels the password form, or the
                                                     // user declines to retry.
                                                     while (oNewLicenseKeyOrNull == null)
                                                     {
                                                         string oPw;

                                                         using (var oForm = new CheckForUpdateAuthorizationRequired())
                                                         {
                                                             // Cancelling the password form leaves the update
                                                             // dialog open so the user can choose another link.
                                                             if (oForm.ShowDialog() == DialogResult.Cancel)
                                                                 return;

                                                             oPw = oForm.Password;
                                                         }

                                                         // A null key means either a No Access reply from the
                                                         // server or a failed request.
                                                         oNewLicenseKeyOrNull = GetNewLicenseKey(oPw);

                                                         if (oNewLicenseKeyOrNull != null)
                                                         {
                                                             oDialog.Close();
                                                             CreateAndShowDownloadDialog(oModel.pHandle, oNewLicenseKeyOrNull);
                                                             break;
                                                         }

                                                         var oLoginResult = MessageBox.Show(
                                                                 Properties.Resources.CheckForUpdate_MajorUpdateAuthorizationRequired_LoginNotSuccessful,
                                                                 Properties.Resources.CheckForUpdate_MajorUpdateAuthorizationRequired_LoginNotSuccessful_Caption,
                                                                 MessageBoxButtons.RetryCancel, 
                                                                 MessageBoxIcon.Error
                                                             );

                                                         // Any answer other than Retry closes the update
                                                         // dialog and opens the download page in the browser.
                                                         if (oLoginResult != DialogResult.Retry)
                                                         {
                                                             oDialog.Close();
                                                             VisitSite();
                                                             return;
                                                         }

                                                         oTryCount++;

                                                         using (new CursorSwitch())
                                                         {
                                                             // Each retry waits one second longer than the last:
                                                             // one second after the first failed login, two after
                                                             // the second, three after the third, with the cursor
                                                             // switched for the wait.
                                                             Thread.Sleep(1000 * oTryCount);
                                                         }
                                                     }
                                                 };

                var oDownloadAreaCommandLink = new TaskDialogCommandLink("downloadAreaCommandLink", Properties.Resources.CheckForUpdate_GoToDownloadArea + "\n" + Properties.Resources.CheckForUpdate_GoToCysarenSoftwareDownloadArea);
                oDownloadAreaCommandLink.Click +=
                    oEventHandlerOrNull2 ?? (oEventHandlerOrNull2 = (pSender, pArgs) =>
                                                                   {
                                                                       oDialog.Close();
                                                                       VisitSite();
                                                                   });

                var oCancelCommandLink = new TaskDialogCommandLink("cancelCommandLink", Properties.Resources.CheckForUpdate_CancelUpdate + "\n" + Properties.Resources.CheckForUpdate_ContinueWorkingWithTheCurrentVersion);
                oCancelCommandLink.Click +=
                    oEventHandlerOrNull3 ?? (oEventHandlerOrNull3 = (pSender, pArgs) =>
                                                                   {
                                                                       // Closes with Ok, so nothing else happens and only
                                                                       // the checkbox state is saved after Show returns.
                                                                       oDialog.Close(TaskDialogResult.Ok);
                                                                   });

                // Freeware builds get no direct download link, only the download area and cancel
                // links.
                if (CoreObject.ProductType != ProductType.Freeware)
                    oDialog.Controls.Add(oDownloadNowCommandLink);

                oDialog.Controls.Add(oDownloadAreaCommandLink);
                oDialog.Controls.Add(oCancelCommandLink);
                
                oDialog.Opened += 
                    oEventHandlerOrNull4 ?? (oEventHandlerOrNull4 = (pSender, pArgs) =>
                                                                 {
                                                                     oDialog.Icon = oDialog.Icon;
                                                                     oDialog.InstructionText = Properties.Resources.CheckForUpdate_UpdateAvailable;
                                                                 });

                oDialog.Show();
                // Show blocks until the dialog closes, so the checkbox value is read after the
                // user has finished with it.
                AutomaticChecksEnabled = oDialog.FooterCheckBoxChecked.Value;
            }
        }

        /// <summary>
        /// Tells the user their version is current and stores the regular-check checkbox state
        /// after the dialog closes.
        /// </summary>
        private static void CreateAndShowUpdateNotAvailableDialog(IntPtr pHandle)
        {
            EventHandler oEventHandlerOrNull = null;

            using (var oDialog = new TaskDialog())
            {
                oDialog.Cancelable            = true;
                oDialog.Caption               = Properties.Resources.CheckForUpdate_0V1.FormatString(CoreObject.Product, CoreObject.VersionShort);
                oDialog.InstructionText       = Properties.Resources.CheckForUpdate_YourVersionIsUpToDate;
                oDialog.OwnerWindowHandle     = pHandle;
                oDialog.StandardButtons       = TaskDialogStandardButtons.Ok;
                oDialog.Icon                  = TaskDialogStandardIcon.Information;
                oDialog.StartupLocation       = TaskDialogStartupLocation.CenterOwner;
                oDialog.Text                  = Properties.Resources.CheckForUpdate_ThereAreNoUpdatesAvailable0.FormatString(CoreObject.Product);
                oDialog.FooterCheckBoxText    = Properties.Resources.CheckForUpdate_CheckForUpdatesRegularly;
                oDialog.FooterCheckBoxChecked = AutomaticChecksEnabled;
                oDialog.Opened +=
                    oEventHandlerOrNull ?? (oEventHandlerOrNull = (pSender, pArgs) =>
                                                                  {
                                                                      oDialog.Icon = oDialog.Icon;
                                                                  });

                oDialog.Show();
                // Runs after the modal Show returns; the setter saves only when the checkbox
                // changed the stored value.
                AutomaticChecksEnabled = oDialog.FooterCheckBoxChecked.Value;
            }
        }

        /// <summary>
        /// Asks the server for a new license key with the user ID, the password and the current
        /// product key, and returns the reply body as the key, or null on a No Access reply or any
        /// error.
        /// </summary>
        private static string GetNewLicenseKey(string pPassword)
        {
            try
            {
                // The password is escaped for use in a query string, and a null password is sent
                // as an empty value.
                var unsignedRequest = WebRequest.Create(new Uri(OnServer(cUrlGetNewLicenseKey).FormatString(Armadillo.Instance.EmbeddedUserIDAsString(), Uri.EscapeDataString(pPassword ?? string.Empty), Armadillo.Instance.ProductKey())));

                // Uses the proxy address from InternetSettingsProxy when it is enabled; otherwise
                // WebRequest keeps its default proxy.
                if (InternetSettingsProxy.IsEnabled)
                    unsignedRequest.Proxy = new WebProxy(InternetSettingsProxy.HttpProxyURL);

                // The request runs inside a CertificateValidationLock built with HttpsCheck, so
                // the response is read under that certificate check.
                using (var pLock = new CertificateValidationLock(HttpsCheck))
                {
                    using (var unsignedResponse = unsignedRequest.GetResponse())
                    {
                        // The loop body always leaves on its first pass, either by returning the
                        // body or by breaking to the null return.
                        while (true)
                        {
                            var unsignedStream = unsignedResponse.GetResponseStream();
                            var unsignedBuffer = unsignedStream.ToArray();
                            var oFileContent = Encoding.ASCII.GetString(unsignedBuffer);

                            // Only a body of exactly No Access, compared case-sensitively after
                            // ASCII decoding, counts as a refusal; any other text becomes the key.
                            if ("No Access".Equals(oFileContent))
                                break;

                            return oFileContent;
                        }

                        return null;
                    }
                }
            }
            catch (Exception oException)
            {
                // A failure here also clears m_LatestVersion, so a later read of LatestVersion
                // runs the version check again.
                m_Exception = oException;
                m_LatestVersion = null;

                // Errors are written to the Windows event log under the product name as the
                // source.
                EventLog.WriteEntry(CoreObject.Product, Properties.Resources.CheckForUpdate_AnErrorOccuredWhileCheckingForUpdate0.FormatString(oException), EventLogEntryType.Error);
            }

            return null;
        }

        /// <summary>
        /// Fetches the latest version number from the server and returns whether it is newer than
        /// the running version, or null when the request or parsing fails.
        /// </summary>
        private static bool? IsUpdateAvailable()
        {
            // At most one read of up to 10 bytes is taken from the response, so the version text
            // must fit in that length.
            byte[] unsignedBuffer = new byte[10];

            // Download
            try
            {
                // The full flag is sent as 1 for full versions and 0 otherwise, so the server can
                // answer per edition.
                var unsignedRequest = WebRequest.Create(new Uri(OnServer(cUrlGetCurrentVersion).FormatString(CoreObject.ArticleNumber, CoreObject.IsFullVersion ? 1 : 0)));

                if (InternetSettingsProxy.IsEnabled)
                    unsignedRequest.Proxy = new WebProxy(InternetSettingsProxy.HttpProxyURL);

                using (var unsignedResponse = unsignedRequest.GetResponse())
                {
                    var unsignedStream = unsignedResponse.GetResponseStream();
                    unsignedStream.Read(unsignedBuffer, 0, unsignedBuffer.Length);
                    var unsignedFileContent = Encoding.ASCII.GetString(unsignedBuffer);
                    // For a reply of 3.41234, splitting at the dot gives 3 and 41234.
                    var unsignedArray       = unsignedFileContent.Split('.');

                    // Continuing the example, the major part parses to 3.
                    var unsignedMajor = int.Parse(unsignedArray[0], CultureInfo.InvariantCulture);
                    // The minor version is only the first character after the dot, so the minor
                    // part is always a single digit; here it is 4.
                    var unsignedMinor = unsignedArray[1][0];
                    // Everything after that character is the build, here 1234, which gives version
                    // 3.4.1234.
                    var unsignedBuild = int.Parse(unsignedArray[1].Substring(1), CultureInfo.InvariantCulture);
                    m_LatestVersion = new Version(unsignedMajor, int.Parse(unsignedMinor.ToString(), CultureInfo.InvariantCulture), unsignedBuild);
                }
            }
            catch (Exception oException)
            {
                // Any failure, including a reply that does not parse, is stored for the failure
                // dialog and logged, and the method returns null.
                m_Exception = oException;
                m_LatestVersion = null;

                EventLog.WriteEntry(CoreObject.Product, Properties.Resources.CheckForUpdate_AnErrorOccuredWhileCheckingForUpdate0.FormatString(oException), EventLogEntryType.Error);

                return null;
            }

            // The revision is dropped so only major, minor and build are compared, matching the
            // three parts parsed from the server.
            var unsignedCurrentVersion = new Version(CoreObject.Version.Major, CoreObject.Version.Minor, CoreObject.Version.Build);
            // Version comparison goes part by part: a current 3.4.1200 against 3.4.1234 returns
            // true, and an equal version returns false.
            return unsignedCurrentVersion < m_LatestVersion;
        }

        /// <summary>
        /// Opens a download page in the default browser, chosen by product type and licensing
        /// state.
        /// </summary>
        private static void VisitSite()
        {
            // German UI cultures get the DE page; every other language gets EN.
            var oLanguage = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName == "de" ? "DE" : "EN";

            switch (CoreObject.ProductType)
            {
                case ProductType.Evaluate:
                case ProductType.Freeware:
                    Process.Start(string.Format(CultureInfo.InvariantCulture, OnServer(cUrlTrialFreewareDownload), oLanguage, CoreObject.ArticleNumber));
                    break;

                case ProductType.Full:
                    // When licensing data from Armadillo.Instance is available, the full version
                    // goes to a direct download page with its user ID and key; otherwise it goes
                    // to the general customers area.
                    if (Armadillo.Instance.IsAvailable())
                        Process.Start(string.Format(CultureInfo.InvariantCulture, OnServer(cUrlFullDownload), Armadillo.Instance.EmbeddedUserIDAsString(), Armadillo.Instance.ProductKey(), oLanguage));
                    else
                        Process.Start(string.Format(CultureInfo.InvariantCulture, OnServer(cUrlCustomersArea), oLanguage));
                    // Product types other than the three listed open nothing.
                    break;
            }
        }

        /// <summary>
        /// Swaps the built-in host prefix for BaseUrl; while BaseUrl keeps its default the URL
        /// comes back unchanged.
        /// </summary>
        private static string OnServer(string pUrl) => pUrl.Replace(cBaseUrl, BaseUrl);

        /// <summary>
        /// Accepts a server certificate only when SslPolicyErrors reports no problem at all, so a
        /// name mismatch, a chain error or a missing certificate each rejects the connection.
        /// </summary>
        private static bool HttpsCheck(object pSender, X509Certificate pCertificate, X509Chain pChain, SslPolicyErrors pSslPolicyErrors)
        {
            return pSslPolicyErrors == SslPolicyErrors.None;
        }

        #endregion
    }
}
