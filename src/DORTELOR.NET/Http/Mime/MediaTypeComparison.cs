using System;

namespace DORTELOR.NET.Http.Mime
{
    [Flags]
    public enum MediaTypeComparison
    {
        Type = 1,
        Tree = 2,
        Name = 4,
        Suffix = 8,
        Parameters = 16,
        IgnoreNullValues = 32,
        Full = Type | Tree | Name | Suffix | Parameters
    }
}
