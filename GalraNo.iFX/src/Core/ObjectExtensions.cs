using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace GalraNo.iFX.Core
{
    /// <summary>
    /// Extension methods for objects, sequences and text.
    /// </summary>
    public static class ObjectExtensions
    {
        private static readonly MethodInfo memberwiseClone =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// A copy of the object: its fields copied, the objects they point to shared; a list is copied as a new
        /// list of copies of its items. The copy is passed through change when given, which may alter it and
        /// returns the result. The source is left as it was.
        /// </summary>
        public static T Copy<T>(this T source, Func<T, T> change = null) where T : class
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            var copy = (T)Clone(source, true);
            return change == null ? copy : change(copy);
        }

        /// <summary>Shallow copies of the items (nulls stay null).</summary>
        public static IEnumerable<T> CopyMany<T>(this IEnumerable<T> source) where T : class
        {
            return source.Select(item => item == null ? null : (T)Clone(item, false));
        }

        /// <summary>Runs the action on every item, now.</summary>
        public static void Update<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }

        /// <summary>A new TTarget (for example the full contract a mobile type extends) with the source's same-named properties.</summary>
        public static TTarget MapUp<TSource, TTarget>(this TSource source) where TTarget : new()
        {
            return Map<TSource, TTarget>(source);
        }

        /// <summary>
        /// A new TTarget (for example the mobile type that extends the source's contract) with the source's
        /// same-named properties, passed through complete when given.
        /// </summary>
        public static TTarget MapDown<TSource, TTarget>(this TSource source, Func<TTarget, TTarget> complete = null) where TTarget : new()
        {
            var target = Map<TSource, TTarget>(source);
            return complete == null ? target : complete(target);
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }

        /// <summary>True when value occurs in the text, ignoring case; false when either is null.</summary>
        public static bool ContainsCaseInsensitive(this string text, string value)
        {
            return text != null && value != null && text.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// The number an amount text stands for: "2", "0.5", "1/2" or "1 1/2"; 0 for empty or unreadable text
        /// (or a zero denominator).
        /// </summary>
        public static double ConvertFractionToDouble(this string text)
        {
            double total = 0;
            foreach (var part in (text ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var pieces = part.Split('/');
                double numerator, denominator = 1;
                if (pieces.Length > 2
                    || !double.TryParse(pieces[0], NumberStyles.Float, CultureInfo.InvariantCulture, out numerator)
                    || (pieces.Length == 2 && !double.TryParse(pieces[1], NumberStyles.Float, CultureInfo.InvariantCulture, out denominator))
                    || denominator == 0)
                {
                    return 0;
                }
                total += numerator / denominator;
            }
            return total;
        }

        private static object Clone(object source, bool copyItems)
        {
            var type = source.GetType();
            if (source is string || type.IsValueType)
            {
                return source;
            }
            var list = source as IList;
            if (copyItems && list != null && !type.IsArray && type.GetConstructor(Type.EmptyTypes) != null)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in list)
                {
                    copy.Add(item == null ? null : Clone(item, false));
                }
                return copy;
            }
            return memberwiseClone.Invoke(source, null);
        }

        private static TTarget Map<TSource, TTarget>(TSource source) where TTarget : new()
        {
            var target = new TTarget();
            if (source == null)
            {
                return target;
            }
            var targetProperties = typeof(TTarget).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanWrite && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0)
                .GroupBy(p => p.Name)
                .ToDictionary(g => g.Key, g => g.First());
            foreach (var property in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .GroupBy(p => p.Name)
                .Select(g => g.First()))
            {
                PropertyInfo targetProperty;
                if (targetProperties.TryGetValue(property.Name, out targetProperty)
                    && targetProperty.PropertyType.IsAssignableFrom(property.PropertyType))
                {
                    targetProperty.SetValue(target, property.GetValue(source, null), null);
                }
            }
            return target;
        }
    }
}
