using System;
using System.Runtime.CompilerServices;

namespace DORTELOR.NET.Query;

/// <summary>
/// Use the attribute to mark a property in an object that will be converted to a query querystring using <see cref="QueryConvert.SerializeObject{T}"/> 
/// </summary> 
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public sealed class QueryPropertyAttribute : Attribute
{
    public QueryPropertyAttribute() {}
    public QueryPropertyAttribute(string paramName) => QueryParamName = paramName;

    /// <summary>
    /// The name of the value to be produced in the query string
    /// </summary>
    public string QueryParamName { get; }
}
