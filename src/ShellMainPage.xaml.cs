/*
 * Hosts a shell page that connects an IOC-provided view model to the page's root grid and XAML
 * root, turns navigation menu selections into frame navigation, and keeps a back-button overlay
 * positioned beside a button inside the navigation control. The constructor installs the callbacks
 * and event handlers. Loading the view model and setting the parameter-assist hooks wait until the
 * page's Loaded event.
 */
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using bosxixi.Toolkit14;
using WhisperUI.Apps.WhisperUI;
namespace WhisperUI;

public sealed partial class ShellMainPage : Page
{
    private string _navtoTT;
    public ShellMainPageViewModel VM = IOC.Container.GetInstance<ShellMainPageViewModel>();

    public ShellMainPage()
    {
        InitializeComponent();

        // Assigns a handler that ignores every message it receives.
        UIMessageCenter.Action = (c) =>
        {
        };
        this.Loaded += Page_Loaded;

        VM.GetXamlRootCallback = () => this.XamlRoot;
        VM.AddNewCallback = (c) => this.root.Children.Add(c);
        VM.AddNewGrid = this.root;

        this.logvb.Visibility = Visibility.Visible;
        this.navUI2.Visibility = Visibility.Visible;
        this.navUI2.SelectionChanged += async (a, b) =>
        {
            await NavigateToMenuItem(b);
        };

        // Re-aligns only when CanGoBack changes to true; NavigateToMenuItem raises this
        // notification after each handled selection.
        VM.PropertyChanged += (a, b) =>
        {
            if (b.PropertyName == "CanGoBack")
            {
                if (VM.CanGoBack == true)
                {
                    ReAlignGoBackButtonScreenPosition();
                }
            }
        };
        SizeChanged += ShellPage_SizeChanged;
    }
    private void ShellPage_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        ReAlignGoBackButtonScreenPosition();
    }
    /// <summary>
    /// Places the overlay 110 units left of the first Button found in navUI2, at the same height.
    /// For example, a button at offset (300, 40) gives a translation of (190, 40). If no button is
    /// found, or the transform is not a MatrixTransform, the overlay stays where it is.
    /// </summary>
    private void ReAlignGoBackButtonScreenPosition()
    {
        var obj = ViewManagementService.FindVisualChild<Button>(this.navUI2);
        if (obj is not null)
        {
            var matrix3x = obj.TransformToVisual(this) as MatrixTransform;
            if (matrix3x is not null)
            {
                this.gobackbtnrender.TranslateX = matrix3x.Matrix.OffsetX - 110;
                this.gobackbtnrender.TranslateY = matrix3x.Matrix.OffsetY;
            }
        }
    }
    public object MainGrid { get { return root; } }
    async void Page_Loaded(object sender, RoutedEventArgs e)
    {
        await LoadViewModelAsync();

        IParameterAssist.MultilineAssist = (a) => AIFindText.BuildMultiLine(a);
        // The continuation is called only if a profile was acquired; otherwise it is never called.
        IParameterAssist.AIProfileCallback = async (a) =>
        {
            await AIFindText.TryLoadAIProfileAsync(a);
            if (AIFindText.AIProfileAcquired is not null)
            {
                a(AIFindText.AIProfileAcquired);
            }
        };
        IParameterAssist.HasAI = (a) => AIFindText.CanCreate(a);
    }
    private async Task LoadViewModelAsync()
    {
        // Waits half a second, then queues the view model load on the UI thread without awaiting
        // its completion.
        await Task.Delay(500);
        IOC.RunAtUI(async () => { await VM.LoadAsync(); });
    }
    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
    }

    /// <summary>
    /// Ignores titles that are not keys in VM.Frames. Selecting the current page again reloads its
    /// data when it implements IReloadData, and otherwise navigates to it again. A null PageType
    /// skips navigation but still raises the CanGoBack notification.
    /// </summary>
    async Task NavigateToMenuItem(MenuItem menu)
    {
        if (VM.Frames.ContainsKey(menu.Title))
        {
            if (menu.PageType is not null)
            {
                if (menu.PageType == VM.Frame.CurrentSourcePageType)
                {
                    if (VM.Frame.Content is IReloadData items)
                    {
                        await items.ReloadDataAsync();
                    }
                    else
                    {
                        VM.Frame.Navigate(menu.PageType, menu.Parameter);
                    }
                }
                else
                {
                    VM.Frame.Navigate(menu.PageType, menu.Parameter);
                }
            }

            VM.RaisePropertyChanged(nameof(VM.CanGoBack));
        }
    }

    public UIElementCollection Root
    {
        get { return root.Children; }
    }
}
