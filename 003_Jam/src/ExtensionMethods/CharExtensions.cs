/*
 * Exposes char.IsControl and char.IsDigit as extension methods on char, passing the character
 * through unchanged and returning the framework's answer.
 */
using System.Diagnostics.CodeAnalysis;

namespace Jam.ExtensionMethods
{
  [SuppressMessage( "Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses" )]
  public static class CharExtensions
  {
    public static bool IsControl( this char pChar )
    {
      return char.IsControl( pChar );
    }

    public static bool IsDigit( this char pChar )
    {
      return char.IsDigit( pChar );
    }
  }
}
