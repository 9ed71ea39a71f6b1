// Stand-in for the Fasterflect package, which no registry here serves: only the members that
// 004 (command dispatch) and 024 (mapping) call, compiled with System.Linq.Expressions.
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Fasterflect
{
    public delegate object MethodInvoker(object target, params object[] parameters);

    public delegate object MemberGetter(object target);

    public delegate void MemberSetter(object target, object value);

    public static class DelegateExtensions
    {
        /// <summary>
        /// Each call compiles a new delegate from an expression tree and keeps no cache, unlike
        /// Fasterflect, which caches the delegates it generates and hands back the cached one for
        /// the same method.
        /// </summary>
        public static MethodInvoker DelegateForCallMethod(this MethodInfo method)
        {
            var target = Expression.Parameter(typeof(object), "target");
            var parameters = Expression.Parameter(typeof(object[]), "parameters");
            var arguments = method.GetParameters().Select((p, i) =>
                Expression.Convert(Expression.ArrayIndex(parameters, Expression.Constant(i)), p.ParameterType));
            var instance = method.IsStatic ? null : Expression.Convert(target, method.DeclaringType);
            Expression call = Expression.Call(instance, method, arguments);
            call = method.ReturnType == typeof(void)
                ? Expression.Block(call, Expression.Constant(null))
                : Expression.Convert(call, typeof(object));
            return Expression.Lambda<MethodInvoker>(call, target, parameters).Compile();
        }

        public static MemberGetter DelegateForGetPropertyValue(this PropertyInfo property)
        {
            var target = Expression.Parameter(typeof(object), "target");
            var instance = property.GetMethod.IsStatic ? null : Expression.Convert(target, property.DeclaringType);
            var body = Expression.Convert(Expression.Property(instance, property), typeof(object));
            return Expression.Lambda<MemberGetter>(body, target).Compile();
        }

        public static MemberSetter DelegateForSetPropertyValue(this PropertyInfo property)
        {
            var target = Expression.Parameter(typeof(object), "target");
            var value = Expression.Parameter(typeof(object), "value");
            var instance = property.SetMethod.IsStatic ? null : Expression.Convert(target, property.DeclaringType);
            var body = Expression.Assign(Expression.Property(instance, property), Expression.Convert(value, property.PropertyType));
            return Expression.Lambda<MemberSetter>(body, target, value).Compile();
        }
    }
}
