using Microsoft.UI.Xaml;

namespace WhisperUI;

public partial class App : Application
{
    /// <summary>The program's main window.</summary>
    public static Window? MainWindow { get; set; }

    /// <summary>False while the program closes its main window itself.</summary>
    public static bool HandleClosedEvents { get; set; } = true;

    public App()
    {
        this.InitializeComponent();
    }

    protected override void OnLaunched(LaunchActivatedEventArgs args)
    {
        AppGlobalSettings.IsUno5App = true;
        FuncConverterX.InitConverter(() => Visibility.Collapsed, () => Visibility.Visible);
        MainWindow = new WhisperUI.MainWindow();
        MainWindow.Activate();
    }
}
