/*
 * Builds a registry of resource mappings, one per type. Register<T> creates a ResourceMapping<T>,
 * hands it to the caller's delegate, then stores it under typeof(T). Inside that delegate the
 * caller adds per-member entries through Member, using either a property selector or an enum
 * value. Both paths end in RegisterMemberResource, which indexes a new MemberResourceMapping by
 * MemberInfo and by member name. Every collection is exposed as a read-only view over a private
 * dictionary, so it reflects later additions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Jam.ExtensionMethods;

namespace Jam.ResourceUtils
{
    public class ResourceMapper : IResourceMapper
    {
        private readonly IDictionary<Type, ITypeResourceAccessor> mMappedTypes = new Dictionary<Type, ITypeResourceAccessor>();

        public IReadOnlyDictionary<Type, ITypeResourceAccessor> MappedTypes { get; }

        public ResourceMapper()
        {
            MappedTypes = new ReadOnlyDictionary<Type, ITypeResourceAccessor>(mMappedTypes);
        }

        public void Register<T>(Action<ITypeResourceConfigurator<T>> pResourceConfigurator)
        {
            ResourceMapping<T> lResourceMapping = new ResourceMapping<T>();
            // The configurator runs before the mapping is stored, so if it throws, nothing is
            // registered for T.
            pResourceConfigurator(lResourceMapping);
            // Registering the same T twice throws here, after the second configurator has already
            // run.
            mMappedTypes.Add(typeof(T), lResourceMapping);
        }
    }

    /// <summary>
    /// Inherits MemberResourceMapping, so the type as a whole has its own display name, description
    /// and icons alongside its members' entries.
    /// </summary>
    public class ResourceMapping<T> : MemberResourceMapping, ITypeResourceAccessor, ITypeResourceConfigurator<T>
    {
        private readonly IDictionary<System.Reflection.MemberInfo, IResourceAccessor> mMemberResourcesByMemberInfo = new Dictionary<System.Reflection.MemberInfo, IResourceAccessor>();

        private readonly IDictionary<string, IResourceAccessor> mMemberResourcesByName = new Dictionary<string, IResourceAccessor>();

        public IReadOnlyDictionary<System.Reflection.MemberInfo, IResourceAccessor> MemberResourcesByMemberInfo { get; }

        public IReadOnlyDictionary<string, IResourceAccessor> MemberResourcesByName { get; }

        public Type TargetType { get; } = typeof(T);

        public ResourceMapping()
        {
            MemberResourcesByMemberInfo = new ReadOnlyDictionary<System.Reflection.MemberInfo, IResourceAccessor>(mMemberResourcesByMemberInfo);
            MemberResourcesByName = new ReadOnlyDictionary<string, IResourceAccessor>(mMemberResourcesByName);
        }

        public void Member(System.Linq.Expressions.Expression<Func<T, object>> pPropertySelector, Action<IResourceConfigurator> pResourceConfigurator)
        {
            if (pPropertySelector is null)
            {
                throw new ArgumentNullException(nameof(pPropertySelector));
            }

            if (pResourceConfigurator is null)
            {
                throw new ArgumentNullException(nameof(pResourceConfigurator));
            }

            System.Reflection.PropertyInfo lPropertyInfo = pPropertySelector.GetPropertyInfo();
            RegisterMemberResource(lPropertyInfo, pResourceConfigurator);
        }

        /// <summary>
        /// Accepts a value of any enum type, not only members of T. The entry is keyed by the
        /// enum's field.
        /// </summary>
        public void Member(Enum pEnumValue, Action<IResourceConfigurator> pResourceConfigurator)
        {
            if (pEnumValue is null)
            {
                throw new ArgumentNullException(nameof(pEnumValue));
            }

            if (pResourceConfigurator is null)
            {
                throw new ArgumentNullException(nameof(pResourceConfigurator));
            }

            // ToString gives the field name only for a value that matches one named member. For an
            // undefined numeric value GetField returns null, and the Add in RegisterMemberResource
            // then throws ArgumentNullException.
            System.Reflection.FieldInfo lPropertyFieldInfo = pEnumValue.GetType().GetField(pEnumValue.ToString());
            RegisterMemberResource(lPropertyFieldInfo, pResourceConfigurator);
        }

        private void RegisterMemberResource(System.Reflection.MemberInfo pMemberInfo, Action<IResourceConfigurator> pResourceConfigurator)
        {
            MemberResourceMapping lMemberResourceMapping = new MemberResourceMapping();
            // The member's configurator runs before either index is touched, so a throwing
            // configurator leaves both dictionaries unchanged.
            pResourceConfigurator.Invoke(lMemberResourceMapping);
            // If the name Add below throws, for example because a property and an enum field share
            // a name, this MemberInfo entry is already added and the two indexes no longer match.
            mMemberResourcesByMemberInfo.Add(pMemberInfo, lMemberResourceMapping);
            mMemberResourcesByName.Add(pMemberInfo.Name, lMemberResourceMapping);
        }
    }
}
