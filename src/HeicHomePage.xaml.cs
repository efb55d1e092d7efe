using Microsoft.UI.Xaml.Controls;
using WhisperUI.Apps.WhisperUI;

namespace WhisperUI;

/// <summary>The HEIC studio's home: open photos, convert them and see the results.</summary>
public sealed partial class HeicHomePage : Page
{
    public HeicConversionPageViewModel VM = IOC.Container.GetInstance<HeicConversionPageViewModel>();

    public HeicHomePage()
    {
        InitializeComponent();
        VM.GetXamlRootCallback = () => XamlRoot;
    }

    void PickFiles() => VM.PickFileCommand.Execute(null);

    void Convert() => VM.GenerateNowCommand.Execute(null);

    void Clear() => VM.CloseCommand.Execute(null);
}
