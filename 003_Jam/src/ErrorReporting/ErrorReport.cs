namespace Jam.ErrorReporting
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Configuration;
  using System.IO;
  using System.Linq;
  using System.Security.Permissions;
  using System.Threading;
  using System.Threading.Tasks;
  using System.Windows;
  using System.Windows.Forms;
  using System.Xml.Serialization;

  using Jam.Diagnostics.Logging;
  using Jam.Forms;
  using Jam.IO;
  using Jam.Logging;
  using Jam.Reflection;
  using Jam.Utils;

  /// <summary>Class <see cref="ErrorReport">ErrorReport</see> contains information about an exception and offer a method to send a mail with the exception information.</summary>
  public class ErrorReport
  {
    /// <summary>Name of the file containing information of an error occurred.</summary>
    public const string cReportFile = "ErrorReport-{0}.xml";
    /// <summary>Name of the file containing a screenshot of an error occurred.</summary>
    public const string cScreenshotFile = "ErrorReportScreen-{0}.jpg";
    private const string cErrorReportFolderName = "ErrorReports";
    private static readonly string defaultErrorReportFolder;
    private static readonly TimeSpan reportInterval;
    private static int reportCount;
    private static DateTime lastReportTime;
    private static bool automaticSend;
    private static string errorReportFolder;
    private static Func<Window> errorReportWindowCallback;
    private static bool isHandlingLogError;
    private static bool takesScreenshot;
    private static Version versionOfKernel;
    private static ErrorReportAdditionalInformationCallback additionalInformationCallback;
    private static string applicationName;
    private static SendErrorReportCallback callback;
    private static string emailAddressDestination;
    private static bool silent;
    private static Version versionOfApplication;
    private ExceptionDetail exceptionDetail;
    private string exceptionSummary;
    private bool isTerminating;

    static ErrorReport()
    {
      defaultErrorReportFolder = Path.Combine(Paths.GetProductPath(Environment.SpecialFolder.LocalApplicationData), cErrorReportFolderName);
      reportInterval = TimeSpan.FromMinutes(1d);
      // Starts one interval in the past so the very first report is never suppressed.
      lastReportTime = DateTime.Now.Subtract(reportInterval);
      automaticSend = true;
      takesScreenshot = true;
    }

    private ErrorReport(string pExceptionSummary, ExceptionDetail pExceptionDetail)
    {
      // The settings entry for ErrorReportSettings is added at run time when absent, then settings
      // are reloaded so a previously saved value is picked up.
      if (ReflectionUtils.UserSettings != null)
      {
        if (ReflectionUtils.UserSettings.Properties.Cast<SettingsProperty>().All(e => e.Name != typeof(ErrorReportSettings).Name))
        {
          ReflectionUtils.CreateAndAddSetting(typeof(ErrorReportSettings).Name, typeof(ErrorReportSettings), ReflectionUtils.UserSettings);
          ReflectionUtils.UserSettings.Reload();
        }
      }

      this.ExceptionSummary = pExceptionSummary;
      this.ExceptionDetail = pExceptionDetail;
    }

    /// <summary>Gets or sets the additional information registered callback.</summary>
    /// <value>The additional information registered callback.</value>
    public static ErrorReportAdditionalInformationCallback AdditionalInformationCallback { get => additionalInformationCallback; set => additionalInformationCallback = value; }

    /// <summary>
    /// Gets or sets name of the application.
    /// </summary>
    /// <value>The name of the application.</value>
    public static string ApplicationName { get => applicationName; set => applicationName = value; }

    /// <summary>Gets or sets a value indicating whether e-mails are send automatically.</summary>
    /// <value><c>true</c> if e-mails are send automatically; otherwise, <c>false</c>.</value>
    public static bool AutomaticSend { get => automaticSend; set => automaticSend = value; }

    /// <summary>Gets or sets default callback.</summary>
    /// <value>Default callback.</value>
    public static SendErrorReportCallback Callback { get => callback; set => callback = value; }

    /// <summary>
    /// Gets or sets email address destination.
    /// </summary>
    /// <value>The email address destination.</value>
    public static string EmailAddressDestination { get => emailAddressDestination; set => emailAddressDestination = value; }

    /// <summary>
    /// Gets or sets the error report folder.
    /// </summary>
    /// <value>The error report folder.</value>
    public static string ErrorReportFolder { get => errorReportFolder ??= defaultErrorReportFolder; set => errorReportFolder = value; }

    /// <summary>Gets all saved error reports.</summary>
    /// <value>All saved error reports.</value>
    public static IEnumerable<ExceptionDetail> SavedErrorReports => ExceptionDetail.LoadReports();

    /// <summary>
    /// Gets or sets a value indicating whether <see cref="ErrorReport"/> should save the error report instead displaying it.
    /// </summary>
    /// <value>
    /// <c>true</c> if silent; otherwise, <c>false</c>.
    /// </value>
    [DefaultValue(false)]
    public static bool Silent { get => silent; set => silent = value; }

    /// <summary>Gets or sets a value indicating whether screenshots are taken.</summary>
    /// <value><c>true</c> if screenshots are taken; otherwise, <c>false</c>.</value>
    public static bool TakesScreenshot { get => takesScreenshot && Environment.UserInteractive && !BrineFen.IsService; set => takesScreenshot = value; }

    /// <summary>
    /// Gets or sets the version of application.
    /// </summary>
    /// <value>The version of application.</value>
    public static Version VersionOfApplication { get => versionOfApplication; set => versionOfApplication = value; }

    /// <summary>
    /// Gets or sets the version of kernel.
    /// </summary>
    /// <value>The version of kernel.</value>
    public static Version VersionOfKernel { get => versionOfKernel ??= VersionOfApplication; set => versionOfKernel = value; }

    /// <summary>
    /// Gets or sets the exception details.
    /// </summary>
    /// <value>The exception details.</value>
    public ExceptionDetail ExceptionDetail { get => this.exceptionDetail; private set => this.exceptionDetail = value; }

    /// <summary>
    /// Gets or sets the exception summary.
    /// </summary>
    /// <value>The exception summary.</value>
    public string ExceptionSummary { get => this.exceptionSummary; private set => this.exceptionSummary = value; }

    /// <summary>
    /// Gets or sets a value indicating whether this error report is a fatal error.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this error report is a fatal error; otherwise, <c>false</c>.
    /// </value>
    public bool IsTerminating { get => this.isTerminating; set => this.isTerminating = value; }

    /// <summary>Builds the exception summary.</summary>
    /// <param name="pExceptionObject">The exception object.</param>
    /// <returns>Summary of given exception.</returns>
    public static string BuildExceptionSummary(object pExceptionObject)
    {
      string lMessage;
      // Keeps at most the first two lines of the exception text, the second indented by two
      // spaces. An empty text gives an empty summary.
      var linesMessage = new StringCollectionEx(pExceptionObject.ToString());
      if (linesMessage.Count > 0)
      {
        lMessage = linesMessage[0] + Environment.NewLine;
      }
      else
      {
        lMessage = string.Empty;
      }

      if (linesMessage.Count > 1)
      {
        lMessage = lMessage + "  " + linesMessage[1];
      }

      return lMessage;
    }

    /// <summary>Creates the report.</summary>
    /// <param name="pSender">The object which throws this exception.</param>
    /// <param name="pException">The exception.</param>
    /// <returns>Exception with a summary of this exception.</returns>
    public static ErrorReport CreateReport(object pSender, Exception pException)
    {
      // The exception is wrapped as non-terminating, so reports made this way never end the
      // process.
      var lThreadArgs = new ThreadExceptionEventArgs(pException);
      var lArgs = new UnhandledExceptionEventArgs(lThreadArgs.Exception, false);
      return CreateReport(pSender, lArgs);
    }

    /// <summary>Creates the report.</summary>
    /// <param name="pSender">The object which throws this exception.</param>
    /// <param name="pException">The <see cref="UnhandledExceptionEventArgs"/> instance containing the event data.</param>
    /// <returns>Exception with a summary of this exception.</returns>
    public static ErrorReport CreateReport(object pSender, UnhandledExceptionEventArgs pException)
    {
      var lEventArgs = new EnhancedUnhandledExceptionEventArgs(pException);
      var lException = pException.ExceptionObject;
      // The callback may mark the event handled, and then no report is built, logged or shown.
      Callback?.Invoke(lEventArgs);

      if (lEventArgs.Handled)
      {
        return null;
      }

      var lCallback = AdditionalInformationCallback;
      IDictionary<string, string> lAdditionalInformation = null;
      if (lCallback != null)
      {
        lAdditionalInformation = lCallback();
      }

      if (lAdditionalInformation == null)
      {
        lAdditionalInformation = new Dictionary<string, string>();
      }

      var lMessage = BuildExceptionSummary(lException);
      var lReportData = new ExceptionDetail(lException, lEventArgs, lAdditionalInformation);
      // Logging failures are reported as a new report combining both exceptions. The flag stops a
      // failing logger from recursing into itself without end.
      try
      {
        // Ensures an application event log appender at Error level exists before the detailed
        // record is logged.
        LogErrorEntry();
        Log.LogError(lReportData.ToString());
      }
      catch (Exception lLogException)
      {
        if (!isHandlingLogError)
        {
          isHandlingLogError = true;
          HandleCurrent(null, new AggregateException(lLogException, pException.ExceptionObject as Exception));
        }

        // Reset after every failure so a later, unrelated logging error can be reported again.
        isHandlingLogError = false;
      }

      return new ErrorReport(lMessage, lReportData) { IsTerminating = pException.IsTerminating };
    }

    private static void HandleCurrent(object pSender, Exception pException) => SendReport(CreateReport(pSender, pException));

    /// <summary>Reports an exception that was caught, the same way as an unhandled one that does not end the process.</summary>
    /// <param name="pSender">The object which throws this exception.</param>
    /// <param name="pException">The exception.</param>
    public static void HandleException(object pSender, Exception pException) => HandleCurrent(pSender, pException);

    /// <summary>Initializes the error reporting.</summary>
    /// <param name="pCoreObject">The core library object which contains general information of this library.</param>
    /// <param name="pErrorReportWindowCallback">The callback method to create <see cref="ErrorReportWindow"/>.</param>
    public static void InitErrorReporting(BrineFenObject pCoreObject, Func<Window> pErrorReportWindowCallback)
    {
      errorReportWindowCallback = pErrorReportWindowCallback;
      InitErrorReporting(pCoreObject);
    }

    /// <summary>
    /// Initializes the error reporting.
    /// </summary>
    /// <param name="pCoreObject">The core library object which contains general information of this library.</param>
    public static void InitErrorReporting(BrineFenObject pCoreObject)
    {
      ApplicationName = pCoreObject.Product;
      VersionOfKernel = pCoreObject.Version;
      VersionOfApplication = pCoreObject.Version;

      // Overrides the default folder with one under the product's own local application data path.
      ErrorReportFolder = Path.Combine(Paths.GetProductPath(Environment.SpecialFolder.LocalApplicationData, pCoreObject.Product), "ErrorReports");

      EmailAddressDestination = pCoreObject.ProductMailAddress;
    }

    /// <summary>Handles the current domain unhandled exception.</summary>
    /// <param name="pSender">The object which throws this exception.</param>
    /// <param name="pEventArgs">The <see cref="T:System.UnhandledExceptionEventArgs" /> instance containing the event data.</param>
    public static void OnCurrentDomainUnhandledException(object pSender, UnhandledExceptionEventArgs pEventArgs) => SendReport(CreateReport(pSender, pEventArgs));

    /// <summary>Registers the exception handlers.</summary>
    /// <param name="pEmailAddressDestination">The email address destination of this exception report.</param>
    /// <param name="pSilent">If the exception should be silent handled.</param>
    public static void RegisterExceptionHandlers(string pEmailAddressDestination, bool pSilent)
    {
      Silent = pSilent;
      RegisterExceptionHandlers(pEmailAddressDestination);
    }

    /// <summary>Registers the exception handlers.</summary>
    /// <param name="pEmailAddressDestination">The email address destination of this exception report.</param>
    public static void RegisterExceptionHandlers(string pEmailAddressDestination)
    {
      EmailAddressDestination = pEmailAddressDestination;
      RegisterExceptionHandlers();
    }

    /// <summary>Registers the exception handlers.</summary>
    [SecurityPermissionAttribute(SecurityAction.Demand, Flags = SecurityPermissionFlag.ControlAppDomain)]
    public static void RegisterExceptionHandlers()
    {
      // Covers Windows Forms UI threads, WPF dispatcher, any other thread and unobserved tasks.
      System.Windows.Forms.Application.ThreadException += Application_ThreadException;

      try
      {
        // Throws once a Windows Forms control has been created; the handler is then still attached
        // and the setting stays as it is.
        System.Windows.Forms.Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
      }
      catch (Exception)
      {
      }

      // The WPF hook is attached only when a WPF application already exists at registration time.
      if (System.Windows.Application.Current != null)
      {
        System.Windows.Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
      }

      AppDomain.CurrentDomain.UnhandledException += OnCurrentDomainUnhandledException;
      TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
    }

    /// <summary>
    /// Sends the saved reports.
    /// </summary>
    /// <param name="pSenderAddress">The sender address.</param>
    public static void SendSavedReports(string pSenderAddress = null) => ErrorReportSending.SendReportMail(SavedErrorReports, EmailAddressDestination, pSenderAddress);

    /// <summary>Saves the error report settings object.</summary>
    /// <param name="pErrorReportSettings">Object contains error report settings which should be saved.</param>
    public static void SaveErrorReportSettingsObject(ErrorReportSettings pErrorReportSettings)
    {
      // Without user settings, nothing is stored and no error is raised.
      if (ReflectionUtils.UserSettings == null)
      {
        return;
      }

      try
      {
        ReflectionUtils.UserSettings[typeof(ErrorReportSettings).Name] = pErrorReportSettings;
        ReflectionUtils.UserSettings.Save();
      }
      catch (SettingsPropertyNotFoundException)
      {
      }
    }

    /// <summary>Loads the error report settings object.</summary>
    /// <returns>Object contains error report settings which was saved before.</returns>
    public static ErrorReportSettings LoadErrorReportSettingsObject()
    {
      // Returns null when there are no user settings or the entry was never created.
      if (ReflectionUtils.UserSettings == null)
      {
        return null;
      }

      try
      {
        return (ErrorReportSettings)ReflectionUtils.UserSettings[typeof(ErrorReportSettings).Name];
      }
      catch (SettingsPropertyNotFoundException)
      {
      }

      return null;
    }

    private static void Current_DispatcherUnhandledException(object pSender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs pEventArgs)
    {
      OnCurrentDomainUnhandledException(pSender, new UnhandledExceptionEventArgs(pEventArgs.Exception, false));
      // Marks the exception handled so the WPF application keeps running after the report.
      pEventArgs.Handled = true;
    }

    private static void LogErrorEntry()
    {
      // Only appenders writing to the application log count; an EventLogAppender with another log
      // does not stop a new one being added.
      var lEventLogAppender = Log.Appenders.Where(e => e is EventLogAppender).Cast<EventLogAppender>().Where(e => e.UseApplicationLog);
      if (!lEventLogAppender.Any())
      {
        var logAppender = new EventLogAppender
        {
          LogLevel = LogLevel.Error,
          UseApplicationLog = true
        };

        Log.Appenders.Add(logAppender);
      }
    }

    private static void SendReport(ErrorReport pReport)
    {
      if (pReport == null)
      {
        return;
      }

      // In silent mode no window is shown; the report is sent or saved straight away, and a fatal
      // error ends the process with exit code -1. Silent reports skip the two-per-minute limit.
      if (Silent)
      {
        HandleReportError(pReport);

        if (pReport.IsTerminating)
        {
          Environment.Exit(-1);
        }

        return;
      }

      // Services get no window; outside silent mode their reports are only logged by CreateReport.
      if (!BrineFen.IsService)
      {
        SendReportInternal(pReport);
      }
    }

    /// <summary>
    /// Allows at most two report windows per minute; further reports inside that window are
    /// dropped, not queued. The counter resets only once a full interval has passed since the last
    /// accepted report.
    /// </summary>
    private static void SendReportInternal(ErrorReport pReport)
    {
      // Because the static constructor sets lastReportTime one interval in the past, the first
      // report always resets the count. Example: accepted reports at 10:00:00 and 10:00:20 block a
      // third at 10:00:50, and a report after 10:01:20 starts counting from zero again.
      if (lastReportTime.Add(reportInterval) < DateTime.Now)
      {
        reportCount = 0;
      }

      if (reportCount >= 2)
      {
        return;
      }

      reportCount++;
      lastReportTime = DateTime.Now;

      // Without a window callback the report is handled as in silent mode.
      if (errorReportWindowCallback == null)
      {
        HandleReportError(pReport);
        return;
      }

      // The window runs on its own STA thread with its own dispatcher, because WPF windows need an
      // STA thread and the failing thread may have none or may be unusable.
      var thread = new Thread(() =>
      {
        // errorReportWindowCallback is set only by the InitErrorReporting overload that takes it;
        // the check above ensures it is set here.
        var lErrorHandler = errorReportWindowCallback();
        lErrorHandler.Closed += delegate
        {
          // A fatal report ends the process only after the user closes the window, so the report
          // can still be read or sent first.
          if (pReport.IsTerminating)
          {
            lErrorHandler.Dispatcher.InvokeShutdown();
            Environment.Exit(-1);
          }
        };

        SendErrorReport(pReport, lErrorHandler);

        // For a fatal report ShowDialog already blocks until close and Exit follows, so a
        // dispatcher loop is run only for non-fatal reports to keep the thread alive.
        if (!pReport.IsTerminating)
        {
          System.Windows.Threading.Dispatcher.Run();
        }
      });
      thread.SetApartmentState(ApartmentState.STA);
      // As a background thread, a non-fatal report window never keeps the process alive after the
      // application exits.
      thread.IsBackground = true;
      thread.Start();

      // Joining keeps the terminating thread from returning to the runtime, which would end the
      // process before the window is shown.
      if (pReport.IsTerminating)
      {
        thread.Join();
      }
    }

    private static void Application_ThreadException(object pSender, ThreadExceptionEventArgs pEventArgs) => OnCurrentDomainUnhandledException(pSender, new UnhandledExceptionEventArgs(pEventArgs.Exception, false));

    private static void HandleReportError(ErrorReport pReport)
    {
      var lViewModel = new ErrorReportViewModel(pReport, true);
      // Without automatic sending, silent reports are only saved for a later SendSavedReports
      // call.
      if (AutomaticSend)
      {
        lViewModel.SendReport();
        return;
      }

      lViewModel.SaveReport();
    }

    private static void TaskScheduler_UnobservedTaskException(object pSender, UnobservedTaskExceptionEventArgs pEventArgs)
    {
      // The report is never fatal for an unobserved task exception; SetObserved afterwards
      // keeps the runtime from treating it as an unhandled error.
      OnCurrentDomainUnhandledException(pSender, new UnhandledExceptionEventArgs(pEventArgs.Exception, false));
      pEventArgs.SetObserved();
    }

    private static void SendErrorReport(ErrorReport pReport, Window pErrorHandler)
    {
      var lViewModel = new ErrorReportViewModel(pReport);

      pErrorHandler.DataContext = lViewModel;
      pErrorHandler.ShowDialog();
    }
  }
}
