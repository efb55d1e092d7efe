/*
 * Code-behind for a page that manages OTP accounts. It takes its view model from the IOC container
 * and hands it two callbacks, so the view model can ask the page to open the add or edit dialog.
 * Confirmed dialog input then goes back to the view model. Pointer handlers tint a card while the
 * pointer is over it.
 */
#nullable disable
namespace WhisperUI
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Runtime.CompilerServices;
    using global::System.Diagnostics;
    using global::System.Text;
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Controls;
    using Microsoft.UI.Xaml.Markup;
    using Microsoft.UI.Xaml.Input;

    /// <summary>
    /// DesktopOTPAuthenticatorPage
    /// </summary>
    public sealed partial class DesktopOTPAuthenticatorPage : Microsoft.UI.Xaml.Controls.Page
    {
        /// <summary>
        /// Field initializers run before the constructor body, so VM is already resolved when
        /// InitializeComponent builds the page.
        /// </summary>
        public DesktopOTPAuthenticatorPageViewModel VM = IOC.Container.GetInstance<DesktopOTPAuthenticatorPageViewModel>();

        public DesktopOTPAuthenticatorPage()
        {
            this.InitializeComponent();

            // These are plain assignments, so they replace any handlers the view model already
            // held.
            VM.ShowAddDialogRequested = new Action(ShowAddAccountDialog);
            VM.ShowEditDialogRequested = new Action<OTPAccountItem>(ShowEditAccountDialog);
        }

        private async void ShowAddAccountDialog()
        {
            var dialog = new AddOTPAccountDialog();
            dialog.XamlRoot = this.XamlRoot;

            // Only the primary button adds an account; any other result leaves the view model
            // untouched.
            var result = await dialog.ShowAsync();
            if (result == ContentDialogResult.Primary)
            {
                VM.AddAccount(
                    dialog.Issuer,
                    dialog.AccountName,
                    dialog.Secret,
                    dialog.Digits,
                    dialog.Period,
                    dialog.Algorithm);
            }
        }

        private async void ShowEditAccountDialog(OTPAccountItem item)
        {
            var dialog = new AddOTPAccountDialog();
            dialog.XamlRoot = this.XamlRoot;
            dialog.Title = "Edit Account";
            dialog.PrimaryButtonText = "Save";
            // Prefills the dialog with the item's current values.
            dialog.SetEditMode(item.Issuer, item.AccountName, item.Secret, item.Digits, item.Period, item.Algorithm);

            var result = await dialog.ShowAsync();
            if (result == ContentDialogResult.Primary)
            {
                // The item is changed in place, so no new account is created.
                item.Issuer = dialog.Issuer;
                item.AccountName = dialog.AccountName;
                item.Secret = dialog.Secret;
                item.Digits = dialog.Digits;
                item.Period = dialog.Period;
                item.Algorithm = dialog.Algorithm;
                // The code is regenerated after every field is set, so it reflects the new secret,
                // digits, period and algorithm before SaveAfterEdit runs.
                item.GenerateCode();
                VM.SaveAfterEdit();
            }
        }

        private void Card_PointerEntered(object sender, PointerRoutedEventArgs e)
        {
            // Senders other than a Grid are ignored.
            if (sender is Microsoft.UI.Xaml.Controls.Grid grid)
                grid.Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(255, 30, 40, 80));
        }

        private void Card_PointerExited(object sender, PointerRoutedEventArgs e)
        {
            // Sets the card back to its darker resting color when the pointer leaves.
            if (sender is Microsoft.UI.Xaml.Controls.Grid grid)
                grid.Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(255, 22, 33, 62));
        }
    }
}
