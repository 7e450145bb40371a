/*
 * Reads the "featuretoggle" configuration section, whose unnamed default collection holds
 * "feature" elements. IsEnabled looks up the feature named by an enum value's text. Load assigns
 * to each public static property declared on a given type the Feature whose name matches the
 * property. When the section is absent, an empty FeatureToggle is used in its place, so lookups
 * find nothing.
 */
using System;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Jam.FeatureToggling
{
  public class FeatureToggle : ConfigurationSection
  {
    private const string FeatureElementName = "feature";
    private const string CollectionName = "";
    private const string SectionName = "featuretoggle";

    [SuppressMessage( "Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode" )]
    [ConfigurationCollection( typeof( FeatureCollection ), AddItemName = FeatureElementName )]
    [ConfigurationProperty( CollectionName, IsRequired = true, IsDefaultCollection = true )]
    private FeatureCollection Features => (FeatureCollection)base[ CollectionName ];

    public static bool IsEnabled( Enum pFeature )
    {
      Feature feature = GetConfiguration().Features.GetFeature( pFeature.ToString() );

      // A feature that is missing from the configuration counts as disabled.
      return ( feature != null ) && feature.IsEnabled;
    }

    public static void Load( Type pType )
    {
      PropertyInfo[] flags = pType.GetProperties( BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.Public | BindingFlags.GetProperty );

      for ( Int32 i = 0; i < flags.Length; i++ )
      {
        PropertyInfo p = flags[ i ];
        // Properties with no matching element still receive a default Feature, so they are never
        // left unset by this loop.
        Feature feature = GetConfiguration().Features.GetFeature( p.Name ) ?? new Feature();

        // Passing null as the target sets a static property. The property's type must accept a
        // Feature, or SetValue throws.
        p.SetValue( null, feature, null );
      }
    }

    private static FeatureToggle GetConfiguration()
    {
      var c = (FeatureToggle)ConfigurationManager.GetSection( SectionName );

      return c ?? new FeatureToggle();
    }
  }
}
