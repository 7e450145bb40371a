/*
 * Maps enum values, reflected properties and types to resource names for display names,
 * descriptions and icons, using three in-memory dictionaries. The Register overloads check their
 * arguments, then add entries, and the Get methods read them back through GetOrDefault. Enum
 * values, PropertyInfo objects and Type objects share the display-name and description
 * dictionaries, since all three are keyed as object. Icons are keyed by an (item, size) pair, so
 * each size of the same item is a separate entry. Every entry has to be registered before it can
 * be looked up.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Principal;
using Microsoft.Win32.SafeHandles;
using Jam.ExtensionMethods;

namespace Jam.Utils
{
    public class DictionaryBasedResourceNameProvider : IResourceNameProvider
    {
        public string GetEnumDisplayNameResourceName(Enum pEnumValue)
        {
            return this.fieldEnum2DisplayNameResourceName.GetOrDefault(pEnumValue);
        }

        public string GetEnumDescriptionResourceName(Enum pEnumValue)
        {
            return this.fieldEnum2DescriptionResourceName.GetOrDefault(pEnumValue);
        }

        /// <summary>
        /// Tuple.Create builds a new pair on each call, but Tuple compares by its items, so this
        /// lookup finds an entry that Register added with a different pair instance holding the
        /// same enum value and size.
        /// </summary>
        public string GetEnumIconResourceName(Enum pEnumValue, IconSize pSize)
        {
            return this.fieldEnumTypes2IconResourceName
                .GetOrDefault(Tuple.Create((object)pEnumValue, pSize));
        }

        public string GetPropertyDisplayNameResourceName(System.Reflection.PropertyInfo pProperty)
        {
            // Properties use the same dictionary as enum values and types, and each PropertyInfo
            // is its own key, so this finds only entries added by the expression-based Register
            // overload.
            return this.fieldEnum2DisplayNameResourceName.GetOrDefault(pProperty);
        }
        
        public string GetPropertyDescriptionResourceName(System.Reflection.PropertyInfo pProperty)
        {
            return this.fieldEnum2DescriptionResourceName.GetOrDefault(pProperty);
        }
        
        public string GetTypeDisplayNameResourceName(Type pType)
        {
            return this.fieldEnum2DisplayNameResourceName.GetOrDefault(pType);
        }

        public string GetTypeDescriptionResourceName(Type pType)
        {
            return this.fieldEnum2DescriptionResourceName.GetOrDefault(pType);
        }

        public string GetTypeIconResourceName(Type pType, IconSize pSize)
        {
            return this.fieldEnumTypes2IconResourceName
                .GetOrDefault(Tuple.Create((object)pType, pSize));
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so registering the same property twice fails.
        /// </summary>
        public void Register<TClass>(System.Linq.Expressions.Expression<Func<TClass, object>> pPropertySelector, string pDisplayNameResourceName,
            string pDescriptionResourceName = null)
        {
            if (pPropertySelector == null)
            {
                throw new ArgumentNullException(nameof(pPropertySelector));
            }

            if (string.IsNullOrEmpty(pDisplayNameResourceName))
            {
                throw new ArgumentException("Must be a valid resource name", nameof(pDisplayNameResourceName));
            }

            // A null description means there is none to register. Only the empty string is
            // rejected here, for example "" throws while null skips the description entry.
            if (pDescriptionResourceName != null)
            {
                if (string.IsNullOrEmpty(pDescriptionResourceName))
                {
                    throw new ArgumentException("Must be a valid resource name", nameof(pDescriptionResourceName));
                }
            }

            // The property picked by the selector is turned into its PropertyInfo, which becomes
            // the key in both dictionaries.
            System.Reflection.PropertyInfo propertyInfo = pPropertySelector.GetPropertyInfo();
            this.fieldEnum2DisplayNameResourceName.Add(propertyInfo, pDisplayNameResourceName);
            if (pDescriptionResourceName != null)
            {
                this.fieldEnum2DescriptionResourceName.Add(propertyInfo, pDescriptionResourceName);
            }
        }

        /// <summary>
        /// An enum value is boxed into the object key. Boxed enums compare by both their type and
        /// their value, so two enum types that share an underlying number still get separate
        /// entries.
        /// </summary>
        public void Register(Enum pEnumValue, string pDisplayNameResourceName,
            string pDescriptionResourceName = null)
        {
            if (pEnumValue == null)
            {
                throw new ArgumentNullException(nameof(pEnumValue));
            }

            if (string.IsNullOrEmpty(pDisplayNameResourceName))
            {
                throw new ArgumentException("Must be a valid resource name", nameof(pDisplayNameResourceName));
            }

            if (pDescriptionResourceName != null && string.IsNullOrEmpty(pDescriptionResourceName))
            {
                throw new ArgumentException("Must be a valid resource name", nameof(pDescriptionResourceName));
            }

            // All argument checks above run before either Add, so an invalid argument leaves both
            // dictionaries unchanged.
            this.fieldEnum2DisplayNameResourceName.Add(pEnumValue, pDisplayNameResourceName);
            if (pDescriptionResourceName != null)
            {
                this.fieldEnum2DescriptionResourceName.Add(pEnumValue, pDescriptionResourceName);
            }
        }

        public void Register(Enum pEnumValue, IconSize pSize, string pIconResourceName)
        {
            if (pEnumValue == null)
            {
                throw new ArgumentNullException(nameof(pEnumValue));
            }

            if (string.IsNullOrEmpty(pIconResourceName))
            {
                throw new ArgumentException("Must be a valid resource name", nameof(pIconResourceName));
            }

            this.fieldEnumTypes2IconResourceName.Add(Tuple.Create((object)pEnumValue, pSize), pIconResourceName);
        }

        /// <summary>
        /// Registers the type itself as the key, and GetTypeDisplayNameResourceName(typeof(TClass))
        /// reads it back.
        /// </summary>
        public void Register<TClass>(string pDisplayNameResourceName,
            string pDescriptionResourceName = null)
        {
            if (string.IsNullOrEmpty(pDisplayNameResourceName))
            {
                throw new ArgumentException("Must be a valid resource name", nameof(pDisplayNameResourceName));
            }

            if (pDescriptionResourceName != null)
            {
                if (string.IsNullOrEmpty(pDescriptionResourceName))
                {
                    throw new ArgumentException("Must be a valid resource name", nameof(pDescriptionResourceName));
                }
            }

            this.fieldEnum2DisplayNameResourceName.Add(typeof(TClass), pDisplayNameResourceName);
            if (pDescriptionResourceName != null)
            {
                this.fieldEnum2DescriptionResourceName.Add(typeof(TClass), pDescriptionResourceName);
            }
        }

        /// <summary>
        /// Each IconSize is a separate key, so one type can hold one icon per size, and a second
        /// call with the same type and size throws from Add.
        /// </summary>
        public void Register<TClass>(IconSize pSize, string pIconResourceName)
        {
            if (string.IsNullOrEmpty(pIconResourceName))
            {
                throw new ArgumentException("Must be a valid resource name", nameof(pIconResourceName));
            }

            this.fieldEnumTypes2IconResourceName.Add(Tuple.Create((object)typeof(TClass), pSize), pIconResourceName);
        }
        
        /// <summary>
        /// Despite the name, this dictionary holds display names for enum values, PropertyInfo and
        /// Type keys alike.
        /// </summary>
        private readonly IDictionary<object, string> fieldEnum2DisplayNameResourceName =
            new Dictionary<object, string>();

        private readonly IDictionary<object, string> fieldEnum2DescriptionResourceName =
            new Dictionary<object, string>();

        /// <summary>
        /// Icon entries for both enum values and types, keyed by the item paired with the requested
        /// size.
        /// </summary>
        private readonly IDictionary<Tuple<object, IconSize>, string> fieldEnumTypes2IconResourceName =
            new Dictionary<Tuple<object, IconSize>, string>();
    }
}
