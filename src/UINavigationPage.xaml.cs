/*
 * Hosts a SettingsUINavigationController built from the SetttingsGroup passed as the navigation
 * parameter, and exposes it through an instance field and, for two group keys, through static
 * fields.
 */
using ParallaxGalleryControl;
using bosxixi.Toolkit14;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Shapes;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using WinRT;

namespace WhisperUI
{
    public sealed partial class UINavigationPage : Page
    {
        public UINavigationPage()
        {
            this.InitializeComponent();
        }
        public static SettingsUINavigationController UserPage;
        public SettingsUINavigationController CurrentSettingsUINavigationController = null;
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Other parameter types leave the page empty.
            if (e.Parameter is SetttingsGroup s)
            {
                var nav = new SettingsUINavigationController(s.Clean());
                // Key "CM_Favorite" publishes the controller as
                // ConstantValues.NetworkNavController, the other listed key as UserPage, and any
                // other key only sets the instance field.
                switch (s.Key)
                {
                    case "CM_Favorite":
                        {
                            ConstantValues.NetworkNavController = nav;
                        }
                        break;
                    case "IXREVIK_SCORPIOPLUS":
                        {
                            UINavigationPage.UserPage = nav;
                        }
                        break;
                }
                CurrentSettingsUINavigationController = nav;
                // The new controller is added as a child of ui_body.
                ui_body.Children.Add(nav);
            }
        }
    }
}
