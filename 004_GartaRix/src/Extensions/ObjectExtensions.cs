/*
 * Reflection helpers that turn objects into string-keyed dictionaries, merge several objects'
 * properties into one dynamic object, and call a generic method by name. Merge builds on
 * ToDictionary: each source is flattened into name/value pairs, concatenated in order, and written
 * into an ExpandoObject, so later sources overwrite earlier keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;

namespace GartaRix.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Deferred: the instance is yielded only when the sequence is enumerated.
        /// </summary>
        public static IEnumerable<T> ToSingleEnumerable<T>(this T instance)
        {
            yield return instance;
        }

        public static IDictionary<string, object> ToDictionary(this object source)
        {
            // An existing dictionary is returned as the same instance, not copied.
            if (source is IDictionary<string, object> dict)
            {
                return dict;
            }

            return ToDictionary<object>(source);
        }

        public static IDictionary<string, TValue> ToDictionary<TValue>(this object source)
        {
            var dictionary = new Dictionary<string, TValue>();

            // A null source yields an empty dictionary.
            if (source == null)
            {
                return dictionary;
            }

            if (source is IDictionary<string, TValue> typedDict)
            {
                return typedDict;
            }

            if (source is IDictionary anonymousDict)
            {
                // Casting each key to string throws for non-string keys, and ChangeType needs
                // values convertible to TValue.
                foreach (string key in anonymousDict.Keys)
                {
                    dictionary.Add(key, (TValue)Convert.ChangeType(anonymousDict[key], typeof(TValue)));
                }

                return dictionary;
            }

            // Covers an object's properties, including those of anonymous objects; the direct cast
            // requires each value to already be a TValue.
            foreach (PropertyDescriptor propertyDescriptor in TypeDescriptor.GetProperties(source))
            {
                TValue value = (TValue)propertyDescriptor.GetValue(source);
                dictionary.Add(propertyDescriptor.Name, value);
            }

            return dictionary;
        }

        public static object Merge(this object source, object other, string[] exclude = null)
            => Merge(source, new[] { other }, exclude);

        /// <summary>
        /// Keys from later objects win: merging {a=1,b=2} with {b=3} gives a=1, b=3. Excluded names
        /// are matched case-sensitively.
        /// </summary>
        public static object Merge(this object source, object[] others, string[] exclude = null)
        {
            IDictionary<string, object> result = new ExpandoObject();

            foreach (KeyValuePair<string, object> item in ToDictionary(source).Concat(others.SelectMany(x => ToDictionary(x))))
            {
                if (exclude == null || !exclude.Contains(item.Key))
                {
                    result[item.Key] = item.Value;
                }
            }

            return result;
        }

        public static object InvokeGenericMethod(this object source, string methodName, Type genericArgument, params object[] methodParameters)
            => InvokeGenericMethod(source, methodName, new Type[] { genericArgument }, methodParameters);

        public static object InvokeGenericMethod(this object source, string methodName, Type[] genericArguments, params object[] methodParameters)
        {
            // GetMethod by name alone finds only public methods and throws when the name is
            // overloaded.
            return source.GetType()
                .GetMethod(methodName)
                .MakeGenericMethod(genericArguments)
                .Invoke(source, methodParameters);
        }
    }
}
