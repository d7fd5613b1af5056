/*
 * Adds general-purpose extension methods to the System namespace so they are visible wherever
 * System is imported. They include chaining helpers that run a delegate on a value and return
 * either the value or the delegate's result, a query-string shortcut over QueryConvert, and Base64
 * round-trips between strings, bytes and Base64 text in a chosen encoding, UTF-8 by default.
 */
using DORTELOR.NET.Query;
using System.Threading.Tasks;
using System.CodeDom.Compiler;
using System.Text;
using System.Diagnostics.CodeAnalysis;

namespace System
{
    public static class GlobalExtensionMethods
    {
        public static string ToQueryString(this object o)
        {
            return QueryConvert.SerializeObject(o);
        }

        public static T Apply<T>(this T obj, Action<T> action)
        {
            action(obj);
            return obj;
        }
        
        public static Task<T> ApplyAsync<T>(this T obj, Func<T, Task> action)
        {
            // The continuation waits for the action's task and then returns obj; GetResult
            // rethrows the action's own exception, so the returned task faults with it instead of
            // yielding obj.
            return action(obj).ContinueWith(t => { t.GetAwaiter().GetResult(); return obj; });
        }

        public static TOut Let<TIn, TOut>(this TIn obj, Func<TIn, TOut> func)
        {
            return func(obj);
        }
        
        #region Base64

        public static string ToBase64(this byte[] b)
        {
            return Convert.ToBase64String(b);
        }
        
        public static string ToBase64(this string s)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
        }

        public static string ToBase64(this string s, Encoding encoding)
        {
            return Convert.ToBase64String(encoding.GetBytes(s));
        }
        
        /// <summary>
        /// Returns the Base64 text itself as bytes, e.g. bytes 0x68 0x69 give the text "aGk=" and
        /// then its four UTF-8 bytes.
        /// </summary>
        public static byte[] ToBase64Array(this byte[] b)
        {
            return Encoding.UTF8.GetBytes(b.ToBase64());
        }
        
        public static byte[] ToBase64Array(this byte[] b, Encoding encoding)
        {
            return encoding.GetBytes(b.ToBase64());
        }

        public static byte[] ToBase64Array(this string s)
        {
            return Encoding.UTF8.GetBytes(s.ToBase64());
        }

        public static byte[] ToBase64Array(this string s, Encoding encoding)
        {
            // The same encoding is used both to turn s into bytes and to turn the resulting Base64
            // text into bytes.
            return encoding.GetBytes(s.ToBase64(encoding));
        }

        public static byte[] FromBase64(this string s)
        {
            return Convert.FromBase64String(s);
        }

        /// <summary>
        /// Treats b as the bytes of Base64 text and decodes that text; malformed text throws
        /// FormatException from Convert.
        /// </summary>
        public static byte[] FromBase64(this byte[] b)
        {
            return Convert.FromBase64String(Encoding.UTF8.GetString(b));
        }

        public static byte[] FromBase64(this byte[] b, Encoding encoding)
        {
            return Convert.FromBase64String(encoding.GetString(b));
        }

        public static string FromBase64ToString(this byte[] b)
        {
            return Encoding.UTF8.GetString(b.FromBase64());
        }
        
        public static string FromBase64ToString(this byte[] b, Encoding encoding)
        {
            return encoding.GetString(b.FromBase64());
        }
        
        public static string FromBase64ToString(this string s)
        {
            return Encoding.UTF8.GetString(s.FromBase64());
        }
        
        public static string FromBase64ToString(this string s, Encoding encoding)
        {
            return encoding.GetString(s.FromBase64());
        }
        #endregion
    }
}
