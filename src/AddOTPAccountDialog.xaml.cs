using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.Linq;

namespace WhisperUI
{
    public sealed partial class AddOTPAccountDialog : ContentDialog
    {
        public string Issuer => IssuerBox.Text.Trim();
        public string AccountName => AccountBox.Text.Trim();
        /// <summary>
        /// Strips spaces and hyphens after trimming, so "ABCD EFGH-IJ" becomes "ABCDEFGHIJ".
        /// </summary>
        public string Secret => SecretBox.Text.Trim().Replace(" ", "").Replace("-", "");
        /// <summary>
        /// Reads the selected item's Tag: a tag of "8" gives 8, and no selection or a non-numeric
        /// tag gives 6.
        /// </summary>
        public int Digits => int.TryParse((DigitsBox.SelectedItem as ComboBoxItem)?.Tag?.ToString(), out var d) ? d : 6;
        public int Period => int.TryParse((PeriodBox.SelectedItem as ComboBoxItem)?.Tag?.ToString(), out var p) ? p : 30;
        public string Algorithm => (AlgorithmBox.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "SHA1";

        public AddOTPAccountDialog()
        {
            this.InitializeComponent();
            this.PrimaryButtonClick += OnPrimaryButtonClick;
        }

        /// <summary>
        /// Text is copied as given and only trimmed later by the getters. Digits and period are
        /// compared as strings against the tags, so a digits value of 7 with no "7" item keeps the
        /// current selection. The algorithm match ignores case, so "sha256" selects a "SHA256"
        /// item.
        /// </summary>
        public void SetEditMode(string issuer, string account, string secret, int digits, int period, string algorithm)
        {
            IssuerBox.Text = issuer;
            AccountBox.Text = account;
            SecretBox.Text = secret;

            for (int i = 0; i < DigitsBox.Items.Count; i++)
                if ((DigitsBox.Items[i] as ComboBoxItem)?.Tag?.ToString() == digits.ToString()) { DigitsBox.SelectedIndex = i; break; }

            for (int i = 0; i < PeriodBox.Items.Count; i++)
                if ((PeriodBox.Items[i] as ComboBoxItem)?.Tag?.ToString() == period.ToString()) { PeriodBox.SelectedIndex = i; break; }

            for (int i = 0; i < AlgorithmBox.Items.Count; i++)
                if (string.Equals((AlgorithmBox.Items[i] as ComboBoxItem)?.Tag?.ToString(), algorithm, StringComparison.OrdinalIgnoreCase)) { AlgorithmBox.SelectedIndex = i; break; }
        }

        private void OnPrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // Checks the normalized values, so a secret typed as "- -" counts as blank; setting
            // Cancel keeps the dialog open.
            if (string.IsNullOrWhiteSpace(Secret) || string.IsNullOrWhiteSpace(Issuer))
            {
                args.Cancel = true;
            }
        }

        private void UriBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var uri = UriBox.Text.Trim();
            if (!uri.StartsWith("otpauth://", StringComparison.OrdinalIgnoreCase)) return;

            try
            {
                var u = new Uri(uri);
                // Takes the label from the path without its leading slash, so "/Acme:alice"
                // becomes "Acme:alice".
                var label = Uri.UnescapeDataString(u.AbsolutePath.TrimStart('/'));
                var q = u.Query.TrimStart('?').Split('&');
                // Splits each pair on its first '=' only, so values may contain '='; pieces with
                // no '=' are dropped. Keys are lowercased but values are not. A repeated key makes
                // ToDictionary throw before any box is set, so that text fills nothing.
                var query = q.Select(p => p.Split('=', 2))
                           .Where(p => p.Length == 2)
                           .ToDictionary(p => p[0].ToLowerInvariant(), p => Uri.UnescapeDataString(p[1]));

                if (label.Contains(':'))
                {
                    // Splits at the first colon only: "Acme:alice:x" gives issuer "Acme" and
                    // account "alice:x".
                    var parts = label.Split(':', 2);
                    IssuerBox.Text = parts[0];
                    AccountBox.Text = parts[1];
                }
                else
                {
                    AccountBox.Text = label;
                }

                // A non-empty issuer parameter overrides the issuer taken from the label.
                if (query.TryGetValue("issuer", out var iss) && !string.IsNullOrEmpty(iss)) IssuerBox.Text = iss;
                if (query.TryGetValue("secret", out var sec)) SecretBox.Text = sec;
                if (query.TryGetValue("digits", out var dg))
                {
                    for (int i = 0; i < DigitsBox.Items.Count; i++)
                        if ((DigitsBox.Items[i] as ComboBoxItem)?.Tag?.ToString() == dg) { DigitsBox.SelectedIndex = i; break; }
                }
                if (query.TryGetValue("period", out var pd))
                {
                    for (int i = 0; i < PeriodBox.Items.Count; i++)
                        if ((PeriodBox.Items[i] as ComboBoxItem)?.Tag?.ToString() == pd) { PeriodBox.SelectedIndex = i; break; }
                }
                if (query.TryGetValue("algorithm", out var alg))
                {
                    for (int i = 0; i < AlgorithmBox.Items.Count; i++)
                        if (string.Equals((AlgorithmBox.Items[i] as ComboBoxItem)?.Tag?.ToString(), alg, StringComparison.OrdinalIgnoreCase)) { AlgorithmBox.SelectedIndex = i; break; }
                }
            }
            catch { }
        }
    }
}
