/*
 * Applies an accent color chosen from a conversation-style menu item to the window, through a view
 * model taken from the IOC container. The tapped item's ColorProfile selects a fixed RGB value, or
 * the operating system's own accent for any other profile. The Loaded handler is wired up in the
 * constructor.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace WhisperUI
{
    public sealed partial class ModelStyleControl : UserControl
    {
        /// <summary>
        /// Resolved as a field initializer, so the view model exists before InitializeComponent
        /// runs; its WindowAccessor does all accent reads and writes.
        /// </summary>
        private ModelStyleControlViewModel VM = IOC.Container.GetInstance<ModelStyleControlViewModel>();

        public ModelStyleControl()
        {
            InitializeComponent();
            Loaded += BSPage_Loaded;
        }

        private async void BSPage_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void ColorItem_Tapped(object o, ConversationStyleMenuItem e)
        {
            var uiSettings = new Windows.UI.ViewManagement.UISettings();
            uiSettings.GetColorValue(Windows.UI.ViewManagement.UIColorType.AccentDark1);
            // Each fixed-color branch starts from the current accent and replaces only R, G and B,
            // so any other channel, such as alpha, is kept.
            Action mycolor = e.ColorProfile switch
            {
                0 => () =>
                {
                    var orangecolor = VM.WindowAccessor.GetSystemAccentColor();
                    orangecolor.R = 0xff;
                    orangecolor.G = 0xc1;
                    orangecolor.B = 72;

                    // Checked after the profile 0 values are set, so this flag replaces them with
                    // 93, 181, 30.
                    if (AppGlobalSettings.IsFastTranscribeApp)
                    {
                        orangecolor.R = 93;
                        orangecolor.G = 181;
                        orangecolor.B = 30;
                    }

                    VM.WindowAccessor.SetSystemAccentColor(orangecolor);
                },
                1 => () =>
                {
                    var bluecolor = VM.WindowAccessor.GetSystemAccentColor();
                    bluecolor.R = 39;
                    bluecolor.G = 110;
                    bluecolor.B = 234;
                    VM.WindowAccessor.SetSystemAccentColor(bluecolor);
                },
                2 => () =>
                {
                    var grincolor = VM.WindowAccessor.GetSystemAccentColor();
                    grincolor.R = 0;
                    grincolor.G = 104;
                    grincolor.B = 128;
                    VM.WindowAccessor.SetSystemAccentColor(grincolor);
                },
                _ => () =>
                {
                    // Read from UISettings rather than WindowAccessor, so the window takes the
                    // system accent.
                    var mcolor = uiSettings.GetColorValue(Windows.UI.ViewManagement.UIColorType.Accent);
                    VM.WindowAccessor.SetSystemAccentColor(mcolor);
                }
            };

            // The switch only picks the action, and this call applies it.
            mycolor();
        }
    }
}
