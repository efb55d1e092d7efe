/*
 * A WinUI user control that gets its view model from the IOC container and hooks its own Loaded
 * event, plus a static helper that sets the window's system accent color. ChangeColorProfile picks
 * an RGB triple from the AppGlobalSettings app flags and a profile index, then applies it through
 * the IWindowAccessor resolved from the same container. A teaching tip's Loaded handler aims the
 * tip at another element in its parent Grid.
 */
using System.Linq;

namespace WhisperUI
{
    public sealed partial class ConversationStyleControl : global::Microsoft.UI.Xaml.Controls.UserControl
    {
        private SimpleCommand RevealExplorerCommand;
        private ParallaxGalleryControl.ParallaxGallery ParallaxGalleryInstance;
        /// <summary>
        /// Field initializers run before the constructor body, so VM is resolved before
        /// InitializeComponent, and each new control instance asks the container again.
        /// </summary>
        private ConversationStyleControlViewModel VM = IOC.Container.GetInstance<ConversationStyleControlViewModel>();
        public ConversationStyleControl()
        {
            RevealExplorerCommand = new SimpleCommand(async c =>
            {
            });
            this.InitializeComponent();
            // Subscribed after InitializeComponent; Loaded can fire again whenever the control
            // re-enters the visual tree, so the handler may run more than once per instance.
            this.Loaded += BSPage_Loaded;
        }

        private async void BSPage_Loaded(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Static, so callers need no control instance; the window accessor is fetched from the
        /// container on every call. Indices 0 to 3 pick a preset and any other value, negatives
        /// included, restores the system Accent color, except in the IsChatPDFApp branch, which
        /// ignores the index.
        /// </summary>
        public static void ChangeColorProfile(int index)
        {
            new Windows.UI.ViewManagement.UISettings().GetColorValue(
                Windows.UI.ViewManagement.UIColorType.AccentDark1); // Force load ApplicationAccentColor

            // Each branch both reads and writes the accent through this one accessor, so every
            // preset starts from whatever accent is currently set on it.
            var window = IOC.Container.GetInstance<IWindowAccessor>();

            // The flags are tested in this order, so an app with any of these eight flags gets
            // this table even if IsMistral7BApp or IsChatPDFApp is also true.
            if (AppGlobalSettings.IsLLAMA2App || AppGlobalSettings.IsLLAMA3App || AppGlobalSettings.IsPhi3MiniApp || AppGlobalSettings.IsVoiceAssistantApp || AppGlobalSettings.IsIntelliAIChatApp || AppGlobalSettings.IsLLaVAApp || AppGlobalSettings.IsCodeLlamaApp || AppGlobalSettings.IsAzureOpenAIChatApp)
            {
                switch (index)
                {
                    case 0:
                        {
                            // Presets copy the current accent and overwrite only R, G and B, so
                            // its alpha carries over unchanged; for example, case 0 sends the old
                            // A with R=145, G=72, B=135.
                            var color = window.GetSystemAccentColor();
                            color.R = 145;
                            color.G = 72;
                            color.B = 135;

                            window.SetSystemAccentColor(color);
                            return;
                        }
                    // Case 1 is the only preset whose values differ among the three index tables;
                    // cases 0, 2 and 3 set the same triples in every branch.
                    case 1:
                        {
                            var color = window.GetSystemAccentColor();
                            color.R = 0;
                            color.G = 158;
                            color.B = 242;

                            window.SetSystemAccentColor(color);

                            return;
                        }
                    case 2:
                        {
                            var color = window.GetSystemAccentColor();
                            color.R = 0;
                            color.G = 104;
                            color.B = 128;

                            window.SetSystemAccentColor(color);

                            return;

                        }
                    case 3:
                        {
                            var color = window.GetSystemAccentColor();
                            color.R = 64;
                            color.G = 53;
                            color.B = 130;

                            window.SetSystemAccentColor(color);
                            return;
                        }
                    // Unlike the presets, the default takes the whole Accent value from
                    // UISettings, alpha included, so it replaces the alpha channel too.
                    default:
                        {
                            //Restore default

                            var color = new Windows.UI.ViewManagement.UISettings().GetColorValue
                            (Windows.UI.ViewManagement.UIColorType.Accent);

                            window.SetSystemAccentColor(color);
                            return;
                        }
                }
            }
            else
            if (AppGlobalSettings.IsMistral7BApp)
            {
                // Reached only when none of the eight flags above is set; the table matches the
                // first one apart from case 1.
                switch (index)
                {
                    case 0:
                        {
                            var color = window.GetSystemAccentColor();
                            color.R = 145;
                            color.G = 72;
                            color.B = 135;

                            window.SetSystemAccentColor(color);
                            return;
                        }
                    case 1:
                        {
                            var color = window.GetSystemAccentColor();
                            color.R = 255;
                            color.G = 193;
                            color.B = 72;

                            window.SetSystemAccentColor(color);

                            return;
                        }
                    case 2:
                        {
                            var color = window.GetSystemAccentColor();
                            color.R = 0;
                            color.G = 104;
                            color.B = 128;

                            window.SetSystemAccentColor(color);

                            return;

                        }
                    case 3:
                        {
                            var color = window.GetSystemAccentColor();
                            color.R = 64;
                            color.G = 53;
                            color.B = 130;

                            window.SetSystemAccentColor(color);
                            return;
                        }
                    // Any index outside 0 to 3 ends here, including the values a caller might use
                    // to mean "no profile".
                    default:
                        {
                            //Restore default

                            var color = new Windows.UI.ViewManagement.UISettings().GetColorValue
                            (Windows.UI.ViewManagement.UIColorType.Accent);

                            window.SetSystemAccentColor(color);
                            return;
                        }
                }
            }
            else
            if (AppGlobalSettings.IsChatPDFApp)
            {
                {
                    //#FF154734
                    //https://stackoverflow.com/questions/44240902/how-to-change-windows-10-accent-color-through-my-app

                    var color = window.GetSystemAccentColor();
                    // No switch here: every index, including ones that restore the default in the
                    // other branches, produces this one fixed triple, keeping the current alpha.
                    color.R = 21;
                    color.G = 71;
                    color.B = 52;

                    window.SetSystemAccentColor(color);
                    return;
                }
            }
            else
            {
                // Fallback when none of the checked flags is set; again only case 1 has a triple
                // of its own.
                switch (index)
                {
                    case 0:
                        {
                            var color = window.GetSystemAccentColor();
                            color.R = 145;
                            color.G = 72;
                            color.B = 135;

                            window.SetSystemAccentColor(color);
                            return;
                        }
                    case 1:
                        {
                            var color = window.GetSystemAccentColor();
                            color.R = 39;
                            color.G = 110;
                            color.B = 234;

                            window.SetSystemAccentColor(color);

                            return;
                        }
                    case 2:
                        {
                            var color = window.GetSystemAccentColor();
                            color.R = 0;
                            color.G = 104;
                            color.B = 128;

                            window.SetSystemAccentColor(color);

                            return;

                        }
                    case 3:
                        {
                            var color = window.GetSystemAccentColor();
                            color.R = 64;
                            color.G = 53;
                            color.B = 130;

                            window.SetSystemAccentColor(color);
                            return;
                        }
                    default:
                        {
                            //Restore default

                            var color = new Windows.UI.ViewManagement.UISettings().GetColorValue
                            (Windows.UI.ViewManagement.UIColorType.Accent);

                            window.SetSystemAccentColor(color);
                            return;
                        }
                }
            }
        }

        /// <summary>
        /// Assumes sender is the TeachingTip itself, as attached in XAML; the tip is aimed at a
        /// sibling because it is declared inside the same Grid rather than given a Target directly.
        /// </summary>
        private void ToggleThemeTeachingTip3_Loaded(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            global::Microsoft.UI.Xaml.Controls.TeachingTip teachingTip = sender as global::Microsoft.UI.Xaml.Controls.TeachingTip;
            // If the tip's parent is not a Grid, nothing changes and the tip keeps any Target it
            // already had.
            if (teachingTip.Parent is global::Microsoft.UI.Xaml.Controls.Grid parentGrid)
            {
                // Find the sibling element
                global::Microsoft.UI.Xaml.FrameworkElement siblingElement = parentGrid.Children.Where(c => c != teachingTip).FirstOrDefault() as global::Microsoft.UI.Xaml.FrameworkElement;

                // The sibling is the first child in Children order that is not the tip; if the
                // Grid holds only the tip, or that first child is not a FrameworkElement, the cast
                // yields null and Target is left as it was.
                if (siblingElement != null)
                {
                    // With a Target set, the tip opens pointing at that element instead of being
                    // placed relative to the window.
                    teachingTip.Target = siblingElement;
                }
            }
        }
    }
}
