namespace Jam.ErrorReporting
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Input;
    using ExtensionMethods;
    using Jam.Observables;
    using Utils;
    using Properties;

    /// <summary>
    /// Provides a view model containing info's about an occured Exception as well as an User input description.
    /// </summary>
    public class ErrorReportViewModel : ObservableObject
    {
        #region Members

        /// <summary>
        /// Instance of a <see cref="System.Drawing.Bitmap"/>. This instance is exposed via the class
        /// property <see cref="AppIcon"/>. See properties section for more informations.
        /// </summary>
        /// <seealso cref="AppIcon"/>
        private Bitmap appIcon;

        /// <summary>
        /// Instance of a <see cref="System.Windows.Input.ICommand"/>. This instance is exposed via the class
        /// property < see cref="ClosePreviewCommand"/>. See properties section for more informations.
        /// </summary>
        private ICommand closePreviewCommand;

        /// <summary>
        /// Instance of a <see cref="System.Windows.Input.ICommand"/>. This instance is exposed via the class
        /// property < see cref="CopyToClipboardCommand"/>. See properties section for more informations.
        /// </summary>
        private ICommand copyToClipboardCommand;

        /// <summary>
        /// Instance of a <see cref="System.Windows.Input.ICommand"/>. This instance is exposed via the class
        /// property < see cref="DontSendCommand"/>. See properties section for more informations.
        /// </summary>
        private ICommand dontSendCommand;

        /// <summary>
        /// Contains the destination email account to transmit the reports.
        /// </summary>
        private string emailAddressDestination;

        /// <summary>
        /// Instance of a <see cref="Jam.ErrorReporting.ExceptionDetail"/> class. This
        /// instance is exposed via the class property <see cref="ExceptionDetail"/>. See
        /// properties section for more informations.
        /// </summary>
        private ExceptionDetail exceptionDetail;

        /// <summary>
        /// Instance of a <see cref="System.String"/>. This instance is exposed via the class
        /// property <see cref="ExceptionSummary"/>. See properties section for more informations.
        /// </summary>
        private string exceptionSummary;

        /// <summary>
        /// Instance of a <see cref="System.Windows.Input.ICommand"/>. This instance is exposed via the class
        /// property < see cref="FinishAndSendCommand"/>. See properties section for more informations.
        /// </summary>
        private ICommand finishAndSendCommand;

        /// <summary>
        /// Instance of a <see cref="System.Boolean"/>. This instance is exposed via the class
        /// property < see cref="IsAppendScreenshotIsAllowed"/>. See properties section for more informations.
        /// </summary>
        private bool isAppendScreenshotIsAllowed = ErrorReport.TakesScreenshot;

        /// <summary>
        /// Instance of a <see cref="System.Boolean"/>. This instance is exposed via the class
        /// property <see cref="IsDetailsVisible"/>. See properties section for more informations.
        /// </summary>
        private bool isDetailsVisible;

        /// <summary>
        /// Instance of a <see cref="System.Boolean"/>. This instance is exposed via the class
        /// property <see cref="IsEmailVisible"/>. See properties section for more informations.
        /// </summary>
        private bool isEmailVisible;

        /// <summary>
        /// Instance of a <see cref="System.Boolean"/>. This instance is exposed via the class
        /// property <see cref="IsMainVisible"/>. See properties section for more informations.
        /// </summary>
        private bool isMainVisible;

        /// <summary>
        /// Instance of a <see cref="System.Boolean"/>. This instance is exposed via the class
        /// property <see cref="IsScreenshotPreviewVisible"/>. See properties section for more informations.
        /// </summary>
        private bool isScreenshotPreviewVisible;

        /// <summary>
        /// Instance of a <see cref="System.Windows.Input.ICommand"/>. This instance is exposed via the class
        /// property < see cref="PreviewScreenshotCommand"/>. See properties section for more informations.
        /// </summary>
        private ICommand previewScreenshotCommand;

        /// <summary>
        /// Instance of a <see cref="System.Windows.Input.ICommand"/>. This instance is exposed via the class
        /// property < see cref="SendCommand"/>. See properties section for more informations.
        /// </summary>
        private ICommand sendCommand;

        /// <summary>
        /// Instance of a <see cref="System.Windows.Input.ICommand"/>. This instance is exposed via the class
        /// property < see cref="ShowDetailsCommand"/>. See properties section for more informations.
        /// </summary>
        private ICommand showDetailsCommand;

        /// <summary>
        /// Instance of a <see cref="System.Boolean"/>. This instance is exposed property <see cref="Jam.ErrorReporting.ErrorReportViewModel.Silent"/>.
        /// </summary>
        private bool silent;

        #endregion Members

        #region c'tors and finalizer

        /// <summary>
        /// Standard c'tor of <see cref="Jam.ErrorReporting.ErrorReportViewModel"/>. 
        /// </summary>
        public ErrorReportViewModel()
        {
            this.isMainVisible = true;
            // Every instance starts with the global ErrorReport.TakesScreenshot setting until
            // IsAppendScreenshotIsAllowed is set.
            this.isAppendScreenshotIsAllowed = ErrorReport.TakesScreenshot;
            try
            {
                // GetEntryAssembly can return null when hosted from unmanaged code, and extracting
                // the icon can fail; either way the catch below leaves appIcon null so AppIcon
                // supplies the logo.
                string exeFile = Assembly.GetEntryAssembly().Location;
                this.appIcon = Icon.ExtractAssociatedIcon(exeFile).ToBitmap();
            }
            catch (Exception ex)
            {
                // A null icon is not final: the AppIcon getter replaces it with the built-in logo
                // on first read.
                this.appIcon = null;
            }
        }

        /// <summary>
        /// C'tor of <see cref="Jam.ErrorReporting.ErrorReportViewModel"/>.
        /// </summary>
        /// <param name="pReport">Source <see cref="Jam.ErrorReporting.ErrorReport"/> class to
        /// used to fill the property values.</param>
        public ErrorReportViewModel(ErrorReport pReport)
            : this(pReport, false)
        {
        }

        /// <summary>
        /// C'tor of <see cref="Jam.ErrorReporting.ErrorReportViewModel"/>.
        /// </summary>
        /// <param name="pReport">Source <see cref="Jam.ErrorReporting.ErrorReport"/> class to
        /// used to fill the property values.</param>
        /// <param name="pIsSilent"><see cref="System.Boolean"/> value to indicate, whether the <see cref="Silent"/> property should
        /// be enabled or not. This property indicates that no user settings are used and no messagebox is displayed after sending the report. </param>
        public ErrorReportViewModel(ErrorReport pReport, bool pIsSilent)
            : this()
        {
            this.exceptionSummary = pReport.ExceptionSummary;
            this.exceptionDetail = pReport.ExceptionDetail;
            this.emailAddressDestination = ErrorReport.EmailAddressDestination;
            // Silent has to be set before the check below, because the check reads the property
            // rather than the parameter.
            this.Silent = pIsSilent;
            // Settings are only consulted when not silent and a detail object exists; a null
            // ExceptionDetail here would otherwise throw on the UserEmail assignment below.
            if (this.Silent == false && this.ExceptionDetail != null)
            {
                ErrorReportSettings errorReportSettings = ErrorReport.LoadErrorReportSettingsObject();
                // A stored address wins only when it is non-empty; an empty stored value falls
                // back to the environment's sender address, the same as having no settings at all.
                if (ObjectExtensions.IsNotNull(errorReportSettings) && errorReportSettings.UserMailAddress.IsNotNullOrEmpty())
                {
                    this.ExceptionDetail.UserEmail = errorReportSettings.UserMailAddress;
                }
                else
                {
                    this.ExceptionDetail.UserEmail = EnvironmentUtils.UserSenderAddress;
                }
            }
        }

        #endregion c'tors and finalizer

        #region Properties

        /// <summary>
        /// Property holding the AppIcon as <see cref="System.Drawing.Bitmap"/>. If no icon image
        /// is already defined the standard logo will returned. 
        /// </summary>
        public Bitmap AppIcon
        {
            get
            {
                // The fallback is stored back into the field, so after the first read appIcon is
                // never null and the setter's change check compares against the logo.
                this.appIcon = this.appIcon ?? Resources.CYSAREN_Logo_150;
                return this.appIcon;
            }

            set
            {
                if (this.appIcon != value)
                {
                    this.appIcon = value;
                    this.OnPropertyChanged(() => this.AppIcon);
                }
            }
        }

        /// <summary>
        /// Property for accessing the application name of the <see cref="Jam.ErrorReporting.ExceptionDetail"/>.
        /// </summary>
        public string ApplicationName
        {
            get
            {
                // This and the other pass-through properties dereference ExceptionDetail without a
                // check, so they throw when the view model was built without a report.
                return this.ExceptionDetail.AppInfo.ApplicationName;
            }

            set
            {
                if (this.ExceptionDetail.AppInfo.ApplicationName != value)
                {
                    this.ExceptionDetail.AppInfo.ApplicationName = value;
                    this.OnPropertyChanged(() => this.ApplicationName);
                }
            }
        }

        /// <summary>
        /// Property for accessing the command to close the preview of the screenshot.
        /// </summary>
        public ICommand ClosePreviewCommand
        {
            // Commands are created lazily on first read and cached in the field; assigning a new
            // command through the setter replaces the cached one and notifies the view.
            get => this.closePreviewCommand = this.closePreviewCommand ?? new RelayCommand(p => this.IsScreenshotPreviewVisible = false, p => true);

            set
            {
                if (this.closePreviewCommand != value)
                {
                    this.closePreviewCommand = value;
                    this.OnPropertyChanged(() => this.ClosePreviewCommand);
                }
            }
        }

        /// <summary>
        /// Property for accessing the command to copy the report to the clipboard.
        /// </summary>
        public ICommand CopyToClipboardCommand
        {
            get => this.copyToClipboardCommand = this.copyToClipboardCommand ?? new RelayCommand(
                       p =>
                       {
                           ErrorReportViewModel.CopyStringToClipboardWithRetry(this.ExceptionDetail.ToString());
                       },
                       p => true);

            set
            {
                if (this.copyToClipboardCommand != value)
                {
                    this.copyToClipboardCommand = value;
                    this.OnPropertyChanged(() => this.CopyToClipboardCommand);
                }
            }
        }

        /// <summary>
        /// Property for accessing the command to close the dialog without sending the report.
        /// </summary>
        public ICommand DontSendCommand
        {
            // The action is empty on purpose of the view model: closing the dialog is left to
            // whoever binds the command, and nothing is saved or sent.
            get => this.dontSendCommand = this.dontSendCommand ?? new RelayCommand(p => { }, p => true);

            set
            {
                if (this.dontSendCommand != value)
                {
                    this.dontSendCommand = value;
                    this.OnPropertyChanged(() => this.DontSendCommand);
                }
            }
        }

        /// <summary>
        /// Method to copy a text into the clipboard, or retries once
        /// in case of a <see cref="COMException"/> when caught.
        /// </summary>
        /// <param name="pTextToCopy">The <see cref="string"/> to copy to the clipboard.</param>
        public static void CopyStringToClipboardWithRetry(string pTextToCopy)
        {
            try
            {
                // The clipboard may be held open by another process, which surfaces as a
                // COMException; one immediate retry is made, and a second failure propagates to
                // the command caller.
                Clipboard.SetData(DataFormats.Text, pTextToCopy);
            }
            catch (COMException ex)
            {
                Clipboard.SetData(DataFormats.Text, pTextToCopy);
            }
        }

        /// <summary>
        /// Property for accessing the email address of the report user.
        /// </summary>
        public string EmailAddress
        {
            get
            {
                return this.ExceptionDetail.UserEmail;
            }

            set
            {
                if (this.ExceptionDetail.UserEmail != value)
                {
                    this.ExceptionDetail.UserEmail = value;
                    this.OnPropertyChanged(() => this.EmailAddress);
                }
            }
        }

        /// <summary>
        /// Property for accessing the email address of the recipient which should receive the error report mail.
        /// </summary>
        public string EmailAddressDestination
        {
            get
            {
                return this.emailAddressDestination;
            }

            set
            {
                if (this.emailAddressDestination != value)
                {
                    this.emailAddressDestination = value;
                    this.OnPropertyChanged(() => this.EmailAddressDestination);
                }
            }
        }

        /// <summary>
        /// Property for accessing instance of <see cref="Jam.ErrorReporting.ExceptionDetail"/>.
        /// </summary>
        public ExceptionDetail ExceptionDetail
        {
            get
            {
                return this.exceptionDetail;
            }

            set
            {
                if (this.exceptionDetail != value)
                {
                    this.exceptionDetail = value;
                    this.OnPropertyChanged(() => this.ExceptionDetail);
                }
            }
        }

        /// <summary>
        /// Property for accessing instance of <see cref="System.String"/>.
        /// </summary>
        public string ExceptionSummary
        {
            get
            {
                return this.exceptionSummary;
            }

            set
            {
                if (this.exceptionSummary != value)
                {
                    this.exceptionSummary = value;
                    this.OnPropertyChanged(() => this.ExceptionSummary);
                }
            }
        }

        /// <summary>
        /// Property for accessing the command to send the error report and then close the dialog.
        /// </summary>
        public ICommand FinishAndSendCommand
        {
            // This command has no predicate, so CanExecute is always true; SendReport runs
            // synchronously and may show a message box before returning.
            get => this.finishAndSendCommand = this.finishAndSendCommand ?? new RelayCommand(p => this.SendReport());

            set
            {
                if (this.finishAndSendCommand != value)
                {
                    this.finishAndSendCommand = value;
                    this.OnPropertyChanged(() => this.FinishAndSendCommand);
                }
            }
        }

        /// <summary>
        /// Property for accessing the state whether a screenshot may be appended to the report.
        /// </summary>
        public bool IsAppendScreenshotIsAllowed
        {
            get
            {
                return this.isAppendScreenshotIsAllowed;
            }

            set
            {
                if (this.isAppendScreenshotIsAllowed != value)
                {
                    this.isAppendScreenshotIsAllowed = value;
                    this.OnPropertyChanged(() => this.IsAppendScreenshotIsAllowed);
                }
            }
        }

        /// <summary>
        /// Property for accessing the flag when the details should be shown.
        /// </summary>
        public bool IsDetailsVisible
        {
            get
            {
                return this.isDetailsVisible;
            }

            set
            {
                if (this.isDetailsVisible != value)
                {
                    this.isDetailsVisible = value;
                    this.OnPropertyChanged(() => this.IsDetailsVisible);
                }
            }
        }

        /// <summary>
        /// Property for accessing the flag when the email address should be shown.
        /// </summary>
        public bool IsEmailVisible
        {
            get
            {
                return this.isEmailVisible;
            }

            set
            {
                if (this.isEmailVisible != value)
                {
                    this.isEmailVisible = value;
                    this.OnPropertyChanged(() => this.IsEmailVisible);
                }
            }
        }

        /// <summary>
        /// Property for accessing the flag when the main content should be shown.
        /// </summary>
        public bool IsMainVisible
        {
            get
            {
                return this.isMainVisible;
            }

            set
            {
                if (this.isMainVisible != value)
                {
                    this.isMainVisible = value;
                    this.OnPropertyChanged(() => this.IsMainVisible);
                }
            }
        }

        /// <summary>
        /// Property for accessing the flag when the screenshot preview should be shown.
        /// </summary>
        public bool IsScreenshotPreviewVisible
        {
            get
            {
                return this.isScreenshotPreviewVisible;
            }

            set
            {
                if (this.isScreenshotPreviewVisible != value)
                {
                    this.isScreenshotPreviewVisible = value;
                    this.OnPropertyChanged(() => this.IsScreenshotPreviewVisible);
                }
            }
        }

        /// <summary>
        /// Property for accessing the command to preview the screenshot.
        /// </summary>
        public ICommand PreviewScreenshotCommand
        {
            get => this.previewScreenshotCommand = this.previewScreenshotCommand ?? new RelayCommand(p => this.IsScreenshotPreviewVisible = true, p => true);

            set
            {
                if (this.previewScreenshotCommand != value)
                {
                    this.previewScreenshotCommand = value;
                    this.OnPropertyChanged(() => this.PreviewScreenshotCommand);
                }
            }
        }

        /// <summary>
        /// Property for accessing the screenshot.
        /// </summary>
        public Bitmap Screenshot
        {
            get
            {
                // Read-only with no change notification, so a view bound here does not update when
                // SendReport clears the screenshot.
                return this.ExceptionDetail.Screenshot;
            }
        }

        /// <summary>
        /// Property for accessing the command to switch to the email input.
        /// </summary>
        public ICommand SendCommand
        {
            get => this.sendCommand = this.sendCommand ?? new RelayCommand(
                       p =>
                       {
                           // Only the main or details page moves to the e-mail page; invoked while
                           // already on the e-mail page, the command does nothing.
                           if (this.IsMainVisible || this.IsDetailsVisible)
                           {
                               // Exactly one of the three page flags is left true after this
                               // block, matching ShowDetailsCommand, so the view shows a single
                               // page at a time.
                               this.IsMainVisible = false;
                               this.IsEmailVisible = true;
                               this.IsDetailsVisible = false;
                           }
                       },
                       p => true);

            set
            {
                if (this.sendCommand != value)
                {
                    this.sendCommand = value;
                    this.OnPropertyChanged(() => this.SendCommand);
                }
            }
        }

        /// <summary>
        /// Property for accessing the command to show the details.
        /// </summary>
        public ICommand ShowDetailsCommand
        {
            get => this.showDetailsCommand = this.showDetailsCommand ?? new RelayCommand(
                       p =>
                       {
                           this.IsMainVisible = false;
                           this.IsEmailVisible = false;
                           this.IsDetailsVisible = true;
                       },
                       p => true);

            set
            {
                if (this.showDetailsCommand != value)
                {
                    this.showDetailsCommand = value;
                    this.OnPropertyChanged(() => this.ShowDetailsCommand);
                }
            }
        }

        /// <summary>
        /// Property for accessing instance of <see cref="System.Boolean"/>.
        /// </summary>
        /// <value>Default value is <c>false</c>.</value>
        [DefaultValue(false)]
        public bool Silent
        {
            get
            {
                return this.silent;
            }

            set
            {
                // Unlike the other properties this setter raises no change notification, and it
                // only matters for the next SendReport call.
                this.silent = value;
            }
        }

        /// <summary>
        /// Property for accessing the details of a user input via window.
        /// </summary>
        public string UserDescription
        {
            get
            {
                return this.ExceptionDetail.UserDescription;
            }

            set
            {
                if (this.ExceptionDetail.UserDescription != value)
                {
                    this.ExceptionDetail.UserDescription = value;
                    this.OnPropertyChanged(() => this.UserDescription);
                }
            }
        }

        #endregion Properties

        #region Methods - Public

        /// <summary>
        /// Saves the current content of the error report within the current user's profile directory.
        /// </summary>
        public void SaveReport()
        {
            // Saving goes through ExceptionDetail and uses whatever screenshot it still holds;
            // SendReport clears that first when screenshots are not allowed.
            this.ExceptionDetail.SaveReport();
        }

        /// <summary>
        /// Sends the saved error reports to the destination email address.
        /// </summary>
        public void SendReport()
        {
            if (this.IsAppendScreenshotIsAllowed == false)
            {
                // Clearing the screenshot here, before SaveReport, keeps it out of both the saved
                // report and the mail; it stays cleared even if the user later allows screenshots
                // again.
                this.ExceptionDetail.Screenshot = null;
            }

            this.SaveReport();
            // All saved reports are loaded and mailed, not only the current one, so reports saved
            // in earlier sessions go out together with this one.
            bool sendingResult = ErrorReportSending.SendReportMail(ExceptionDetail.LoadReports().ToList(), this.EmailAddressDestination, null);

            // Silent mode returns before the settings are written, so neither the user's e-mail
            // address nor the result message box is produced; the send itself has already
            // happened.
            if (this.Silent)
            {
                return;
            }

            // The address is remembered whether or not sending succeeded, so a mistyped address
            // will also be offered again next time.
            ErrorReportSettings errorReportSettings = new ErrorReportSettings { UserMailAddress = this.ExceptionDetail.UserEmail };
            ErrorReport.SaveErrorReportSettingsObject(errorReportSettings);

            if (sendingResult == true)
            {
                MessageBox.Show(Resources.SendErrorReportSuccessfulllySentEmail, Resources.SendErrorReportSuccessfulllySentEmailHeader, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show(Resources.SendErrorReportErrorSendingEmail, Resources.SendErrorReportErrorSendingEmailHeader, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion Methods - Public

        #region Nested types

        /// <summary>
        /// Simple <see cref="System.Windows.Input.ICommand"/> implementation delegating to an action and an optional predicate.
        /// </summary>
        private class RelayCommand : ICommand
        {
            /// <summary>
            /// Optional predicate deciding whether the command can be executed.
            /// </summary>
            private readonly Predicate<object> canExecute;

            /// <summary>
            /// Action to run when the command is executed.
            /// </summary>
            private readonly Action<object> execute;

            /// <summary>
            /// C'tor of <see cref="RelayCommand"/> which can always be executed.
            /// </summary>
            /// <param name="pExecute">Action to run when the command is executed.</param>
            public RelayCommand(Action<object> pExecute)
                : this(pExecute, null)
            {
            }

            /// <summary>
            /// C'tor of <see cref="RelayCommand"/>.
            /// </summary>
            /// <param name="pExecute">Action to run when the command is executed.</param>
            /// <param name="pCanExecute">Predicate deciding whether the command can be executed.</param>
            public RelayCommand(Action<object> pExecute, Predicate<object> pCanExecute)
            {
                // Rejecting a null action here keeps Execute from failing later with a less direct
                // NullReferenceException.
                if (pExecute == null)
                {
                    throw new ArgumentNullException(nameof(pExecute));
                }

                this.execute = pExecute;
                this.canExecute = pCanExecute;
            }

            /// <summary>
            /// Occurs when the command manager requeries the execution state.
            /// </summary>
            public event EventHandler CanExecuteChanged
            {
                add
                {
                    // Subscribers are attached to CommandManager.RequerySuggested, so WPF
                    // re-queries CanExecute on its own input events rather than on an explicit
                    // raise from this class.
                    CommandManager.RequerySuggested += value;
                }

                remove
                {
                    CommandManager.RequerySuggested -= value;
                }
            }

            /// <summary>
            /// Returns whether the command can be executed.
            /// </summary>
            /// <param name="pParameter">The command parameter.</param>
            /// <returns><c>true</c> if no predicate is set or the predicate allows it.</returns>
            public bool CanExecute(object pParameter)
            {
                // A missing predicate means the command is always executable; the parameter is
                // passed through unchanged.
                return this.canExecute == null || this.canExecute(pParameter);
            }

            /// <summary>
            /// Executes the command.
            /// </summary>
            /// <param name="pParameter">The command parameter.</param>
            public void Execute(object pParameter)
            {
                this.execute(pParameter);
            }
        }

        #endregion Nested types
    }
}
