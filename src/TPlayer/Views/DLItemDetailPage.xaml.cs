/*
 * Shows the details of a download item. The page gets its view model from the IOC container, hands
 * it the item passed in navigation, and keeps it listening only while the page is loaded. The view
 * model can switch the page's pv control through a callback.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using TPlayer.Controls;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Media;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using WhisperUI;
using Microsoft.UI.Windowing;
using Windows.Graphics;
using SixLabors.ImageSharp.PixelFormats;
using Microsoft.UI.Xaml.Media.Imaging;
using SixLabors.ImageSharp;

namespace TPlayer.Views
{
    public sealed partial class DLItemDetailPage : Microsoft.UI.Xaml.Controls.Page, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Resolved when the page is constructed, before the constructor body runs, so the callback
        /// set there has an instance to attach to.
        /// </summary>
        private DLItemDetailPageViewModel VM = WhisperUI.IOC.Container.GetInstance<DLItemDetailPageViewModel>();

        public DLItemDetailPage()
        {
            this.InitializeComponent();
            this.Loaded += HomePage_Loaded;
            this.Loaded += DLItemControl_Loaded;
            this.Unloaded += DLItemControl_Unloaded;
            VM.GotoFilesCallback = () =>
            {
                // Index 2 is pv's third pane.
                this.pv.SelectedIndex = 2;
            };
        }

        private void DLItemControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Pairs with StartListen in the Loaded handler, so listening stops whenever the page
            // leaves the visual tree.
            VM.StopListen();
        }

        private void DLItemControl_Loaded(object sender, RoutedEventArgs e)
        {
            VM.StartListen();
        }

        private async void HomePage_Loaded(object sender, RoutedEventArgs e)
        {

        }

        protected override void OnNavigatedTo(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // A null parameter, or one that is not an IDLItem, leaves the current SelectedItem
            // unchanged.
            if (e.Parameter is IDLItem item)
            {
                this.VM.SelectedItem = item;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
