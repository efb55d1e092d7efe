using System;
using Microsoft.UI.Xaml.Data;

namespace WhisperUI;

/// <summary>True (expanded) gives the collapse chevron, false the expand chevron.</summary>
public class ExpandCollapseGlyphConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
        => value is true ? "\xE70E" : "\xE70D";

    public object ConvertBack(object value, Type targetType, object parameter, string language)
        => throw new NotImplementedException();
}
