/*
 * Extension helpers: JSON conversion through System.Text.Json, and turning a hex colour string
 * into a partly transparent brush.
 */
using System.Linq;
using Microsoft.UI.Xaml.Media;

namespace System;
public static class systemextension
{
    public static T? FromJSONObjectEX<T>(this string jsonStr)
    {
        // Property names must match in case.
        return System.Text.Json.JsonSerializer.Deserialize<T>(jsonStr, new System.Text.Json.JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = false,
        });
    }

    public static string ToJSONStringEX<T>(this T obj)
    {
        return System.Text.Json.JsonSerializer.Serialize(obj);
    }

    /// <summary>
    /// Reads the first six hex digits after '#' as RR GG BB with alpha fixed at 200, so "#FF8000"
    /// gives R 255, G 128, B 0. Fewer digits leave an empty part, and byte.Parse throws.
    /// </summary>
    public static Brush ToBrush(this string p)
    {
        var hex = p.Trim('#');
        var r = byte.Parse(new string([.. hex.Take(2)]), System.Globalization.NumberStyles.HexNumber);
        var g = byte.Parse(new string([.. hex.Skip(2).Take(2)]), System.Globalization.NumberStyles.HexNumber);
        var b = byte.Parse(new string([.. hex.Skip(4).Take(2)]), System.Globalization.NumberStyles.HexNumber);
        return new SolidColorBrush(new()
        {
            R = r,
            B = b,
            G = g,
            A = 200
        });
    }
}
