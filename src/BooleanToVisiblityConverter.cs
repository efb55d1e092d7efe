/*
 * Maps a bound bool to Visibility for one-way bindings; the parameter "r" inverts it so true
 * collapses the element.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace WhisperUI;

public class BooleanToVisiblityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        if (parameter?.ToString() == "r")
        {
            // The value is unboxed directly, so a null value throws NullReferenceException and a
            // non-bool one throws InvalidCastException.
            return ((bool)value) ? Visibility.Collapsed : Visibility.Visible;
        }
        else
            return ((bool)value) ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        throw new NotImplementedException();
    }
}
