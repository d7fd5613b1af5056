/*
 * Parses, formats and compares HTTP media types such as 'application/vnd.api+json; charset=utf-8',
 * splitting them into type, tree, name, suffix and a parameter dictionary. Parse cuts the string
 * at the first ';', then at '/', then at the last '+', and then lifts a 'vnd', 'prs' or 'x' prefix
 * into the tree; ToString rebuilds the same shape. Equality is driven by MediaTypeComparison
 * flags, and the record's own Equals and == go through the Full comparison. The TypeConverter
 * attribute lets string-based binding create instances through MediaTypeConverter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace DORTELOR.NET.Http.Mime;

/// <summary>
/// Represent an instance of HTTP media-type.
/// </summary>
[TypeConverter(typeof(MediaTypeConverter))]
public record MediaType
{
    /// <summary>
    /// Create a new instance of <see cref="MediaType"/>.
    /// </summary>
    public MediaType(string Type, string Tree, string Name, string Suffix, IReadOnlyDictionary<string, string> Parameters)
    {
        // ToString tolerates a null Parameters, but Equals with the Parameters flag reads Count on
        // both sides and needs non-null dictionaries.
        this.Type=Type;
        this.Tree=Tree;
        this.Name=Name;
        this.Suffix=Suffix;
        this.Parameters=Parameters;
    }

    /// <summary>
    /// Type of MediaType before '/' e.g 'application' in 'application/json'.
    /// </summary>
    public string Type {get;init;}

    /// <summary>
    /// Tree of MediaType 
    /// </summary>
    public string Tree {get;init;}

    /// <summary>
    /// Name of the MediaType
    /// </summary>
    public string Name {get;init;}

    /// <summary>
    /// Extension of the MediaType e.g 'xml' in 'application/atom+xml'
    /// </summary>
    public string Suffix {get;init;}

    /// <summary>
    /// Extra media-type parameters e.g charset=utf-8. 
    /// </summary>
    public IReadOnlyDictionary<string, string> Parameters {get;init;}

    /// <summary>
    /// Parse string form of media-type into an instance.
    /// </summary>
    public static MediaType Parse(string value)
    {
        // Blank input is an argument error; a missing type or name further down raises
        // FormatException instead.
        if(string.IsNullOrWhiteSpace(value))
            throw new ArgumentException("Invalid media type.", nameof(value));

        string? paramPart = null;

        // Only the first ';' splits; everything after it, including further ';', goes to
        // ParseParameters. Nothing is trimmed, so 'text/html ; q=1' keeps 'html ' as the name.
        var semicolonIndex = value.IndexOf(';');
        if(semicolonIndex >= 0)
        {
            paramPart = value.Substring(semicolonIndex + 1);
            value = value.Substring(0, semicolonIndex);
        }

        var parameters = ParseParameters(paramPart);

        var slashIndex = value.IndexOf('/');
        // Rejects a missing slash (-1), an empty type ('/json' gives 0) and an empty name ('text/'
        // ends in the slash).
        if(slashIndex <= 0 || slashIndex == value.Length - 1)
            throw new FormatException("Invalid media type.");

        var type = value.Substring(0, slashIndex);
        var main = value.Substring(slashIndex + 1);

        string? suffix = null;
        // The last '+' wins: 'application/a+b+json' gives name 'a+b' and suffix 'json'.
        var suffixIndex = main.LastIndexOf('+');
        if(suffixIndex >= 0)
        {
            suffix = main.Substring(suffixIndex + 1);
            main = main.Substring(0, suffixIndex);
        }

        string? tree = null;
        // Only a case-sensitive 'vnd', 'prs' or 'x' before the first '.' becomes the tree. For
        // example, 'vnd.ms-excel' gives tree 'vnd' and name 'ms-excel', while 'com.example' stays
        // whole as the name.
        var dotIndex = main.IndexOf('.');
        if(dotIndex > 0)
        {
            var maybeTree = main.Substring(0, dotIndex);
            if(maybeTree == "vnd" || maybeTree == "prs" || maybeTree == "x"){
                tree = maybeTree;
                main = main.Substring(dotIndex + 1);
            }
        }
        
        return new MediaType(type, tree, main, suffix, parameters);
    }

    /// <summary>
    /// Parse media type parameters.
    /// </summary>
    private static Dictionary<string, string> ParseParameters(string input)
    {
        // Empty or blank input yields an empty dictionary, never null.
        if(string.IsNullOrWhiteSpace(input))
            return new();

        // Keys are case-insensitive, so a later 'Charset' overwrites an earlier 'charset'. Values
        // keep their case and any quotes.
        var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        foreach(var parameter in input.Split(';', StringSplitOptions.RemoveEmptyEntries))
        {
            var eq = parameter.IndexOf('=');
            // Entries with no '=' or starting with '=' are dropped without error.
            if(eq > 0)
            {
                var key = parameter.Substring(0, eq).Trim();
                var val = parameter.Substring(eq + 1).Trim();
                result[key] = val;
            }
        }

        return result.Count > 0 ? result : new();
    }

    /// <summary>
    /// Rebuilds 'type/[tree.]name[+suffix]' and appends the parameters joined by '; ' in dictionary
    /// order. For example, 'text/html;charset=utf-8' comes back as 'text/html; charset=utf-8'.
    /// </summary>
    public override string ToString()
    {
        var typePart = this.Tree is null ? $"{Name}" : $"{Tree}.{Name}";
        var main = this.Suffix is null ? $"{Type}/{typePart}" : $"{Type}/{typePart}+{Suffix}";

        if(this.Parameters is null || this.Parameters.Count == 0)
            return main;

        var paramsPart = string.Join("; ", this.Parameters.Select(kv => $"{kv.Key}={kv.Value}"));
        return $"{main}; {paramsPart}";
    }

    /// <summary>
    /// Compare this media type with another one using the given comparison rules.
    /// </summary>
    public bool Equals(MediaType other, MediaTypeComparison mediaTypeComparison)
    {
        if(other is null)
            return false;

        var equal = true;
        // With IgnoreNullValues, a component that is null on either side is skipped rather than
        // failing the match.
        var ignoreNulls = mediaTypeComparison.HasFlag(MediaTypeComparison.IgnoreNullValues);

        if(mediaTypeComparison.HasFlag(MediaTypeComparison.Type) && !(ignoreNulls && (this.Type is null || other.Type is null)))
            equal &= string.Equals(this.Type, other.Type, StringComparison.OrdinalIgnoreCase);

        if(mediaTypeComparison.HasFlag(MediaTypeComparison.Tree) && !(ignoreNulls && (this.Tree is null || other.Tree is null)))
            equal &= string.Equals(this.Tree, other.Tree, StringComparison.OrdinalIgnoreCase);

        if(mediaTypeComparison.HasFlag(MediaTypeComparison.Name) && !(ignoreNulls && (this.Name is null || other.Name is null)))
            equal &= string.Equals(this.Name, other.Name, StringComparison.OrdinalIgnoreCase);

        if(mediaTypeComparison.HasFlag(MediaTypeComparison.Suffix) && !(ignoreNulls && (this.Suffix is null || other.Suffix is null)))
            equal &= string.Equals(this.Suffix, other.Suffix, StringComparison.OrdinalIgnoreCase);

        if(mediaTypeComparison.HasFlag(MediaTypeComparison.Parameters))
        {
            if(ignoreNulls)
            {
                // In this mode only keys present in both dictionaries must agree, and extra keys
                // on either side are ignored. For example, {charset=utf-8} matches {charset=UTF-8,
                // q=1}.
                var larger = this.Parameters.Count < other.Parameters.Count ? other.Parameters : this.Parameters;
                var smaller = this.Parameters.Count < other.Parameters.Count ? this.Parameters : other.Parameters;

                foreach(var kv in larger)
                {
                    if(smaller.TryGetValue(kv.Key, out var otherValue) && !string.Equals(kv.Value, otherValue, StringComparison.OrdinalIgnoreCase))
                    {
                        equal = false;
                        break;
                    }
                }
            }
            else
            {
                // Strict mode needs equal counts, and every key of this must be found in other,
                // using other's key comparer, with a case-insensitively equal value.
                equal &= this.Parameters.Count == other.Parameters.Count
                    && this.Parameters.All(kv => other.Parameters.TryGetValue(kv.Key, out var otherValue) && string.Equals(kv.Value, otherValue, StringComparison.OrdinalIgnoreCase));
            }
        }

        return equal;
    }

    /// <summary>
    /// Compare this media type with another one using <see cref="MediaTypeComparison.Full"/>.
    /// </summary>
    public virtual bool Equals(MediaType other) => this.Equals(other, MediaTypeComparison.Full);

    /// <summary>
    /// Hashes type, tree, name and suffix case-insensitively and leaves parameters out, so values
    /// that differ only in parameters share a hash. A null part formats as empty, e.g.
    /// 'text/.html+'.
    /// </summary>
    public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode($"{Type}/{Tree}.{Name}+{Suffix}");
}
