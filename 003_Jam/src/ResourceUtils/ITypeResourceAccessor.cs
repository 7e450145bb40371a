using System;
using System.Collections.Generic;
using System.Reflection;

namespace Jam.ResourceUtils
{
    /// <summary>
    /// Generic interface for accessing resources of types and type members.
    /// </summary>
    public interface ITypeResourceAccessor : IResourceAccessor
    {
        /// <summary>
        /// Returns the <see cref="Type"/> that is described by this <see cref="ITypeResourceAccessor"/>. 
        /// </summary>
        Type TargetType { get; }

        /// <summary>
        /// Returns a Dictionary of all <see cref="MemberInfo"/>s and their related <see cref="IResourceAccessor"/>.
        /// </summary>
        IReadOnlyDictionary<MemberInfo, IResourceAccessor> MemberResourcesByMemberInfo { get; }

        /// <summary>
        /// Returns a Dictionary of all member names and their related <see cref="IResourceAccessor"/>.
        /// </summary>
        IReadOnlyDictionary<string, IResourceAccessor> MemberResourcesByName { get; }
    }
}
