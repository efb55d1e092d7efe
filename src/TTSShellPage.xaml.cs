/*
 * Runs the text-to-speech shell page. The constructor hands the view model this page's XamlRoot
 * and root grid, routes navigation-menu selections into the view model's frame, and keeps a
 * go-back button aligned with the navigation control's first button. The button is realigned on
 * resize and whenever CanGoBack turns true. The view model's load is started half a second after
 * the page loads.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using bosxixi.Toolkit14;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;

namespace WhisperUI;

public sealed partial class TTSShellPage : Page
{
    public TTSShellPageViewModel VM = IOC.Container.GetInstance<TTSShellPageViewModel>();
    public ThemeColorViewModel ThemeColorVM = IOC.Container.GetInstance<ThemeColorViewModel>();

    public TTSShellPage()
    {
        InitializeComponent();
        if (AppGlobalSettings.IsSkiaMacOSApp && AppGlobalSettings.IsFasterSpeechStudioApp)
        {
            HeroOverlayImage.Visibility = Visibility.Visible;
        }

        VM.GetXamlRootCallback = () => this.XamlRoot;
        UIMessageCenter.Action = a =>
        {
        };
        this.Loaded += Page_Loaded;

        VM.AddNewCallback = b => { root.Children.Add(b); };
        VM.AddNewGrid = root;
        logvb.Visibility = Visibility.Visible;
        navUI2.Visibility = Visibility.Visible;
        navUI2.SelectionChanged += async (a, b) =>
        {
            await NavigateToMenuItem(b);
        };
        // Realigns only when CanGoBack is true, so the button keeps its old position while it has
        // no use.
        this.VM.PropertyChanged += (a, b) =>
        {
            if (b.PropertyName == nameof(VM.CanGoBack))
            {
                if (VM.CanGoBack)
                    ReAlignGoBackButtonScreenPosition();
            }
        };


        if (AppGlobalSettings.IsUno5App)
        {
            ThemeColorVM.GetXamlRootCallback = () => this.XamlRoot;
            // The colours are RGB triples, and theme handling is set up only in the Uno 5 build.
            ThemeColorVM.DarkThemeColor = (41, 43, 48);
            ThemeColorVM.LightThemeColor = (219, 219, 219);
            ThemeColorVM.BrushCallback = (c) => { this.Background = c; };
            ThemeColorVM.ReloadThemeColor();
        }

        this.SizeChanged += ShellPage_SizeChanged;
    }

    private void ShellPage_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        ReAlignGoBackButtonScreenPosition();
    }

    void ReAlignGoBackButtonScreenPosition()
    {
        // The result is null before navUI2 has a button in its visual tree, and then nothing
        // moves.
        var vc = ViewManagementService.FindVisualChild<Button>(navUI2);
        if (vc != null)
        {
            // The transform's offset is the found button's position relative to this page, so the
            // go-back button follows it, shifted 110 units left.
            if (vc.TransformToVisual(this) is MatrixTransform r)
            {
                gobackbtnrender.TranslateX = r.Matrix.OffsetX - 110;
                gobackbtnrender.TranslateY = r.Matrix.OffsetY;
            }
        }
    }


    public object MainGrid => root;

    async void Page_Loaded(object sender, RoutedEventArgs e)
    {
        // The delay runs on a pool thread, so the Loaded handler returns at once.
        await Task.Run(async () =>
        {
            await Task.Delay(500);

            IOC.RunAtUI(async () => await VM.LoadAsync());
        });
    }

    async Task NavigateToMenuItem(bosxixi.Toolkit14.MenuItem menu)
    {
        // Titles missing from VM.Frames are ignored. Picking the page already shown reloads it
        // through IReloadData instead of navigating again.
        if (VM.Frames.TryGetValue(menu.Title, out _))
        {
            if (menu.PageType != null)
            {
                if (menu.PageType == VM.Frame.CurrentSourcePageType && ((ContentControl)VM.Frame).Content is IReloadData rd)
                    await rd.ReloadDataAsync();
                else
                    VM.Frame.Navigate(menu.PageType, menu.Parameter);
            }

            // Raising this makes the PropertyChanged handler reposition the go-back button.
            VM.RaisePropertyChanged(nameof(VM.CanGoBack));
        }

    }

    public UIElementCollection Root => root.Children;
}
