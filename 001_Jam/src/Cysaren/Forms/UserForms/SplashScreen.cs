using System;
using System.Threading;
using Jam.ExtensionMethods;

namespace Jam.Forms.UserForms
{
  //=============================================================================
  //=============================================================================
  /// <summary>
  /// Shows the application's splash screen on a thread of its own while the application loads.
  /// </summary>
  public static class SplashScreen
  {
    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    #region Methods - Public
    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    /// <summary>
    /// Shows the splash screen. The call returns once the window is up; a splash screen that is
    /// already shown stays as it is.
    /// </summary>
    public static void Show()
    {
      // The lock is held until the window is up, so a concurrent second Show finds m_Splash set
      // and does not start another thread.
      lock (m_Lock)
      {
        if (m_Splash != null)
          return;
        using (var lReady = new ManualResetEvent(false))
        {
          var lThread = new Thread(() =>
          {
            SplashForm lSplash = null;
            try
            {
              lSplash = new SplashForm();
              // Show waits for Load, not for the constructor, so it returns only once the window
              // is being shown.
              lSplash.Load += (pSender, pArgs) => lReady.Set();
              m_Splash = lSplash;
            }
            finally
            {
              // A constructor that throws must not leave Show waiting.
              if (lSplash == null)
                lReady.Set();
            }
            try
            {
              lSplash.ShowSplash();
            }
            finally
            {
              lock (m_Lock)
              {
                // The field is cleared only if it still holds this form, so a splash screen shown
                // later is not cleared.
                if (m_Splash == lSplash)
                  m_Splash = null;
              }
              lSplash.Dispose();
            }
          });
          lThread.Name = "SplashScreen";
          // A background thread does not keep the process alive if the splash screen is still open
          // at exit.
          lThread.IsBackground = true;
          // Windows Forms windows need a single-threaded apartment thread.
          lThread.SetApartmentState(ApartmentState.STA);
          lThread.Start();
          lReady.WaitOne();
        }
      }
    }

    /// <summary>
    /// Closes the splash screen, after pDelay milliseconds when pDelay is greater than zero, else
    /// at once.
    /// </summary>
    /// <param name="pDelay">Milliseconds to wait before closing.</param>
    public static void Close(int pDelay)
    {
      // The volatile field is read once into a local, because the splash thread may null it
      // between the check and the use.
      var lSplash = m_Splash;
      if (lSplash == null)
        return;
      if (pDelay > 0)
        // The timer must be started on the splash screen's own thread, whose message loop runs it.
        lSplash.InvokeEX(() => lSplash.CloseSplash(pDelay));
      else
        lSplash.DoClose();
    }
    #endregion Methods - Public


    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    #region Properties - Public
    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    /// <summary>
    /// Sets the status message shown on the splash screen, e.g. the step the application is loading.
    /// </summary>
    public static String StatusMessage
    {
      set
      {
        // The field is read once here, since the splash thread may clear it at any time.
        var lSplash = m_Splash;
        if (lSplash != null)
          lSplash.StatusMessage = value;
      }
    }
    #endregion Properties - Public


    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    #region Fields - Private
    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
    private static readonly Object m_Lock = new Object();
    private static volatile SplashForm m_Splash;
    #endregion Fields - Private
  }
}
