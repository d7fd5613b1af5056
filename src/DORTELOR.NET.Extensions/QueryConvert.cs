using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Text;

namespace DORTELOR.NET.Query;

public class QueryConvert
{
    /// <summary>
    /// Converts an <c><paramref name="obj"/></c> of type <typeparamref name="T"/> to a querystring
    /// by identifying properties with the <see cref="QueryPropertyAttribute"/> attribute 
    /// and producing a querystring by concatenating the URL-encoded value of the <c><paramref name="obj"/></c> property
    /// with the name of the attribute. For <c>IList</c>, e.g. List and Array, all elements are iterated
    /// and appended to the query string using the same query parameter name.
    /// </summary>
    /// <example>
    /// <code>
    /// public class MyQuery
    /// {
    ///     [QueryProperty]
    ///     public string MyQueryParam => "Parameter Value";
    ///
    ///     [QueryProperty]
    ///     public List&lt;string&gt; MyList => new List&lt;string&gt;() { "Value1", "Value2" };
    ///
    ///     [QueryProperty]
    ///     public int[] MyIntArray => new int[3]{ 1,2,3 };
    /// }
    ///
    /// var convertedObjectToQueryString = QueryConvert.SerializeObject(new MyQuery());
    ///  // convertedObjectToQueryString == MyQueryParam=Parameter%20Value&amp;MyList=Value1&amp;MyList=Value2&amp;MyIntArray=1&amp;MyIntArray=2&amp;MyIntArray=3
    /// </code>
    /// </example>
    /// <remarks>
    /// It supports the serialization of fields and properties using different <c><see cref="BindingFlags"/></c>
    /// </remarks>
    /// <typeparam name="T">Type of the object to be queryified</typeparam>
    /// <param name="obj">Object to be converted</param>
    /// <returns>The serialized query string, without a trailing ampersand.
    /// </returns>
    public static string SerializeObject<T>(T obj)
    {
        StringBuilder sb = new StringBuilder(20);
        ProcessFields(obj, sb);
        ProcessProperties(obj, sb);
        var qs = sb.ToString();
        return !string.IsNullOrWhiteSpace(qs) ? qs.Remove(qs.Length - 1) : string.Empty;
    }
        
    private static void ProcessProperties<T>(T obj, StringBuilder sb)
    {
        var propertyInfos = obj
            .GetType()
            .GetProperties(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            
        foreach (var pi in propertyInfos)
        {
            var attribute = (QueryPropertyAttribute)pi.GetCustomAttribute(typeof(QueryPropertyAttribute));
            if (attribute == null) continue;
            
            var objValue = pi.GetValue(obj);
            if (objValue == null) continue;
            
            Append(sb, attribute, pi, objValue);
        }
    }

        
    private static void ProcessFields<T>(T obj, StringBuilder sb)
    {
        var fieldInfos = obj
            .GetType()
            .GetFields(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            
        foreach (var fi in fieldInfos)
        {
            var attribute = (QueryPropertyAttribute)fi.GetCustomAttribute(typeof(QueryPropertyAttribute));
            if (attribute == null) continue;
            var objValue = fi.GetValue(obj);
            if (objValue == null) continue;
            Append(sb, attribute, fi, objValue);
        }
    }

    private static void Append(StringBuilder sb, QueryPropertyAttribute attribute, MemberInfo memberInfo, object value)
    {
        var paramName = attribute.QueryParamName ?? memberInfo.Name;
        var listType = typeof(IList);
        var memberType = memberInfo is FieldInfo fi ? fi.FieldType : (memberInfo as PropertyInfo)?.PropertyType;

        if (listType.IsAssignableFrom(memberType))
        {
            foreach (var item in (IEnumerable)value)
            {
                sb.Append($"{paramName}={Uri.EscapeDataString($"{item}")}&");
            }
            return;
        }

        sb.Append($"{paramName}={Uri.EscapeDataString($"{value}")}&");
    }
}
