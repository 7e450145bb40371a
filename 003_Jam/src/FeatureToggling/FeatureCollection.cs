/*
 * Holds Feature configuration elements, creating each as a Feature keyed by its Name, so the
 * string indexer finds a feature by name and returns null when none matches.
 */
using System.Configuration;

namespace Jam.FeatureToggling
{
	internal class FeatureCollection : ConfigurationElementCollection
	{
		internal Feature this[int pIndex]
		{
			get { return BaseGet( pIndex ) as Feature; }
		}

		internal Feature this[string pKey]
		{
			get { return BaseGet( pKey ) as Feature; }
		}

		protected override ConfigurationElement CreateNewElement()
		{
			return new Feature();
		}

		protected override object GetElementKey( ConfigurationElement pElement )
		{
			return ( (Feature)pElement ).Name;
		}
	}
}
