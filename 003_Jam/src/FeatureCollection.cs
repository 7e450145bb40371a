/*
 * Holds the feature elements of the feature-toggle configuration section. New elements are created
 * as Feature, each keyed by its Name, and can be looked up by position or by name.
 */
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Jam.FeatureToggling;

[DefaultMember( "Item" )]

[SuppressMessage( "Microsoft.Design", "CA1005:AvoidExcessiveParametersOnGenericTypes" )]
internal class FeatureCollection : ConfigurationElementCollection
{
  internal Feature GetFeature( int pIndex )
  {
    // BaseGet returns null for a missing key, and the "as" cast yields null for a non-Feature
    // element. Callers must therefore handle null.
    return BaseGet( pIndex ) as Feature;
  }

  internal Feature GetFeature( string pKey )
  {
    return BaseGet( pKey ) as Feature;
  }

  protected override ConfigurationElement CreateNewElement()
  {
    return new Feature();
  }

  protected override object GetElementKey( ConfigurationElement pElement )
  {
    // Because the key is the name, lookups by string match the feature's Name attribute.
    return ( (Feature)pElement ).Name;
  }
}
