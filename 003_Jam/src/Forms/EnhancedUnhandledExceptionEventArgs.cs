/*
 * Copies the exception object and terminating flag from an UnhandledExceptionEventArgs. It adds
 * settable slots for extra runtime information, for whether to exit the application and for
 * whether the exception was handled, which event handlers can fill in.
 */
using System;

namespace Jam.Forms
{
  public class EnhancedUnhandledExceptionEventArgs : UnhandledExceptionEventArgs
  {
    private string _mAdditionalRuntimeInformation;

    private bool _mExitApplication;
    private bool _mHandled;

    /// <summary>
    /// A null argument throws NullReferenceException while its members are being read for the base
    /// constructor.
    /// </summary>
    public EnhancedUnhandledExceptionEventArgs(UnhandledExceptionEventArgs unhandledExceptionEventArgs)
      : base(unhandledExceptionEventArgs.ExceptionObject, unhandledExceptionEventArgs.IsTerminating)
    {
    }

    public string AdditionalRuntimeInformation
    {
      get { return _mAdditionalRuntimeInformation; }
      set { _mAdditionalRuntimeInformation = value; }
    }

    public bool ExitApplication
    {
      get { return _mExitApplication; }
      set { _mExitApplication = value; }
    }

    public bool Handled
    {
      get { return _mHandled; }
      set { _mHandled = value; }
    }
  }
}
