/*
 * Code-behind for a page that resolves its view model from the shared container, picks the
 * download button's background brush according to which app variant is running, and gives the view
 * model a callback for reaching this page's XamlRoot.
 */
using System.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml.Input;
using WhisperUI;
using WhisperUI.Apps.Downloader;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Windows.ApplicationModel.DataTransfer;
using Windows.ApplicationModel.Resources;
using Windows.ApplicationModel.Store;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Graphics;
using Windows.Graphics.Imaging;
using Windows.Media.Protection.PlayReady;
using Windows.Security.Credentials.UI;
using WinRT.Interop;
using static System.Net.Mime.MediaTypeNames;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Navigation;
using Color = Windows.UI.Color;
using DragEventArgs = Microsoft.UI.Xaml.DragEventArgs;
using Point = Windows.Foundation.Point;
using Rect = Windows.Foundation.Rect;
using Size = Windows.Foundation.Size;
using Task = System.Threading.Tasks.Task;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Documents;
using System.Collections.Concurrent;
using System.Net.Security;

namespace TPlayer.Views;

public sealed partial class PodcastExplorePage : Page, INotifyPropertyChanged
{
    /// <summary>
    /// Resolved by the field initializer, so the instance already exists when the constructor body
    /// assigns its callback.
    /// </summary>
    public PodcastExplorePageViewModel VM = WhisperUI.IOC.Container.GetInstance<PodcastExplorePageViewModel>();
    
    public PodcastExplorePage()
    {
        // Must run first so that downloadNowBtn and the page Resources exist before they are used
        // below.
        InitializeComponent();

        // These are separate ifs, so when several flags are true the last match wins: Brush7 over
        // Brush6 over Brush3. With no flag set, the button keeps its markup background.
        if (WhisperUI.AppGlobalSettings.IsYtDlpMusicApp)
        {
            downloadNowBtn.Background = Resources["Brush3"] as Brush;
        }
        if (WhisperUI.AppGlobalSettings.IsYtDlpApp)
        {
            downloadNowBtn.Background = Resources["Brush6"] as Brush;
        }
        if (WhisperUI.AppGlobalSettings.IsPodcastDLApp)
        {
            downloadNowBtn.Background = Resources["Brush7"] as Brush;
        }
        
        // The lambda reads XamlRoot each time it is called rather than capturing it now, because
        // XamlRoot is not yet set while the constructor runs.
        VM.GetXamlRootCallback = () => this.XamlRoot;
    }
    
    public event PropertyChangedEventHandler? PropertyChanged;
}
