using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Jam
{
    namespace ExtensionMethods
    {
        /// <summary>
        /// Provides extension methods to the <see cref="Type"/> class.
        /// </summary>
        public static class TypeExtensions
        {
            /// <summary>
            /// Only a selector whose body is a direct member access such as x =&gt; x.Name is
            /// accepted; any other body throws InvalidOperationException. pClass is not read.
            /// </summary>
            public static PropertyInfo GetPropertyInfo<T, TValue>(this Type pClass, Expression<Func<T, TValue>> pSelector)
            {
                var body = pSelector.Body;

                if (body.NodeType == ExpressionType.MemberAccess)
                    return (PropertyInfo) ((MemberExpression) body).Member;
                throw new InvalidOperationException();
            }
            
            /// <summary>
            /// Determines whether a <see cref="Type"/> implements a given
            /// interface.
            /// </summary>
            /// <param name="pClassType">The type to check.</param>
            /// <param name="pInterfaceType">The interface a type may implement.</param>
            /// <returns><c>true</c> if the class implements the interface,
            /// <c>false</c> otherwise.</returns>
            /// <exception cref="ArgumentException">If
            /// <paramref name="pInterfaceType"/> is not an interface type.
            /// </exception>
            public static bool ImplementsInterface(this Type pClassType, Type pInterfaceType)
            {
                // Rejecting non-interfaces up front means a class or struct type passed as
                // pInterfaceType throws instead of returning false.
                if (!pInterfaceType.IsInterface)
                    throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, 
                        ResourceStrings.dvr(10933), pInterfaceType), ResourceStrings.dvr(10901));

                // GetInterfaces on an interface type does not list the interface itself, so a
                // constructed generic interface such as IList<int> is matched against its own
                // definition IList<> here.
                if (pClassType.IsInterface && pClassType.IsGenericType &&
                    pClassType.GetGenericTypeDefinition() == pInterfaceType)
                    return true;

                // The list holds the implemented interfaces plus the open definitions of the
                // generic ones, so both typeof(IList<int>) and typeof(IList<>) match a List<int>.
                var aAllInterfaces = pClassType.GetInterfaces().ToList();
                aAllInterfaces.AddRange(pClassType.GetInterfaces().Where(e => e.IsGenericType)
                    .Select(e => e.GetGenericTypeDefinition()));

                return aAllInterfaces.Any(e => e == pInterfaceType);
            }

            /// <summary>
            /// Determines whether a <see cref="Type"/> implements a given
            /// interface.
            /// </summary>
            /// <typeparam name="T">Interface type.</typeparam>
            /// <param name="pClassType">The type to check.</param>
            /// <returns><c>true</c> if the class implements the interface,
            /// <c>false</c> otherwise.</returns>
            /// <exception cref="ArgumentException">If
            /// <typeparamref name="T"/> is not an interface type.
            /// </exception>
            public static bool ImplementsInterface<T>(this Type pClassType)
            {
                return pClassType.ImplementsInterface(typeof(T));
            }

            /// <summary>
            /// Checks whether a <see cref="Type"/> is a decimal type.
            /// </summary>
            /// <param name="pType">The type to check.</param>
            /// <returns><c>true</c> if the type represents a decimal type,
            /// <c>false</c> otherwise.</returns>
            public static bool IsDecimal(this Type pType)
            {
                // Type.GetTypeCode maps a null type and any non-primitive, including
                // Nullable<double>, to Empty or Object, which fall to default and return false.
                switch (Type.GetTypeCode(pType))
                {
                    // All three floating and fixed point kinds count here, so float and double are
                    // "decimal" as well.
                    case TypeCode.Decimal:
                    case TypeCode.Double:
                    case TypeCode.Single:
                        return true;
                    default:
                        return false;
                }
            }

            /// <summary>
            /// Checks whether a <see cref="Type"/> is an integer type.
            /// </summary>
            /// <param name="pType">The type to check.</param>
            /// <returns><c>true</c> if the type represents an integer type,
            /// <c>false</c> otherwise.</returns>
            public static bool IsInteger(this Type pType)
            {
                // Type.GetTypeCode reports an enum as its underlying integer type, so enums pass
                // this check; use the overload taking pIncludeEnum to exclude them.
                switch (Type.GetTypeCode(pType))
                {
                    case TypeCode.Byte:
                    case TypeCode.SByte:
                    case TypeCode.UInt16:
                    case TypeCode.UInt32:
                    case TypeCode.UInt64:
                    case TypeCode.Int16:
                    case TypeCode.Int32:
                    case TypeCode.Int64:
                    // Char is counted as an integer type.
                    case TypeCode.Char:
                        return true;
                    default:
                        return false;

                }
            }

            /// <summary>
            /// Checks whether a <see cref="Type"/> is an integer type.
            /// </summary>
            /// <param name="pType">The type to check.</param>
            /// <param name="pIncludeEnum"><c>true</c> to also consider enum
            /// types as numeric types, <c>false</c> otherwise.</param>
            /// <returns><c>true</c> if the type represents an integer type,
            /// <c>false</c> otherwise.</returns>
            public static bool IsInteger(this Type pType, bool pIncludeEnum)
            {
                // The enum test must run first because the parameterless IsInteger accepts enums
                // through their underlying type code.
                if (!pIncludeEnum && pType.IsEnum)
                    return false;
                return pType.IsInteger();
            }

            /// <summary>
            /// Checks whether a <see cref="Type"/> is a numeric type.
            /// </summary>
            /// <param name="pType">The type to check.</param>
            /// <returns><c>true</c> if the type represents a numeric type,
            /// <c>false</c> otherwise.</returns>
            public static bool IsNumeric(this Type pType)
            {
                // Enums are excluded by default.
                return pType.IsNumeric(false);
            }

            /// <summary>
            /// Checks whether a <see cref="Type"/> is a numeric type.
            /// </summary>
            /// <param name="pType">The type to check.</param>
            /// <param name="pIncludeEnum"><c>true</c> to also consider enum
            /// types as numeric types, <c>false</c> otherwise.</param>
            /// <returns><c>true</c> if the type represents a numeric type,
            /// <c>false</c> otherwise.</returns>
            public static bool IsNumeric(this Type pType, bool pIncludeEnum)
            {
                return pType.IsInteger(pIncludeEnum) || pType.IsDecimal();
            }
        }
    }
}
