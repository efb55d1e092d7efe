/*
 * Shows the view model's items in a scrolling list, loads more as the user scrolls, and opens
 * links for promoted apps. The view model is taken from the container and given this page's
 * dispatcher queue in the constructor. Outside callers can jump to a scroll offset with Goto or
 * refresh the data with ReloadDataAsync.
 */
using System;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Newtonsoft.Json;
using TPlayer.Controls;
using WhisperUI;
using WhisperUI.Services;

namespace TPlayer.Views
{
    public sealed partial class DLHomePage : Page, WhisperUI.IHaveScrollerView, bosxixi.Toolkit14.IReloadData
    {
        DLItemsPageViewModel VM = WhisperUI.IOC.Container.GetInstance<DLItemsPageViewModel>();

        public DLHomePage()
        {
            this.InitializeComponent();
            this.Loaded += HomePage_Loaded;
            VM.DispatcherQueue = this.DispatcherQueue;
            lv.ViewChanged += lv_ViewChanged;

        }

        private async void HomePage_Loaded(object sender, RoutedEventArgs e)
        {
           
        }


        private async void lv_ViewChanged(object sender, ScrollViewerViewChangedEventArgs e)
        {
            
            // Scroll events fire in bursts, so a load is requested only when the rate limiter
            // admits this key within its 3-second window.
            if (bosxixi.Toolkit14.RateLimitor.CanEnter("HomePage_ISupportIncrementalLoading", TimeSpan.FromSeconds(3)))
            {
                // When the collection does not support incremental loading, scrolling loads
                // nothing.
                if (VM.Items is ISupportIncrementalLoading sil)
                {
                    await sil.LoadMoreItemsAsync(3);

                }
            }
        }

        public void Goto(double verticalPosition)
        {
            // Null horizontal offset and zoom leave both unchanged, and false keeps the scroll
            // animated.
            lv.ChangeView(null, verticalPosition, null, false);
        }

  

        private async void Button_Tapped(object sender, TappedRoutedEventArgs e)
        {
            
            if(sender is Button btn)
            {
                // Only buttons bound to a promoted item launch anything, and their Uri string must
                // parse as an absolute URI.
                if(btn.DataContext is bosxixi.Toolkit14.IPromoteAppItem item)
                {
                    await Windows.System.Launcher.LaunchUriAsync(new Uri(item.Uri));
                }
            }
        }

        public async Task ReloadDataAsync()
        {
            await VM.LoadAsync();
        }

        public async Task EditModeAsync()
        {
          
        }

        public async void UpdateGroupData(bosxixi.Toolkit14.SetttingsGroup group)
        {
        }
    }
}
