/*
 * Draws a download's piece map as a strip. Setting Bits turns the string into a geometry through
 * ByteToColorConverter.ToGeometry and places it in a single Path. The Path stretches over the
 * control's width in a 4-pixel band at the bottom and is painted with the app's accent brush when
 * that resource exists.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Shapes;
using WhisperUI;

namespace ParallaxGalleryControl;

/// <summary>A thin strip showing which pieces of a download are there (Bits: aria2's hex bitfield).</summary>
public sealed class ProgressBarBits : UserControl
{
    /// <summary>
    /// Every change of Bits rebuilds the path's geometry from the new string.
    /// </summary>
    public static readonly DependencyProperty BitsProperty = DependencyProperty.Register(nameof(Bits), typeof(string), typeof(ProgressBarBits),
        new PropertyMetadata(null, (d, e) => ((ProgressBarBits)d).path.Data = ByteToColorConverter.ToGeometry(e.NewValue as string)));

    readonly Microsoft.UI.Xaml.Shapes.Path path = new() { Stretch = Microsoft.UI.Xaml.Media.Stretch.Fill, Height = 4, VerticalAlignment = VerticalAlignment.Bottom };

    public ProgressBarBits()
    {
        // Fill stays null, so nothing is painted, when there is no application, no such resource,
        // or a resource that is not a Brush.
        path.Fill = Application.Current?.Resources.TryGetValue("AccentFillColorDefaultBrush", out var brush) == true ? brush as Microsoft.UI.Xaml.Media.Brush : null;
        Content = path;
    }

    public string? Bits
    {
        get => (string?)GetValue(BitsProperty);
        set => SetValue(BitsProperty, value);
    }
}
