/*
 * Shows the name of the current model and, through its view model, opens a settings dialog when
 * clicked. The control stores itself as the static Instance and gives the view model callbacks
 * that return its XamlRoot and itself. It refreshes the shown name on Loaded. The click command
 * builds a settings navigation controller from the user page group and shows it in a dialog rooted
 * at that XamlRoot, moving focus to each control the controller reports as focusable.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using bosxixi.Toolkit14;
using ComputeSharp;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace WhisperUI
{
    public class LogoModelControlViewModel : ViewModelBase
    {
        /// <summary>
        /// Assigned by LogoModelControl's constructor; the click command calls it without a null
        /// check, so it must be set before the command runs.
        /// </summary>
        public Func<XamlRoot> GetXamlRootCallback;

        public Func<UIElement> UISource;

        public XamlCommand<string> ClickCommand;

        public LogoModelControlViewModel()
        {
            this.ClickCommand = new XamlCommand<string>(async (c) =>
            {
                var ugsettings1 = new ParallaxGalleryControl.SettingsUINavigationController(await ApplicationShared.GetUserPageGroupAsync());
                ugsettings1.Version = 2;
                ugsettings1.GotFocusableControl += (a, b) =>
                {
                    // Only Control instances can take focus this way; any other sender is ignored.
                    if (a is Control ctrl2)
                    {
                        ctrl2.Focus(FocusState.Programmatic);
                    }
                };
                await WinUI3Helper.DisplayDialogAsync(GetXamlRootCallback(), new LogoControl(), ugsettings1);
            });
        }
    }

    public sealed partial class LogoModelControl : UserControl
    {
        /// <summary>
        /// Holds the most recently constructed control; each new constructor overwrites it.
        /// </summary>
        public static LogoModelControl Instance;

        public LogoModelControlViewModel VM = IOC.Container.GetInstance<LogoModelControlViewModel>();

        public static string LlamaCppModel;

        public LogoModelControl()
        {
            Instance = this;
            this.InitializeComponent();
            VM.GetXamlRootCallback = () =>
            {
                return this.XamlRoot;
            };
            VM.UISource = () =>
            {
                return this;
            };
            this.Loaded += Llama2LogoControl_Loaded;
        }

        private async void Llama2LogoControl_Loaded(object sender, RoutedEventArgs e)
        {
            await UpdateModelPathAsync();
        }

        /// <summary>
        /// Shows the name of the currently selected model.
        /// </summary>
        public async Task UpdateModelPathAsync()
        {
            // When the path is empty, nothing changes and the previous text stays.
            var curModel = await GPTCommon.GetCurrentModelGPTPathAsync();
            if (curModel.IsNotEmptyItems())
            {
                // Only the Stable Diffusion branch shows a name taken from the model path; the
                // other two branches replace it with the translated settings label.
                if (AppGlobalSettings.IsAIVideoUpscalerApp)
                {
                    curModel = "SCORPIOX_Code_Settings".Translate();
                }
                else if (AppGlobalSettings.IsStableDiffusionApp)
                {
                    // Here curModel is treated as a folder, and the first file ending in
                    // fp16.safetensors replaces it. For example, a folder sd holding
                    // x.fp16.safetensors shows x.fp16; with no match, the folder name sd is shown.
                    var appendModel = Directory.GetFiles(curModel, "*fp16.safetensors").FirstOrDefault();
                    if (appendModel.IsNotEmptyItems())
                    {
                        curModel = appendModel;
                    }
                }
                else
                {
                    curModel = "SCORPIOX_Code_Settings".Translate();
                }
                // GetFileNameWithoutExtension drops the directory part and only the last
                // extension.
                this.maintxt.Text = Path.GetFileNameWithoutExtension(curModel);
            }
        }
    }
}
