using Microsoft.UI.Xaml.Markup;

namespace WhisperUI;

/// <summary>XAML text by localisation key: {local:T Key=...}.</summary>
[MarkupExtensionReturnType(ReturnType = typeof(string))]
public class T : MarkupExtension
{

    public string Key { get; set; }

    protected override object ProvideValue() => Key.Translate();
}
