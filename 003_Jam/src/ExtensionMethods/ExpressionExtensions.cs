/*
 * Resolves the member named by a lambda body such as x => x.Prop, also unwrapping one unary node
 * such as the Convert that boxing a value-type member adds, then looks up a property of that name
 * on the first parameter's type.
 */
using System;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;

namespace Jam.ExtensionMethods
{
  public static class ExpressionExtensions
  {
    public static PropertyInfo GetPropertyInfo(this LambdaExpression pLambdaExpression)
    {
      string lPropertyName = pLambdaExpression.GetPropertyName();
      // Type.GetProperty returns null when the member is a field or otherwise not a public
      // property of that type.
      return pLambdaExpression.Parameters[0].Type.GetProperty(lPropertyName);
    }
    public static string GetPropertyName(this LambdaExpression pLambdaExpression)
    {
      if (pLambdaExpression.Body is MemberExpression lMemberExpression)
        return lMemberExpression.Member.Name;

      if (pLambdaExpression.Body is UnaryExpression lUnaryExpression && lUnaryExpression.Operand is MemberExpression lMemberExpression2)
        return lMemberExpression2.Member.Name;

      if (pLambdaExpression.Body is UnaryExpression lUnaryExpression2)
        throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "Unsupported operand type: {0}.", lUnaryExpression2.Operand.GetType()));

      throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "Unsupported member expression: {0}.", pLambdaExpression.Body.GetType()));
    }
  }
}
