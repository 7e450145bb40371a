using System;
using System.Linq.Expressions;

namespace Jam.ResourceUtils
{
    /// <summary>
    /// Generic interface for configuring type resources.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface ITypeResourceConfigurator<T> : IResourceConfigurator
    {
        /// <summary>
        /// Describes a resource for the member defined by the lambda expression.
        /// </summary>
        /// <param name="pPropertySelector">The lambda expression that defines a type member like <code>x => x.Property</code></param>
        /// <param name="pResourceConfigurator">The <see cref="ITypeResourceConfigurator{T}"/> for <see cref="T"/>.</param>
        void Member(Expression<Func<T, object>> pPropertySelector, Action<IResourceConfigurator> pResourceConfigurator);
        /// <summary>
        /// The enum overload targets one enum value, which a property selector lambda cannot
        /// express; the value selects which member the configurator describes.
        /// </summary>
        void Member(Enum pEnumValue, Action<IResourceConfigurator> pResourceConfigurator);
    }
}
