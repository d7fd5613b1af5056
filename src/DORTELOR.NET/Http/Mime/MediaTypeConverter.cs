/*
 * Converts between strings and MediaType for TypeDescriptor-based consumers. Strings go through
 * MediaType.Parse and instances come back through ToString, while any other source or target type
 * falls to the base TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace DORTELOR.NET.Http.Mime;
public class MediaTypeConverter : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext? context, Type sourceType)
    {
        return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
    }
    public override bool CanConvertTo(ITypeDescriptorContext? context, [NotNullWhen(true)] Type? destinationType)
    {
        return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);            
    }

    public override object? ConvertFrom(ITypeDescriptorContext? context, System.Globalization.CultureInfo? culture, object value)
    {
        // Parse errors propagate: ArgumentException for blank text and FormatException for a
        // missing type or name.
        if(value is string s)
            return  MediaType.Parse(s);
        else
        return base.ConvertFrom(context, culture, value);
    }

    public override object? ConvertTo(ITypeDescriptorContext? context, System.Globalization.CultureInfo? culture, object? value, Type destinationType)
    {
        // A null or non-MediaType value, or a non-string target, goes to the base converter.
        if(destinationType == typeof(string) && value is MediaType mediaType)
            return mediaType.ToString();
        else
        return base.ConvertTo(context, culture, value, destinationType);
    }
}
