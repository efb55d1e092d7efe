/*
 * Code-behind for a page that hands its view model a lazily read XamlRoot and its progress bar,
 * forwards dropped data to it, and starts loading half a second after the page loads. On Uno 5
 * builds it also sets a theme-dependent background. Unloading cancels running work and clears the
 * page references held by the view model.
 */
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.ApplicationModel.DataTransfer;

namespace WhisperUI;

public sealed partial class AIPhotoOpsPage : Page
{
    public AIPhotoOpsPageViewModel VM = IOC.Container.GetInstance<AIPhotoOpsPageViewModel>();
    public ThemeColorViewModel ThemeColorVM = IOC.Container.GetInstance<ThemeColorViewModel>();


    public AIPhotoOpsPage()
    {
        this.InitializeComponent();
        this.Loaded += this.AIPhotoOpsPage_Loaded;
        this.Unloaded += this.AIPhotoOpsPage_Unloaded;
        // The lambda reads XamlRoot at call time, because XamlRoot is null until the page is
        // attached.
        VM.GetXamlRootCallback = () => this.XamlRoot!;
        VM.RelativeProgress = rbar;

        if(AppGlobalSettings.IsUno5App)
        {
            ThemeColorVM.GetXamlRootCallback = () => this.XamlRoot!;
            this.ThemeColorVM.DarkThemeColor = (41, 43, 48);
            this.ThemeColorVM.LightThemeColor = (219, 219, 219);
            this.ThemeColorVM.BrushCallback =
                (c) =>
            {
                this.Background = c;
            };
            this.ThemeColorVM.ReloadThemeColor();
        }

        this.AllowDrop = true;
        this.DragOver += Grid_DragOver;
        this.Drop += async (s, e) =>
        {
            await this.VM.HandleDropAsync(e.DataView);
        };
    }

    private void Grid_DragOver(object sender, DragEventArgs e)
    {
        // Drop only fires if DragOver accepts an operation.
        e.AcceptedOperation = DataPackageOperation.Copy;
    }

    private async void AIPhotoOpsPage_Loaded(object sender, RoutedEventArgs e)
    {
        await Task.Delay(500);
        IOC.RunAtUI(async () =>
        {
            await this.VM.LoadAsync();
        });
    }

    private void AIPhotoOpsPage_Unloaded(object sender, RoutedEventArgs e)
    {
        // Once detached, a later Loaded on this instance no longer calls LoadAsync.
        this.Unloaded -= this.AIPhotoOpsPage_Unloaded;
        this.Loaded -= this.AIPhotoOpsPage_Loaded;

        VM.CancelCommand?.Execute(null);

        // The view model comes from the container and may outlive the page, so these references to
        // its controls are dropped.
        VM.RelativeProgress = null;
        VM.GetXamlRootCallback = null;
    }
}
