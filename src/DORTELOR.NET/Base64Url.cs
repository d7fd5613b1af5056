/*
 * Stores bytes as URL-safe Base64 text, with '+' and '/' swapped for '-' and '_' and trailing '='
 * padding dropped. Parsing rebuilds standard Base64 and decodes it, so malformed input throws.
 */
using System.Text;
using static System.Convert;

namespace DORTELOR.NET;

public readonly struct Base64Url
{
    private readonly string _value;

    /// <summary>
    /// The argument is standard Base64; it is decoded and then re-encoded in URL-safe form.
    /// </summary>
    public Base64Url(string base64) : this(FromBase64String(base64))
    {
    }

    public Base64Url(byte[] value)
    {
        _value = ToBase64String(value).Replace('+', '-').Replace('/', '_').TrimEnd('=');
    }

    public Base64Url()
    {
        _value = null;
    }

    public string Value => _value;

    public string ToBase64()
    {
        if (Value == null)
        {
            return null;
        }

        return ToBase64(Value);
    }

    private static string ToBase64(string value)
    {
        // Restores padding to a multiple of four, e.g. length 6 gives (4 - 2) % 4 = 2 '='
        // characters, and length 8 gives none.
        return value.PadRight(value.Length + (4 - (value.Length % 4)) % 4, '=').Replace('_', '/').Replace('-', '+');
    }

    /// <summary>
    /// Goes through Parse, so an invalid string throws at the point of conversion.
    /// </summary>
    public static implicit operator Base64Url(string base64Url)
    {
        return Parse(base64Url);
    }

    public static Base64Url Parse(string base64url)
    {
        return new Base64Url(ToBase64(base64url));
    }

    public static bool TryParse(string base64url, out Base64Url result)
    {

        // On failure the result keeps a null Value.
        result = default(Base64Url);

        try
        {
            result = Parse(base64url);
            return true;
        }
        catch
        {
            return false;
        }
    }

    public override string ToString()
    {
        // A default instance holds null, reported here as an empty string.
        return Value ?? string.Empty;
    }

    public string ToString(bool decode)
    {
        if (!decode)
        {
            return ToString();
        }

        var base64 = ToBase64();
        if (base64 == null)
        {
            return string.Empty;
        }
        var base64Bytes = FromBase64String(base64);
        return Encoding.UTF8.GetString(base64Bytes);
    }
    
    public static Base64Url FromDataString(string data)
    {
        return new Base64Url(Encoding.UTF8.GetBytes(data));
    }
}
