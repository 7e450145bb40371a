namespace Jam.Interop
{
  using System;
  using System.Diagnostics;
  using System.Globalization;
  using System.Runtime.CompilerServices;
  using System.Runtime.ExceptionServices;
  using System.Runtime.InteropServices;
  using System.Security.Permissions;
  using System.Threading;
  using System.Windows;
  using System.Windows.Markup;
  using System.Windows.Threading;
  using Jam.Interop.Properties;

  #region Interface: IBrineFenCOMObject

  /// <summary>
  /// The interface and class GUIDs are what registered COM clients bind to, so they must stay
  /// unchanged while such clients exist.
  /// </summary>
  [
    Guid("75E33F83-DAD7-4758-82FD-D10C3A175E3F"),
    ComVisible(true),
  ]
  public interface IBrineFenCOMObject
  {
    void Initialize();

    /// <summary>
    /// Setting this also fixes the thread on which the host sink is called, so set it from the
    /// thread whose dispatcher should deliver exception callbacks.
    /// </summary>
    IInteropEvents Events { get; set; }

    void HandleException(Exception pException);

    void DoOnException(IDotNetCOMExceptionWrapper pExceptionWrapper);

    void SetPreferredLanguage(string pLangID);

    void RaiseDebuggerQuery();

    string Product { get; set; }

    string ProductVarName { get; set; }

    [Obsolete(
      "There seems to be no possibility to set/use this property. Contact me, if required. (28.02.2017 -jdoe)")]
    string ProductMailAddress { get; set; }

    [Obsolete(
      "There seems to be no possibility to set/use this property. Contact me, if required. (28.02.2017 -jdoe)")]
    string ProductPage { get; set; }

    int ArticleGroupId { get; set; }

    int ArticleNumber { get; set; }

    string Edition { get; set; }

    Version Version { get; set; }

    string VersionStr { get; set; }

    string ExtendedVersionInfo { get; set; }
  }

  #endregion

  #region COM Object BrineFenCOMObject

  [
    ComVisible(true),
    ComEventReference(typeof(IInteropEvents)),
    ComDefaultInterface(typeof(IBrineFenCOMObject)),
    ClassInterface(ClassInterfaceType.None),
    Guid("FC8E5DD2-F5D5-4D29-957A-41EB02D3F0B8"),
    ProgId("Cysaren.Interop.BrineFenCOMObject"),
  ]
  public class BrineFenCOMObject : IBrineFenCOMObject
  {
    /// <summary>
    /// The object the host initialized last (Initialize sets it), or one created on first access to
    /// Instance; the static exception handlers always report through this object.
    /// </summary>
    private static BrineFenCOMObject instance;
    /// <summary>
    /// Becomes true only after every handler in RegisterExceptionHandlers has been attached.
    /// </summary>
    private static bool applicationMessagingInitialized = false;

    private Dispatcher dispatcher;
    private IInteropEvents myEvents;
    private string mProductMailAddress;
    private string mProductPage;

    /// <summary>
    ///   Gets the instance.
    /// </summary>
    /// <value>The instance.</value>
    public static BrineFenCOMObject Instance
    {
      get {
        if ((instance == null))
        {
          instance = new BrineFenCOMObject();
        }

        return instance;
      }
    }

    #region IBrineFenCOMObject Members

    /// <summary>
    ///   Assigns or fetches a object's ArticleGroupId
    /// </summary>
    public int ArticleGroupId {
      get { return BrineFen.CoreObject.ArticleGroupId; }
      set { BrineFen.CoreObject.ArticleGroupId = value; }
    }

    /// <summary>
    ///   Assigns or fetches a object's ArticleNumber
    /// </summary>
    /// <value>The article number.</value>
    public int ArticleNumber {
      get { return BrineFen.CoreObject.ArticleNumber; }
      set { BrineFen.CoreObject.ArticleNumber = value; }
    }

    /// <summary>
    ///   Assigns or fetches a object's edition
    /// </summary>
    /// <value>The edition.</value>
    public string Edition {
      get { return BrineFen.CoreObject.Edition; }
      set { BrineFen.CoreObject.Edition = value; }
    }

    /// <summary>
    ///   Used to set one <see cref="IInteropEvents" /> interface for event handling in unmanaged clients.
    /// </summary>
    /// <value>The events.</value>
    public IInteropEvents Events {
      get { return myEvents; }
      set {
        myEvents = value;
        // DoOnException later invokes the sink through this dispatcher, so the thread that sets
        // Events is the one that receives the DotNetException callback.
        dispatcher = Dispatcher.CurrentDispatcher;
      }
    }

    /// <summary>
    ///   Assigns or fetches a object's extended version info to describe a private state
    /// </summary>
    /// <value>Empty string (default) or any text considered to describe a internal release state or similar.</value>
    public string ExtendedVersionInfo {
      get { return BrineFen.CoreObject.ExtendedVersionInfo; }
      set { BrineFen.CoreObject.ExtendedVersionInfo = value; }
    }

    /// <summary>
    ///   Assigns or fetches a object's product name
    /// </summary>
    public string Product {
      get { return BrineFen.CoreObject.Product; }
      set { BrineFen.CoreObject.Product = value; }
    }

    /// <summary>
    ///   Assigns or fetches a object's product e-mail address for event handling reference
    /// </summary>
    [Obsolete("There seems to be no possibility to set/use this property. Contact me, if required. (28.02.2017 -jdoe)")]
    public string ProductMailAddress {
      get { return mProductMailAddress; }
      set { mProductMailAddress = value; }
    }

    /// <summary>
    ///   Assigns or fetches a object's product homepage for event handling reference
    /// </summary>
    [Obsolete("There seems to be no possibility to set/use this property. Contact me, if required. (28.02.2017 -jdoe)")]
    public string ProductPage {
      get { return mProductPage; }
      set { mProductPage = value; }
    }

    /// <summary>
    ///   Assigns or fetches a object's product name for user settings handling
    /// </summary>
    public string ProductVarName {
      get { return BrineFen.CoreObject.ProductVarName; }
      set { BrineFen.CoreObject.ProductVarName = value; }
    }

    /// <summary>
    ///   Assigns or fetches a object's version
    /// </summary>
    public Version Version {
      get { return BrineFen.CoreObject.Version; }
      set { BrineFen.CoreObject.Version = value; }
    }

    /// <summary>
    ///   Assigns or fetches a object's version as a string
    /// </summary>
    /// <value>The version as a string.</value>
    public string VersionStr {
      get { return Version.ToString(); }
      set {
        // At least four dot-separated parts are required. Parts beyond the fourth are ignored and
        // empty parts are dropped, so "1..2.3.4.9" becomes 1.2.3.4. A value such as "1.2.3" or
        // null leaves Version unchanged.
        const int LENGTH_VERSION_NUMBERS_ARRAY = 4;
        if ((value != null))
        {
          string[] versionNumbers = value.Split(new char[] {'.'}, StringSplitOptions.RemoveEmptyEntries);
          if ((versionNumbers.Length >= LENGTH_VERSION_NUMBERS_ARRAY))
          {
            // int.Parse throws FormatException for a non-numeric part and OverflowException for
            // one beyond int range.
            Version = new Version(int.Parse(versionNumbers[0], CultureInfo.InvariantCulture),
              int.Parse(versionNumbers[1], CultureInfo.InvariantCulture),
              int.Parse(versionNumbers[2], CultureInfo.InvariantCulture),
              int.Parse(versionNumbers[3], CultureInfo.InvariantCulture));
          }
        }
      }
    }

    /// <summary>
    ///   Handles the exception.
    /// </summary>
    /// <param name="pException">The p exception.</param>
    public void HandleException(Exception pException)
    {
      // Exceptions passed in by the host are always reported as non-terminating.
      DoOnException(new DotNetCOMExceptionWrapper(pException, false));
    }

    #endregion

    /// <summary>
    ///   Does the on exception.
    /// </summary>
    /// <param name="pExceptionWrapper">The exception wrapper.</param>
    public void DoOnException(IDotNetCOMExceptionWrapper pExceptionWrapper)
    {
      // A DivideByZeroException is consumed here: the FPU is masked, and the exception is neither
      // reported to the host nor logged nor rethrown.
      if ((TryMaskFpu(pExceptionWrapper.OriginalException)))
      {
        return;
      }

      // With a host sink, the exception is handed over synchronously on the captured dispatcher
      // thread and is not rethrown.
      if ((Events != null))
      {
        // On the dispatcher's own thread the sink is called directly. From another thread the call
        // is queued and waited for, and an exception of the sink is thrown here, as Invoke does:
        // Mono's WindowsBase lacks Invoke(Action), and its Invoke never returns.
        if ((dispatcher.CheckAccess()))
        {
          Events.DotNetException(pExceptionWrapper);
        }
        else
        {
          ExceptionDispatchInfo sinkException = null;
          using (ManualResetEventSlim done = new ManualResetEventSlim())
          {
            dispatcher.BeginInvoke(DispatcherPriority.Send, (Action)(() =>
            {
              try { Events.DotNetException(pExceptionWrapper); }
              catch (Exception e) { sinkException = ExceptionDispatchInfo.Capture(e); }
              finally { done.Set(); }
            }));
            done.Wait();
          }
          sinkException?.Throw();
        }
        return;
      }

      // Without a sink, the exception is logged under an event source named after Product, so
      // Product must be set first. Creating a missing source needs administrative rights.
      EventLog log = new EventLog();
      if (!EventLog.SourceExists(Product))
      {
        EventLog.CreateEventSource(Product, ".NET-Runtime, .NET-Runtime-Core, Application");
      }
      log.Source = Product;
      log.WriteEntry(pExceptionWrapper.OriginalException.ToString(), EventLogEntryType.Error);
      log.Close();
      // The throw statement replaces the stack trace on the exception object; the log entry
      // written above still holds the original trace.
      throw pExceptionWrapper.OriginalException;
    }

    /// <summary>
    /// Tries the mask FPU.
    /// </summary>
    /// <param name="e">The exception instance to be checked.</param>
    /// <returns>true if the exception was a division by zero.</returns>
    private static bool TryMaskFpu(Exception e)
    {
      // Only DivideByZeroException triggers masking; all other types fall through to normal
      // reporting.
      if ((e is DivideByZeroException))
      {
        Utils.MaskFpu();
        return true;
      }

      return false;
    }

    /// <summary>
    ///   Initialize the Cysaren Utilities COM server
    /// </summary>
    public void Initialize()
    {
      // The static handlers report through the object the host created and initialized.
      instance = this;

      // Repeated calls do nothing. RegisterExceptionHandlers checks the flag again under its lock.
      if ((applicationMessagingInitialized == false))
      {
        RegisterExceptionHandlers();
      }
    }

    /// <summary>
    ///   Raises the Debugger Query
    /// </summary>
    public void RaiseDebuggerQuery()
    {
      Debugger.Launch();
    }

    /// <summary>
    /// Sets a new thread culture and user interface convention.
    /// </summary>
    /// <param name="pLangID">The lang ID.</param>
    public void SetPreferredLanguage(string pLangID)
    {
      // An unknown name throws CultureNotFoundException and null throws ArgumentNullException; in
      // both cases no culture has been changed yet.
      CultureInfo culture = CultureInfo.GetCultureInfo(pLangID);

      // Sets the UICulture of the current thread. Associated Resources get served by the language defined by UICulture Property.
      Thread.CurrentThread.CurrentUICulture = culture;

      // Sets the default UICulture for threads of the current AppDomain that have no UICulture of their own.
      CultureInfo.DefaultThreadCurrentUICulture = culture;
    }

    /// <summary>
    ///   Registers the handlers for unhandled exceptions.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    internal static void RegisterExceptionHandlers()
    {
      // Synchronized takes a lock on the type, and this repeated check ensures the handlers are
      // attached only once, even if several threads race.
      if ((applicationMessagingInitialized == false))
      {
        // Remember a Windows.Forms MainThread found queue
        System.Windows.Forms.Application.ThreadException += HandleThreadException;
        try
        {
          // Windows Forms allows this mode only before its first window is created; after that it
          // throws.
          System.Windows.Forms.Application.SetUnhandledExceptionMode(System.Windows.Forms.UnhandledExceptionMode.CatchException);
        }
        catch (InvalidOperationException)
        {
          // Do nothing since the exception only is thrown if an outer definition was
          // already made. Don't wanna use ThreadStatic...
        }

        // Try using WPF
        try
        {
          // Application.Current is null when the process has no WPF Application object, and then
          // only the dispatcher handler below covers WPF.
          HandleWPFApplication();
        }
        catch (Exception tie) when (tie is TypeInitializationException || tie is TypeLoadException)
        {
          // A type initializer failure while WPF starts, or a WPF that cannot be loaded (Mono), is
          // only written to the console, and registration carries on with the remaining handlers.
          Console.WriteLine(string.Format(CultureInfo.InvariantCulture, Resources.GetLocalizedText01(),
            tie.ToString()));
        } // try

        // This handler covers only the dispatcher of the calling thread.
        Dispatcher.CurrentDispatcher.UnhandledException += HandleWpfDispatcherUnhandledException;
        AppDomain.CurrentDomain.UnhandledException += HandleDO_Exception;
        System.Threading.Tasks.TaskScheduler.UnobservedTaskException += HandleTaskUnobservedException;
        applicationMessagingInitialized = true;
      } // if
    }

    /// <summary>
    ///   Handle WPF Application
    /// </summary>
    /// <exception cref="System.Windows.Markup.XamlParseException">Thrown by <see cref="FrameworkElement.LanguageProperty" /> DefaultValue when the framework culture setting is invalid.</exception>
    private static void HandleWPFApplication()
    {
      if ((System.Windows.Application.Current != null))
      {
        System.Windows.Application.Current.DispatcherUnhandledException +=
          HandleWPFDispatcherException;
      }
    }

    /// <summary>
    ///   On ThreadException event
    /// </summary>
    /// <param name="sender">The Sender.</param>
    /// <param name="e">The <see cref="ThreadExceptionEventArgs" /> instance containing the event data.</param>
    private static void HandleThreadException(object sender, ThreadExceptionEventArgs e)
    {
      // Forms thread exceptions are reported as terminating.
      HandleDO_Exception(sender,
        new UnhandledExceptionEventArgs(e.Exception, true));
    }

    /// <summary>
    ///   On WPF HandleWpfDispatcherUnhandledException event
    /// </summary>
    /// <param name="sender">The <see cref="System.Object"/> instance containing the event data.</param>
    /// <param name="e">The <see cref="System.Windows.Threading.DispatcherUnhandledExceptionEventArgs"/> instance containing the event data.</param>
    private static void HandleWpfDispatcherUnhandledException(
        object sender,
        DispatcherUnhandledExceptionEventArgs e)
    {
      // Handled is never set, so the dispatcher's default processing still follows the report.
      HandleDO_Exception(sender,
                         new UnhandledExceptionEventArgs(e.Exception, false));
    }

    /// <summary>
    ///   Handle DO exception
    /// </summary>
    /// <param name="sender">The Sender.</param>
    /// <param name="e">The <see cref="UnhandledExceptionEventArgs" /> instance containing the event data.</param>
    private static void HandleDO_Exception(object sender, UnhandledExceptionEventArgs e)
    {
      // The as-cast yields null for thrown objects that are not Exception instances.
      DotNetCOMExceptionWrapper dotNetCOMException = new DotNetCOMExceptionWrapper(e.ExceptionObject as Exception, e.IsTerminating);
      Instance.DoOnException(dotNetCOMException);
    }

    /// <summary>
    /// Handled the WPF dispatcher exception.
    /// </summary>
    /// <param name="sender">The Sender.</param>
    /// <param name="e">The <see cref="DispatcherUnhandledExceptionEventArgs" /> instance containing the event data.</param>
    private static void HandleWPFDispatcherException(
      object sender,
      DispatcherUnhandledExceptionEventArgs e)
    {
      // Hand-over to Exception-Handling
      HandleDO_Exception(sender,
        new UnhandledExceptionEventArgs(e.Exception, false));
    }

    /// <summary>
    ///   Handles the unobserved task exception event of the current AppDomain.
    /// </summary>
    /// <param name="sender">The Sender.</param>
    /// <param name="e">The <see cref="System.Threading.Tasks.UnobservedTaskExceptionEventArgs"/> instance containing the event data.</param>
    private static void HandleTaskUnobservedException(
      object sender,
      System.Threading.Tasks.UnobservedTaskExceptionEventArgs e)
    {
      // An unobserved task exception does not end the process, so it is never reported as
      // terminating.
      HandleDO_Exception(sender, new UnhandledExceptionEventArgs(e.Exception, false));
    }
  } //BrineFenCOMObject

  #endregion
} //namespace Jam.Interop
