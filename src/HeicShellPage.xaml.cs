/*
 * Hosts the app shell: a navigation control switches pages in the view model's frame, and the view
 * model adds elements to the root grid through a callback. Both view models come from the
 * container when the page is created. A go-back button overlay is moved to follow the navigation
 * control's first button on each resize and each time CanGoBack is raised while true.
 */
using ParallaxGalleryControl;
using System;
using System.Threading.Tasks;
using bosxixi.Toolkit14;
using Windows.ApplicationModel.Core;
using System.ComponentModel;
using Microsoft.UI.Xaml.Controls.Primitives;
using Windows.UI.Popups;

namespace WhisperUI;
public sealed partial class HeicShellPage : Microsoft.UI.Xaml.Controls.Page
{
    #region
    public HeicShellPageViewModel VM = IOC.Container.GetInstance<HeicShellPageViewModel>();

    public ThemeColorViewModel ThemeColorVM = IOC.Container.GetInstance<ThemeColorViewModel>();


    public HeicShellPage()
    {
        this.InitializeComponent();       


        if (AppGlobalSettings.IsMediaInfoProbeApp)
        {
            downloadConrol.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
        }

        // Replaces the message center action with an empty one, so messages sent to it are dropped
        // while this page is in use.
        bosxixi.Toolkit14.UIMessageCenter.Action = (c) =>
        {

        };

        this.Loaded += Page_Loaded;
        this.VM.AddNewCallback = (c) =>
        {
            this.root.Children.Add(c);
        };
        this.VM.AddNewGrid = this.root;
        logvb.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
        navUI2.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
        navUI2.SelectionChanged += async (a, b) =>
        {         
            await NavigateToMenuItem(b);
        };


        // Only a CanGoBack notification with CanGoBack true triggers repositioning, so a disabled
        // back state leaves the overlay where it was.
        VM.PropertyChanged += (a, b) =>
        {
            if (b.PropertyName == "CanGoBack" && VM.CanGoBack)
            {
                ReAlignGoBackButtonScreenPosition();
            }
        };

        SizeChanged += ShellPage_SizeChanged;


        // The colors and callbacks are set before ReloadThemeColor, so the reload has the RGB
        // tuples to use and a way to paint this page's background.
        if (AppGlobalSettings.IsUno5App)
        {
            ThemeColorVM.GetXamlRootCallback = () => this.XamlRoot;
            ThemeColorVM.DarkThemeColor = (41, 43, 48);
            ThemeColorVM.LightThemeColor = (219, 219, 219);

            ThemeColorVM.BrushCallback = (c) =>
            {
                this.Background = c;
            };
            ThemeColorVM.ReloadThemeColor();
        }


    }
    #endregion

    private void ShellPage_SizeChanged(object sender, Microsoft.UI.Xaml.SizeChangedEventArgs e)
    {
        ReAlignGoBackButtonScreenPosition();
    }


    private void ReAlignGoBackButtonScreenPosition()
    {
        var v = ViewManagementService.FindVisualChild<Microsoft.UI.Xaml.Controls.Button>(navUI2);
        if (v != null)
        {
            var matrixTransform = v.TransformToVisual(this) as Microsoft.UI.Xaml.Media.MatrixTransform;
            if (matrixTransform != null)
            {
                // Places the overlay 110 pixels left of the found button; a button at X 300 on the
                // page puts it at X 190, same Y.
                gobackbtnrender.TranslateX = matrixTransform.Matrix.OffsetX - 110;
                gobackbtnrender.TranslateY = matrixTransform.Matrix.OffsetY;
            }

        }
    }

    #region
    public object MainGrid => root;

    async void Page_Loaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {


    }

    async Task NavigateToMenuItem(MenuItem menu)
    {
        // Titles missing from Frames are ignored entirely, with no CanGoBack notification.
        if (VM.Frames.ContainsKey(menu.Title))
        {
            if (menu.PageType != null)
            {
                // Selecting the page already shown reloads its data in place when it implements
                // IReloadData, instead of navigating to it again.
                if (menu.PageType == VM.Frame.CurrentSourcePageType && VM.Frame.Content is IReloadData data)
                {
                    await data.ReloadDataAsync();
                }
                else
                    VM.Frame.Navigate(menu.PageType, menu.Parameter);
            }

            VM.RaisePropertyChanged("CanGoBack");
        }
    }
    #endregion

    public Microsoft.UI.Xaml.Controls.UIElementCollection Root => root.Children;
}
