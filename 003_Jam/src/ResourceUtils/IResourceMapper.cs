using System;
using System.Collections.Generic;

namespace Jam.ResourceUtils
{
    /// <summary>
    /// Interface for resource mappers.
    /// A resource mapper is responsible for registering it's specializes <see cref="ITypeResourceAccessor"/>s.
    /// </summary>
    public interface IResourceMapper
    {
        /// <summary>
        /// Returns all registered <see cref="ITypeResourceAccessor"/>s of this <see cref="IResourceMapper"/>
        /// by their <see cref="Type"/>.
        /// </summary>
        IReadOnlyDictionary<Type, ITypeResourceAccessor> MappedTypes { get; }

        /// <summary>
        /// Maps resource accessors for the <see cref="Type"/> <see cref="T"/>.
        /// Multiple calls of this method will merge all registered resources resource accessors.
        /// </summary>
        /// <typeparam name="T">Type to map</typeparam>
        /// <param name="pResourceConfigurator"><see cref="Action"/> that registers resources for <see cref="Type"/> <see cref="T"/>.</param>
        void Register<T>(Action<ITypeResourceConfigurator<T>> pResourceConfigurator);
    }
}
