/*
 * Finds the first manifest resource whose name contains ".g.resources" and returns that name with
 * its last dot-separated part removed. Returns an empty string when no resource matches.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Jam.ExtensionMethods
{
  [SuppressMessage( "Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses" )]
  public static class AssemblyExtensions
  {
    public static string GetBaseResourceName( this Assembly pAssembly )
    {
      string[] assemblyResourceNames = pAssembly.GetManifestResourceNames();

      for ( Int32 i = 0; i < assemblyResourceNames.Length; i++ )
      {
        string resourceName = assemblyResourceNames[ i ];

        if ( resourceName.Contains( ".g.resources" ) )
        {
          // Only the text after the final dot is cut. For example, "App.g.resources" becomes
          // "App.g".
          Int32 lastIndexOfDot = resourceName.LastIndexOf( ".", StringComparison.Ordinal );
          return resourceName.Substring( 0, lastIndexOfDot );
        }
      }

      return string.Empty;
    }
  }
}
