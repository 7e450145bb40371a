using System.Collections.Generic;

namespace Jam.ResourceUtils
{
    /// <summary>
    /// Interface for registering resource mappers.
    /// </summary>
    public interface IResourceProviderRegistry
    {
        /// <summary>
        /// Register a new resource mappings
        /// </summary>
        /// <param name="pResourceMapper">Mapper that mappes resources to types.</param>
        void Register(params IResourceMapper[] pResourceMapper);
        /// <summary>
        /// These overloads accept whole mappers or single type accessors, given either as a params
        /// array or as any enumerable sequence.
        /// </summary>
        void Register(IEnumerable<IResourceMapper> pResourceMappers);
        void Register(params ITypeResourceAccessor[] pTypeMappings);
        void Register(IEnumerable<ITypeResourceAccessor> pTypeMappings);
    }
}
