namespace Jam.Interop
{
  using System;
  using System.Runtime.InteropServices;
  using Jam.Win32Wrapper;

  /// <summary>
  /// The EM_ constants are exception mask bits for the CRT _controlfp control word.
  /// </summary>
  public static class Utils
  {
    /// <summary>
    /// Defines column: <c>EM_INVALID</c>.
    /// </summary>
    public const UInt32 EM_INVALID = 0x10;

    /// <summary>
    /// Defines column: <c>EM_DENORMAL</c>.
    /// </summary>
    public const UInt32 EM_DENORMAL = 0x80000;

    /// <summary>
    /// Defines column: <c>EM_ZERODIVIDE</c>.
    /// </summary>
    public const UInt32 EM_ZERODIVIDE = 0x8;

    /// <summary>
    /// Defines column: <c>EM_OVERFLOW</c>.
    /// </summary>
    public const UInt32 EM_OVERFLOW = 0x4;

    /// <summary>
    /// Defines column: <c>EM_UNDERFLOW</c>.
    /// </summary>
    public const UInt32 EM_UNDERFLOW = 0x2;

    /// <summary>
    /// Defines column: <c>EM_INEXACT</c>.
    /// </summary>
    public const UInt32 EM_INEXACT = 0x1;

    /// <summary>
    /// Masks the FPU exceptions, so that e.g. a floating point division by zero results in a
    /// <see cref="double.NegativeInfinity"/> or <see cref="double.PositiveInfinity"/> value instead of raising an exception.
    /// </summary>
    /// <param name="pExceptionMask">The p exception mask.</param>
    /// <remarks>See: http://www.codeproject.com/dotnet/PRBA_Managed.asp?df=100&forumid=1797&select=1250692#xx1250692xx. </remarks>
    public static void MaskFpu(UInt32 pExceptionMask = EM_INVALID | EM_DENORMAL | EM_ZERODIVIDE | EM_OVERFLOW | EM_UNDERFLOW | EM_INEXACT)
    {
      const UInt32 MCW_EM = EM_INVALID | EM_DENORMAL | EM_ZERODIVIDE | EM_OVERFLOW | EM_UNDERFLOW | EM_INEXACT;
      // Writing 0 under MCW_EM first clears all six mask bits and returns the resulting word. The
      // second call then sets exactly the bits in pExceptionMask, so any bit left out of the
      // argument ends up unmasked. The default masks all six.
      var oldState = FpuControl._controlfp(MCW_EM, 0);
      oldState = FpuControl._controlfp(MCW_EM, oldState | pExceptionMask);
    }

    /// <summary>
    /// The floating-point control word belongs to each thread, so masking affects only the calling
    /// thread.
    /// </summary>
    private static class FpuControl
    {
      /// <summary>
      /// Controls the fp.
      /// </summary>
      /// <param name="p0">The p zero.</param>
      /// <param name="p1">The p one.</param>
      /// <returns></returns>
      [DllImport(@"msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_controlfp", CharSet = CharSet.Ansi)]
      public static extern UInt32 _controlfp(UInt32 p0, UInt32 p1);
    }
  }
}
