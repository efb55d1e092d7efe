/*
 * Code-behind wiring the container-resolved view model to the root grid, the NavigationCapsule
 * menu and a floating back button. Menu selections go through NavigateToMenuItem, which drives the
 * view model's Frame and then re-raises CanGoBack. The back button follows the first Button inside
 * the menu, and is realigned on resize and whenever CanGoBack turns true.
 */
using CommunityToolkit.WinUI.Animations;
using Microsoft.UI;
using Microsoft.UI.Composition;
using Microsoft.UI.Composition.SystemBackdrops;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.Win32;
using Orientation = Microsoft.UI.Xaml.Controls.Orientation;
using ParallaxGalleryControl;
using SCORPIOXINC.Toolkit.Std;
using System;
using System.Threading.Tasks;
using Windows.Data.Text;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Graphics;
using WhisperUI.Apps.WhisperUI;
using bosxixi.Toolkit14;
using WinRT;
using WhisperUI.Utilities;


namespace WhisperUI;



public sealed partial class ShellIWPage : Page
{

    private string _navtoTT = default;

            public ShellIWPageViewModel VM = IOC.Container.GetInstance<ShellIWPageViewModel>();




    public ShellIWPage()
    {

        this.InitializeComponent();


        bosxixi.Toolkit14.UIMessageCenter.Action = new((c) =>
        {
        });



        this.Loaded += Page_Loaded;


        // Lets the view model reach the page's XamlRoot and add elements to the root grid without
        // holding the page.
        VM.GetXamlRootCallback = () => XamlRoot;
        VM.AddNewCallback = (c) =>
        {
            root.Children.Add(c);
        };
        VM.AddNewGrid = root;

    logvb.Visibility = Visibility.Visible;
        navUI2.Visibility = Visibility.Visible;
        navUI2.SelectionChanged += async (a, b) =>
        {
            await NavigateToMenuItem(b);
        };


        VM.PropertyChanged += (a, b) =>
{
    // Only the true transition matters: the back button's Visibility is bound to CanGoBack, so it
    // is aligned as it appears.
    if (b.PropertyName == nameof(VM.CanGoBack) && VM.CanGoBack)
    {
        ReAlignGoBackButtonScreenPosition();
    }


};

        SizeChanged += ShellPage_SizeChanged;
    }

    private void ShellPage_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        ReAlignGoBackButtonScreenPosition();
    }

    private void ReAlignGoBackButtonScreenPosition()
    {
        if (ViewManagementService.FindVisualChild<Button>(navUI2) is Button btn)
        {
            if (btn.TransformToVisual(this) is MatrixTransform xx)
            {
                // Puts the back button 110 pixels left of the menu button's page-relative offset,
                // at the same height; a menu button at (400, 12) gives a translation of (290, 12).
                gobackbtnrender.TranslateX = xx.Matrix.OffsetX - 110;
                gobackbtnrender.TranslateY = xx.Matrix.OffsetY;
            }

        }
    }
    public object MainGrid => this.root;


    private async void Page_Loaded(object sender, RoutedEventArgs e)
    {

        this.ApplyLog("ТАМ В Page_Loaded");

    }




    protected override void OnNavigatedTo(NavigationEventArgs e)
    {

        this.ApplyLog(nameof(ShellIWPage) + ".OnNavigatedTo:Enter");

        base.OnNavigatedTo(e);

        this.ApplyLog(nameof(ShellIWPage) + ".OnNavigatedTo:Busy");

        // A pool thread waits 500 ms, then IOC.RunAtUI runs LoadAsync on the UI thread, so this
        // method returns and logs Done before loading starts.
        _ = Task.Run(async () =>
        {

            await Task.Delay(500);

            IOC.RunAtUI(async () =>
            {
                this.ApplyLog(nameof(ShellIWPage) + ".OnNavigatedTo:Entering==>" + VM.GetType().Name + ".LoadAsync");
                await VM.LoadAsync();
                this.ApplyLog(nameof(ShellIWPage) + ".OnNavigatedTo:Entering==>" + VM.GetType().Name + ".LoadAsync:Success");
            });
        });

        this.ApplyLog(nameof(ShellIWPage) + ".OnNavigatedTo:Done");
    }

    private async Task NavigateToMenuItem(MenuItem menu)
    {
        // Items whose Title has no entry in VM.Frames are ignored; an item without a PageType only
        // refreshes CanGoBack.
        if (VM.Frames.ContainsKey(menu.Title) == true)
        {
            if (menu.PageType != null)
            {
                // Reload happens only when the same page type is showing and its content
                // implements IReloadData; a matching page without it is navigated to again.
                var control = VM.Frame.CurrentSourcePageType == menu.PageType
                    ? VM.Frame.Content as IReloadData
                    : null;
                if (control != null)        // клик по той же самой странице... обновление.
                {
                    await control.ReloadDataAsync();
                }
                else
                {
                    VM.Frame.Navigate(menu.PageType, menu.Parameter);
                }
            }
            // Updates the back button's bound visibility and, through the PropertyChanged handler
            // in the constructor, its position.
            VM.RaisePropertyChanged(nameof(VM.CanGoBack));
        }

    }

    public UIElementCollection Root => this.root.Children;
}
