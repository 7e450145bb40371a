/*
 * Adds an Append extension to byte arrays that hands both arrays to Functions.ConcatArrays and
 * returns its result.
 */
using System.Diagnostics.CodeAnalysis;
using Jam.Utils;

namespace Jam.ExtensionMethods
{
  [SuppressMessage( "Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses" )]
  public static class ByteExtensions
  {
    public static byte[] Append( this byte[] pData, byte[] pAppendix )
    {
      return Functions.ConcatArrays( pData, pAppendix );
    }
  }
}
