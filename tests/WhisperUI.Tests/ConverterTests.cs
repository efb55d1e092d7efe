/*
 * Calls FuncConverter the way a XAML binding does, with a parameter made of a converter name, an
 * underscore and an argument, and checks the results of several named converters for visibility
 * and text. The static constructor gives FuncConverterX the collapsed and visible values before
 * any test runs, because the visibility converters return what those factories produce. The
 * argument r inverts a visibility result, and a name with no converter returns the value
 * unchanged.
 */
using bosxixi.Toolkit14;
using Xunit;
using Humanizer;
using Microsoft.UI.Xaml;

namespace WhisperUI.Tests;

/// <summary>The named converters, called as the XAML calls them: {StaticResource FuncConverter} with "Name_param".</summary>
public class ConverterTests
{
    static readonly FuncConverter converter = new();

    static ConverterTests() => FuncConverterX.InitConverter(() => Visibility.Collapsed, () => Visibility.Visible);

    static object? Convert(object? value, string parameter) => converter.Convert(value, typeof(object), parameter, "en");

    [Fact]
    public void Visibility_converters_show_and_hide_by_value_and_r_inverts()
    {
        Assert.Equal(Visibility.Visible, Convert(true, "BoolVisibilityConverter_"));
        Assert.Equal(Visibility.Collapsed, Convert(false, "BoolVisibilityConverter_"));
        Assert.Equal(Visibility.Collapsed, Convert(true, "BoolVisibilityConverter_r"));
        // 0 counts as false here, and r inverts it, so the result is Visible.
        Assert.Equal(Visibility.Visible, Convert(0, "BoolVisibilityConverter_r"));
        Assert.Equal(Visibility.Collapsed, Convert(true, "InvertedBoolVisibilityConverter_"));

        Assert.Equal(Visibility.Visible, Convert(new List<string> { "a" }, "HasItemsConverter_"));
        Assert.Equal(Visibility.Collapsed, Convert(new List<string>(), "HasItemsConverter_"));
        Assert.Equal(Visibility.Visible, Convert(null, "HasItemsConverter_r"));

        Assert.Equal(Visibility.Visible, Convert(new MessageItem { Message = "hi" }, "MessageItemVisibilityConverter_"));
        // A MessageItem that has only a MessageGenerator and no Message is collapsed.
        Assert.Equal(Visibility.Collapsed, Convert(new MessageItem { MessageGenerator = AsyncEnumerable.Empty<string>() }, "MessageItemVisibilityConverter_"));
    }

    [Fact]
    public void Text_converters_translate_and_size_and_unknown_names_pass_values_through()
    {
        // The translate converter accepts either the resource value or its key as a string, and
        // turns null into an empty string.
        Assert.Equal("/model   Switch model", Convert(LocalizationUI.ScorpioxCode_HelpModel, "ITranslateConverter_"));
        Assert.Equal("/model   Switch model", Convert("ScorpioxCode_HelpModel", "ITranslateConverter_"));
        Assert.Equal(string.Empty, Convert(null, "ITranslateConverter_"));

        // 100 MB is the boundary: a model of exactly that size gets the quality text and one a
        // megabyte smaller gets the speed text, both compared with the translated resources.
        Assert.Equal("Whisper_Code_PreferQuality".Translate(), Convert(new WhisperModel { Size = (long)100.Megabytes().Bytes }, "PreferPerfQuality_"));
        Assert.Equal("Whisper_Code_PreferSpeed".Translate(), Convert(new WhisperModel { Size = (long)99.Megabytes().Bytes }, "PreferPerfQuality_"));

        // The TimeSpan is one day, 2 h, 3 min, 4 s and 500 ms, and the output is 02:03:04.500, so
        // the day is left out of the text.
        Assert.Equal("02:03:04.500", Convert(new TimeSpan(1, 2, 3, 4, 500), "TSfffConverter_"));
        Assert.Equal("value", Convert("value", "NoSuchConverter_x"));
    }
}
