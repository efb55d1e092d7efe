/*
 * Shows the current model's name in a logo control and, on click, opens a settings dialog. The
 * constructor takes its view model from the IOC container and gives it callbacks for this control
 * and its XamlRoot. The click command uses those callbacks to host the dialog. On load, the title
 * is set from the static LlamaCppModel string if it has content, otherwise from the current model
 * path's file name.
 */
using bosxixi.Toolkit14;

using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;

using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Windows.ApplicationModel;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Storage;
using Windows.Storage.Streams;

using WinUIEx.Messaging;

using Application = Microsoft.UI.Xaml.Application;
using Brush = Microsoft.UI.Xaml.Media.Brush;
using Button = Microsoft.UI.Xaml.Controls.Button;
using ColorHelper = Microsoft.UI.ColorHelper;
using Control = Microsoft.UI.Xaml.Controls.Control;
using HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment;
using Image = Microsoft.UI.Xaml.Controls.Image;
using Point = Windows.Foundation.Point;
using UIElement = Microsoft.UI.Xaml.UIElement;
using VisualTreeHelper = Microsoft.UI.Xaml.Media.VisualTreeHelper;
namespace WhisperUI
{
    public class Llama2LogoControlViewModel : ViewModelBase
    {
        /// <summary>
        /// Set by the owning control; it is invoked at click time, so the XamlRoot is read when the
        /// dialog opens rather than when the callback is assigned.
        /// </summary>
        public Func<XamlRoot> GetXamlRootCallback;
        public Func<UIElement> UISource;
        public XamlCommand<string> ClickCommand;
        public Llama2LogoControlViewModel()
        {
            this.ClickCommand = new XamlCommand<string>(async (string c) =>
            {
                // The command does nothing unless the llama.cpp server setting is on.
                if (AppGlobalSettings.UseLlamaCppServer)
                {
                    var name = "llama2settings.json";
                    if (AppGlobalSettings.UseLlamaCppServer)
                    {
                        name = "llama3v6settings.json";
                    }
                    // Later assignments override earlier ones: voice assistant apps use the voice
                    // settings file, and iOS voice apps use the iOS voice file.
                    if (AppGlobalSettings.IsVoiceAssistantApp)
                    {
                        name = "llama3v2voicesettings.json";
                        if (AppGlobalSettings.IsIOSApp)
                        {
                            name = "llama3v2iosvoicesettings.json";
                        }
                    }

                    var settings = await SettingsUIHelper.GetByNameAsync(name);

                    settings.ReplaceNativeLibrary();
#pragma warning disable
                    var vm = new ParallaxGalleryControl.SettingsUINavigationController(settings);
                    vm.Version = 2;
                    // When the controller reports a focusable element, it is focused
                    // programmatically; anything that is not a Control is ignored.
                    vm.GotFocusableControl += (a, b) =>
                    {
                        var control = a as Control;
                        if (control != null)
                        {
                            control.Focus(FocusState.Programmatic);
                        }
                    };

                    var control = new LogoControl();
                    // The dialog result is discarded; the dialog is hosted in the XamlRoot
                    // supplied by the owning control.
                    _ = await WinUI3Helper.DisplayDialogAsync(this.GetXamlRootCallback(), control, vm);
                }
            });
        }
    }
    public sealed partial class Llama2LogoControl : UserControl
    {
        /// <summary>
        /// Holds the most recently constructed instance, since each constructor overwrites it.
        /// </summary>
        public static Llama2LogoControl Instance;
        public Llama2LogoControlViewModel VM = IOC.Container.GetInstance<Llama2LogoControlViewModel>();
        public static string LlamaCppModel = null;

        public Llama2LogoControl()
        {
            Instance = this;
            this.InitializeComponent();
            // This is the initial title; the Loaded handler may replace it with a model name.
            this.maintxt.Text = ApplicationShared.UpdateAppName();
            VM.GetXamlRootCallback = () => this.XamlRoot;
            VM.UISource = () => this;
            this.Loaded += Llama2LogoControl_Loaded;
        }

        private async void Llama2LogoControl_Loaded(object sender, RoutedEventArgs e)
        {
            await UpdateModelPathAsync();
        }
        public async Task UpdateModelPathAsync()
        {
            // The static model name set elsewhere takes priority over the model path.
            if (LlamaCppModel.IsNotEmptyItems())
            {
                // Keeps the text before "-generated-" and removes "-8192"; for example,
                // "llama-7b-8192-generated-x" becomes "llama-7b".
                this.maintxt.Text = LlamaCppModel.Split("-generated-").FirstOrDefault()?.Replace("-8192", string.Empty);
            }
            else
            {
                var name = await GPTCommon.GetCurrentModelGPTPathAsync();
                if (name.IsNotEmptyItems())
                {
                    // Shows only the file name, so "C:\models\a.gguf" is displayed as "a.gguf".
                    this.maintxt.Text = new FileInfo(name).Name;
                }
            }
        }
    }
}
