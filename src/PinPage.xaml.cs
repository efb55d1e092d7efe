/*
 * Reports on navigation whether the passport helper says sign-in is available, and lets the user
 * ask the helper to create a key. If the check fails, the page recolors the status area, shows a
 * not-ready message and disables the sign-in button.
 */
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using PasswordHello.Services;
using Windows.UI;

namespace WhisperUI
{
    public sealed partial class PinPage : Page
    {
        /// <summary>
        /// Resolved from the container when the page is constructed, before InitializeComponent
        /// runs.
        /// </summary>
        public PinPageViewModel VM = IOC.Container.GetInstance<PinPageViewModel>();
        public PinPage()
        {
            InitializeComponent();
        }
        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            // Is Passport Available ?
            if (await MicrosoftPassportHelper.MicrosoftPassportAvailableCheckAsync())
                PassportStatusText.Text = "PasswordHello_PassportStatusText_IsReady".Translate();
            else
            {
                // Alpha 255 makes this brush fully opaque.
                PassportStatus.Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Color.FromArgb(255, 50, 170, 207));
                PassportStatusText.Text = "PasswordHello_PassportStatusText_NotReady".Translate();
                // With the button disabled, key creation cannot be started after a failed check.
                PassportSignInButton.IsEnabled = false;
            }
        }
        private async void PassportSignInButton_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            // Cleared first so a message from an earlier failed attempt does not stay visible
            // during a retry.
            ErrorMessage.Text = string.Empty;
            await SignInPassportAsync();
        }
        private void RegisterButtonTextBlock_OnPointerPressed(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            ErrorMessage.Text = string.Empty;
        }
        private async Task SignInPassportAsync()
        {
            // Only a false result shows an error, so success leaves ErrorMessage empty.
            if (!await MicrosoftPassportHelper.CreatePassportKeyAsync())
                ErrorMessage.Text = "PasswordHello_InvalidCredentials".Translate();
        }
    }
}
