using System.Collections.Concurrent;
using Microsoft.UI.Xaml.Data;

namespace WhisperUI;

/// <summary>
/// The converter the XAML files name as {StaticResource FuncConverter}. Its parameter is
/// "Name_rest": the converter registered as Name converts the value with "rest" as parameter.
/// </summary>
public class FuncConverter : IValueConverter
{
    public static ConcurrentDictionary<string, SimpleConverter> Converters { get; } = new();

    public object? Convert(object? value, Type targetType, object? parameter, string language)
    {
        var text = parameter?.ToString() ?? string.Empty;
        var split = text.IndexOf('_');
        var name = split < 0 ? text : text[..split];
        var rest = split < 0 ? string.Empty : text[(split + 1)..];
        return Converters.TryGetValue(name, out var converter) ? converter.Convert(value, rest) : value;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, string language)
        => throw new NotSupportedException();
}

/// <summary>One named conversion of FuncConverter: (value, parameter) → result.</summary>
public class SimpleConverter(Func<object?, object?, object?> convert)
{
    public object? Convert(object? value, object? parameter) => convert(value, parameter);

    public object? Convert(object? value, Type? targetType, object? parameter, string? language) => convert(value, parameter);
}
