/*
 * Connects a view model to this page's layout and turns menu selections into navigation in the
 * view model's frame. The view model can add elements to the root grid through a callback or
 * through the grid it is given. If the selected page is already showing and supports reloading,
 * its data is reloaded instead of navigating again. A go-back button is moved next to a button
 * found in the menu whenever the page resizes or going back becomes possible.
 */
using bosxixi.Toolkit14;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using System.ComponentModel;
using System.Threading.Tasks;

namespace WhisperUI
{
    public sealed partial class GPTShellPage
    {
        public GPTShellPageViewModel VM = IOC.Container.GetInstance<GPTShellPageViewModel>();

        public GPTShellPage()
        {
            this.InitializeComponent();
            maintxt.Text = ApplicationShared.UpdateAppName();
            // Black text is set only when adaptive theme is off and light theme is chosen;
            // otherwise the markup's colour stays.
            if (!AppGlobalSettings.AdaptiveTheme && AppGlobalSettings.UseLightTheme)
            {
                maintxt.Foreground = new SolidColorBrush(Microsoft.UI.Colors.Black);
            }

            // The empty handler replaces any earlier one, so messages sent through UIMessageCenter
            // do nothing.
            UIMessageCenter.Action = (string message) =>
            {
            };

            Loaded += Page_Loaded;
            VM.AddNewCallback = (element) => {
                root.Children.Add(element);
            };
            VM.AddNewGrid = this.root;

            this.logvb.Visibility = Visibility.Visible;
            this.navUI2.Visibility = Visibility.Visible;

            navUI2.SelectionChanged += async (sender, menu) =>
            {
                await NavigateToMenuItem(menu);
            };

            // Realignment runs only when CanGoBack changes and is now true.
            VM.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(VM.CanGoBack))
                {
                    if (VM.CanGoBack)
                    {
                        ReAlignGoBackButtonScreenPosition();
                    }
                }
            };
            this.SizeChanged += ShellPage_SizeChanged;
        }

        private void ShellPage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ReAlignGoBackButtonScreenPosition();
        }

        private void ReAlignGoBackButtonScreenPosition()
        {
            var ret = ViewManagementService.FindVisualChild<Microsoft.UI.Xaml.Controls.Button>(navUI2);
            if (ret != null)
            {
                // If the transform is not a MatrixTransform, the button is not moved.
                var vorigin = ret.TransformToVisual(this) as MatrixTransform;
                if (vorigin != null)
                {
                    // This places the go-back button 110 units left of the found button: a button
                    // at X 300 puts it at 190.
                    this.gobackbtnrender.TranslateX = vorigin.Matrix.OffsetX - 15 - 95;
                    this.gobackbtnrender.TranslateY = vorigin.Matrix.OffsetY;
                }
            }
        }

        public object MainGrid
        {
            get
            {
                return this.root;
            }
        }

        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {

        }

        protected override void OnNavigatedTo(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
        }

        private async Task NavigateToMenuItem(MenuItem menu)
        {
            // Titles with no entry in Frames are ignored, and no change notification is raised for
            // them.
            if (VM.Frames.ContainsKey(menu.Title))
            {
                if (menu.PageType != null)
                {
                    if (menu.PageType == VM.Frame.CurrentSourcePageType && VM.Frame.Content is IReloadData pagereload)
                    {
                        await pagereload.ReloadDataAsync();
                    }
                    else
                    {
                        VM.Frame.Navigate(menu.PageType, menu.Parameter);
                    }
                }
                // Raised after every handled selection, even with no page type, so the go-back
                // button is realigned when going back is possible.
                VM.RaisePropertyChanged(nameof(VM.CanGoBack));
            }
        }

        public Microsoft.UI.Xaml.Controls.UIElementCollection Root
        {
            get
            {
                return this.root.Children;
            }
        }
    }
}
