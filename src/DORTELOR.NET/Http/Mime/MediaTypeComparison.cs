using System;

namespace DORTELOR.NET.Http.Mime
{
    /// <summary>
    /// <see cref="MediaType"/> comparation rule.
    /// </summary>
    [Flags]
    public enum MediaTypeComparison
    {
        /// <summary>
        /// Compare two media type type first component.
        /// </summary>
        Type = 1,

        /// <summary>
        /// Compare two media type tree component.
        /// </summary>
        Tree = 2,

        /// <summary>
        /// Compare two media type name component.
        /// </summary>
        Name = 4,

        /// <summary>
        /// Compare two media type suffix component.
        /// </summary>
        Suffix = 8,

        /// <summary>
        /// Compare two media type parameter component.
        /// </summary>
        Parameters = 16,

        /// <summary>
        /// Ignore comparison of two properties that are null.
        /// </summary>
        IgnoreNullValues = 32,
        Full = Type | Tree | Name | Suffix | Parameters
    }
}
