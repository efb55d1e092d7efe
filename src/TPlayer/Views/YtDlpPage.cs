/*
 * A WinUI page that takes its view model and theme-color view model from the IOC container, colors
 * the download buttons by app-flavor flag, and copies a string navigation parameter into the view
 * model's query text. In the Uno5 flavor it also gives the theme view model callbacks for the
 * XamlRoot and the page background, reloads the theme color during construction and calls
 * LoadAsync once the page has loaded.
 */
using System.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using WhisperUI;

namespace TPlayer.Views
{
    public sealed partial class YtDlpPage : Page, INotifyPropertyChanged
    {
        public YtDlpPageViewModel VM = IOC.Container.GetInstance<YtDlpPageViewModel>();
        public ThemeColorViewModel ThemeColorVM = IOC.Container.GetInstance<ThemeColorViewModel>();

        public event PropertyChangedEventHandler PropertyChanged;

        public YtDlpPage()
        {
            this.InitializeComponent();
            // The flags are checked in order, so if several are set the last match wins: Brush7
            // over Brush6 over Brush3.
            if (AppGlobalSettings.IsYtDlpMusicApp)
            {
                downloadNowBtn.Background = this.Resources["Brush3"] as Brush;
                downloadNowBtn2.Background = this.Resources["Brush3"] as Brush;
            }
            if (AppGlobalSettings.IsYtDlpApp)
            {
                downloadNowBtn.Background = this.Resources["Brush6"] as Brush;
                downloadNowBtn2.Background = this.Resources["Brush6"] as Brush;
            }
            if (AppGlobalSettings.IsPodcastDLApp)
            {
                downloadNowBtn.Background = this.Resources["Brush7"] as Brush;
                downloadNowBtn2.Background = this.Resources["Brush7"] as Brush;
            }
            // Uno5 swaps which of the two download buttons is shown.
            if (AppGlobalSettings.IsUno5App)
            {
                downloadNowBtn.Visibility = Visibility.Collapsed;
                downloadNowBtn2.Visibility = Visibility.Visible;
            }

            // A callback is used because XamlRoot stays null until the page is in the visual tree,
            // so it must be read when the view model needs it.
            VM.GetXamlRootCallback = () => this.XamlRoot;

            if (AppGlobalSettings.IsUno5App)
            {
                ThemeColorVM.GetXamlRootCallback = () => this.XamlRoot;
                ThemeColorVM.DarkThemeColor = ((byte)41, (byte)43, (byte)48);
                ThemeColorVM.LightThemeColor = ((byte)219, (byte)219, (byte)219);
                ThemeColorVM.BrushCallback = brush =>
                {
                    this.Background = brush;
                };
                ThemeColorVM.ReloadThemeColor();
                // Loaded is subscribed only for Uno5, so LoadAsync never runs in other flavors.
                this.Loaded += YtDlpPage_Loaded;
            }
        }

        private async void YtDlpPage_Loaded(object sender, RoutedEventArgs e)
        {
            await ThemeColorVM.LoadAsync();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // A null or non-string parameter leaves QueryText unchanged.
            if (e.Parameter is string query)
            {
                VM.QueryText = query;
            }
        }
    }
}
