/*
 * Extracts the property that a lambda such as x => x.Name selects, for code that needs the
 * PropertyInfo rather than the property's value.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace GartaRix.Reflection
{
    public static class MemberInfoUtils
    {
        public static MemberInfo GetMemberInfo<T1, T2>(Expression<Func<T1, T2>> expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression), @"Expression cannot be null");
            }

            MemberExpression memberExpression;

            // A value-type property read through a wider result type, say x => x.Age with T2 as
            // object, arrives wrapped in a conversion node, so its operand is taken instead.
            if (expression.Body is UnaryExpression exp)
            {
                memberExpression = exp.Operand as MemberExpression;
            }
            else
            {
                memberExpression = expression.Body as MemberExpression;
            }

            // Fields and method calls both fail here; only property access passes.
            if (memberExpression == null
                || !(memberExpression.Member is PropertyInfo))
            {
                throw new ArgumentException(@"Expression is not a member access", nameof(expression));
            }

            return memberExpression.Member;
        }
    }
}
