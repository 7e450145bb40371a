/*
 * Generic wrapper that checks whether attribute T is applied to a member, searching inherited
 * definitions by default.
 */
namespace Jam.ExtensionMethods
{
    using System;
    using System.Reflection;

    public static class MemberInfoExtensions
    {
        public static bool IsAttributeDefined<T>(this MemberInfo pMemberInfo, bool pInherit = true) where T : Attribute
        {
            return Attribute.IsDefined(pMemberInfo, typeof(T), pInherit);
        }
    }
}
