using System.Numerics;
using DORTELOR.NET;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics.CodeAnalysis;

namespace System.Linq
{
    public static class LinqExtensions
    {
        public static T FirstOrNull<T>(this IReadOnlyList<T> collection)
        {
            if (collection == null || collection.Count == 0)
            {
                return default;
            }

            return collection[0];
        }

        public static T FirstOrNull<T>(this IReadOnlyList<T> collection, Func<T> defaultValue)
        {
            return collection == null || collection.Count == 0 ? defaultValue() : collection[0] ?? defaultValue();
        }

        public static bool IsNullOrEmpty([NotNullWhen(false)] this string s)
        {
            return string.IsNullOrEmpty(s);
        }
        
        public static bool Not(this bool b) => !b;
    
        public static IEnumerable<(T Item, int Index)> WithIndex<T>(this IEnumerable<T> source)
        {
            return source.Select((item, index) => (item, index));
        }
        
        /// <summary>
        /// Returns the second element of a sequence, or a default value if the sequence
        /// contains fewer then two elements.
        /// </summary>
        /// <typeparam name="TSource">The type of the elements of source.</typeparam>
        /// <param name="source">
        /// The System.Collections.Generic.IEnumerable`1 to return an element from.
        /// </param>
        /// <returns>
        /// A default value if the sequence contains fewer then two elements; the second element otherwise.
        /// </returns>
        public static TSource SecondOrDefault<TSource>(this IEnumerable<TSource> source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (source.Count() < 2)
            {
                return default;
            }

            return source.Skip(1).Take(1).FirstOrDefault();
        }
    
        /// <summary>
        /// Returns the second element of an enumerable collection or a given default value
        /// if the collection has fewer than two elements.
        /// </summary>
        /// <typeparam name="TSource">The type of the elements of the collection.</typeparam>
        /// <param name="source">The collection to return an element from.</param>
        /// <param name="defaultValue">The value to return if the collection has fewer than two elements.</param>
        /// <returns>The second element of the enumerable collection if it has at least two elements; otherwise, the specified default value.</returns>
        public static TSource SecondOrDefault<TSource>(this IEnumerable<TSource> source, TSource defaultValue)
        {
            return source.Skip(1).FirstOrDefault(defaultValue);
        }
    }
}
