using System.Configuration;

namespace Jam.FeatureToggling
{
  /// <summary>
  /// One "feature" element of the "featuretoggle" section: its name and whether it is switched on.
  /// A feature with no "enabled" attribute is off.
  /// </summary>
  public class Feature : ConfigurationElement
  {
    /// <summary>
    /// The constants are used both in the attributes and in the lookups, so the XML name and the
    /// property always stay in step.
    /// </summary>
    private const string NameAttribute = "name";
    private const string EnabledAttribute = "enabled";

    /// <summary>
    /// IsKey makes the name identify the element in its collection, and IsRequired makes a feature
    /// without a name fail when the section is loaded.
    /// </summary>
    [ConfigurationProperty( NameAttribute, IsKey = true, IsRequired = true )]
    public string Name
    {
      get { return (string)base[ NameAttribute ]; }
      set { base[ NameAttribute ] = value; }
    }

    [ConfigurationProperty( EnabledAttribute )]
    public bool IsEnabled
    {
      get { return (bool)base[ EnabledAttribute ]; }
      set { base[ EnabledAttribute ] = value; }
    }
  }
}
