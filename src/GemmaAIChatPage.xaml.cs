/*
 * Code-behind for a chat page that connects its controls to a view model taken from the IOC
 * container. The constructor hands the view model callbacks for the XamlRoot and for rebinding the
 * message list, plus the rbar control as its progress element. It forwards the Enter key and
 * dropped files to the view model's commands, shows hover hints for the reset and attachment
 * buttons, and calls LoadAsync 500 ms after the page loads.
 */
using CommunityToolkit.WinUI;
using CommunityToolkit.WinUI.Animations;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Newtonsoft.Json;
using ParallaxGalleryControl;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.ColorSpaces;
using SixLabors.ImageSharp.Formats.Webp;
using SixLabors.ImageSharp.Metadata;
using SixLabors.ImageSharp.Processing;
using System.IO;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using WinRT;

namespace WhisperUI;
public sealed partial class GemmaAIChatPage : Page
{
    public Llama2ChatPageViewModel VM = IOC.Container.GetInstance<Llama2ChatPageViewModel>();
    public ThemeColorViewModel ThemeColorVM = IOC.Container.GetInstance<ThemeColorViewModel>();
    public GemmaAIChatPage()
    {
        InitializeComponent();
        Loaded += GemmaAIChatPage_Loaded;
        VM.WindowAccessor.ColorChanged += WindowAccessor_ColorChanged;
        VM.GetXamlRootCallback = () => { return this.XamlRoot; };
        VM.RelativeProgress = this.rbar;
        // The list source is set to null first so the list rebinds even when c is the same
        // collection it already shows.
        VM.ResetMessageCallback = (c) =>
        {
            IOC.RunAtUI(() =>
            {
                this.msgSource.ItemsSource = null;
                this.msgSource.ItemsSource = c;
            });
        };
        this.KeyDown += GemmaAIChatPage_KeyDown;
        // The reset hint is hooked up only when not running as the iOS app; the attachment hint
        // below is hooked up in every build.
        if (!AppGlobalSettings.IsIOSApp)
        {
            this.resetBtn.PointerEntered += (s, e) =>
            {
                this.resetNewTopicText.Visibility = Visibility.Visible;
            };
            this.resetBtn.PointerExited += (s, e) =>
            {
                this.resetNewTopicText.Visibility = Visibility.Collapsed;
            };
        }
        
        this.attachmentBtn.PointerEntered += (s, e) =>
        {
            this.attachNewTopicText.Visibility = Visibility.Visible;
        };
        this.attachmentBtn.PointerExited += (s, e) =>
        {
            this.attachNewTopicText.Visibility = Visibility.Collapsed;
        };


        // Only on Uno 5 builds, a "MessageAdded" notification scrolls to the bottom; any other
        // event string is ignored.
        if (AppGlobalSettings.IsUno5App)
        {
            VM.OnMessageReceived += (s, e) =>
            {
                if (e == "MessageAdded")
                {
                    scrolller.ScrollToVerticalOffset(scrolller.ScrollableHeight);
                }
            };
        }

        rootGrid.AllowDrop = true;
        rootGrid.DragOver += Grid_DragOver;
        rootGrid.Drop += Grid_Drop;
    }

   
    /// <summary>
    /// If the resource is not a Brush, the cast yields null and the current background stays.
    /// </summary>
    private void WindowAccessor_ColorChanged(object? sender, EventArgs e)
    {
        Brush highlightedTextBrush =
        Application.Current.Resources["ToggleButtonBackgroundChecked"] as Brush;
        if (highlightedTextBrush != null)
        {
            rootGrid.Background = highlightedTextBrush;
        }
    }
    /// <summary>
    /// Async void: the handler returns without waiting for LoadAsync, which runs inside the
    /// dispatched lambda after the 500 ms delay.
    /// </summary>
    private async void GemmaAIChatPage_Loaded(object sender, RoutedEventArgs e)
    {
        await Task.Delay(500);
        IOC.RunAtUI(async () =>
        {
            await VM.LoadAsync();
        });
    }
    /// <summary>
    /// SendCommand gets a null parameter, and nothing happens if the view model has not set the
    /// command.
    /// </summary>
    private void GemmaAIChatPage_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key == Windows.System.VirtualKey.Enter)
        {
            this.VM.SendCommand?.Execute(null);
        }
    }

    /// <summary>
    /// Copy is offered for any dragged content; Grid_Drop then ignores anything that is not a
    /// storage item.
    /// </summary>
    private void Grid_DragOver(object sender, DragEventArgs e)
    {
        e.AcceptedOperation = DataPackageOperation.Copy;
    }

    private async void Grid_Drop(object sender, DragEventArgs e)
    {
        if (e.DataView.Contains(StandardDataFormats.StorageItems))
        {
            var items = await e.DataView.GetStorageItemsAsync();
            if (items.Count > 0)
            {
                foreach (var item in items)
                {
                    // Folders are skipped. For each file, SuggestFile is set just before the
                    // command runs, so dropping two files runs the command twice with a different
                    // path each time.
                    if (item is StorageFile file)
                    {
                        // 执行文件处理操作
                        this.VM.SuggestFile = file.Path;
                        this.VM.AddAttachmentCommand?.Execute(null);
                    }
                }
            }
        }
    }


    private string GetInputText() { return this.inpuinputBox.Text; }
    /// <summary>
    /// Reads happen directly, while writes go through IOC.RunAtUI.
    /// </summary>
    private void SetInputText(string t) { IOC.RunAtUI(() => { this.inpuinputBox.Text = t; }); }

    /// <summary>
    /// Repeats the Loaded handler's delayed load as an awaitable Task.
    /// </summary>
    private async Task DelayedLoadAsync()
    {
        await Task.Delay(500);
        IOC.RunAtUI(async () =>
        {
            await VM.LoadAsync();
        });
    }
}
