/*
 * Helpers that walk an exception's InnerException chain, either joining every message from outer
 * to inner with a separator or returning the deepest exception.
 */
using System;
using System.Diagnostics.Contracts;

namespace Jam.ExtensionMethods
{
  public static class ExceptionExtensions
  {
    [Pure]
    public static string GetExceptionMessage(this Exception pException, string pSeparator = "\r\n")
    {
      if (pException == null)
        throw new ArgumentNullException("pException");

      string lMessage = pException.Message;
      
      // Reuses the parameter as the cursor; a single exception yields just its own message.
      while ((pException = pException.InnerException) != null)
        lMessage += pSeparator + pException.Message;
      
      return lMessage;
    }
    [Pure]
    public static Exception GetInnermostException(this Exception pException)
    {
      if (pException == null)
        throw new ArgumentNullException("pException");

      var lException = pException;
      while (lException.InnerException != null)
        lException = lException.InnerException;

      return lException;
    }
  }
}
