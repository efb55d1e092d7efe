using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

namespace WhisperUI;

/// <summary>
/// aria2's piece bitfield (hex, one bit a piece, first piece in the high bit) → a geometry with a
/// bar for each piece downloaded, on a strip one unit high and one unit a piece wide.
/// </summary>
public class ByteToColorConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, string language) => ToGeometry(value as string);

    public object? ConvertBack(object? value, Type targetType, object? parameter, string language) => throw new NotSupportedException();

    public static Geometry ToGeometry(string? bits)
    {
        var group = new GeometryGroup();
        var pieces = (bits ?? string.Empty).Length * 4;
        // Spans the whole strip, so a stretched path keeps the pieces in place.
        group.Children.Add(new LineGeometry { StartPoint = new Windows.Foundation.Point(0, 0), EndPoint = new Windows.Foundation.Point(Math.Max(1, pieces), 1) });
        for (var i = 0; i < pieces; i++)
        {
            var nibble = System.Convert.ToInt32(bits![i / 4].ToString(), 16);
            if ((nibble & (8 >> (i % 4))) != 0)
                group.Children.Add(new RectangleGeometry { Rect = new Windows.Foundation.Rect(i, 0, 1, 1) });
        }
        return group;
    }
}
