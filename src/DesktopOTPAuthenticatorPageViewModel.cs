/*
 * A view model for a desktop one-time-password authenticator. It loads accounts from a JSON file
 * in local app data, refreshes every code once a second on the UI thread, and handles add, edit,
 * delete, copy, search, import and export. Accounts is the bound, possibly filtered list, and
 * _allAccounts is a full snapshot made by the first search; add, delete and import update both so
 * that saving and exporting still cover hidden accounts. Dialogs are delegated to the page through
 * two callbacks, and the results come back through AddAccount and SaveAfterEdit.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using bosxixi.Toolkit14;
using DORTAREL.Toolkit.Std;

namespace WhisperUI
{
    public class DesktopOTPAuthenticatorPageViewModel : ViewModelBase
    {
        /// <summary>
        /// The list the view binds to; while a search is active it holds only the matching
        /// accounts.
        /// </summary>
        public ObservableCollection<OTPAccountItem> Accounts { get; } = new();

        private string _searchText = string.Empty;
        public string SearchText
        {
            get => _searchText;
            // Each change refilters immediately, and the first change creates the _allAccounts
            // snapshot.
            set { Set("SearchText", ref _searchText, value); FilterAccounts(); }
        }

        private bool _hasAccounts;
        public bool HasAccounts
        {
            get => _hasAccounts;
            set => Set("HasAccounts", ref _hasAccounts, value);
        }

        /// <summary>
        /// Shown until LoadAccounts replaces it through UpdateStatus.
        /// </summary>
        private string _statusText = Extension.Translate("DesktopOTPAuthenticator_NoAccounts");
        public string StatusText
        {
            get => _statusText;
            set => Set("StatusText", ref _statusText, value);
        }

        public SimpleCommand AddAccountCommand { get; }
        public SimpleCommand ImportCommand { get; }
        public SimpleCommand ExportCommand { get; }

        /// <summary>
        /// Held in a field so the periodic timer stays referenced for the life of the view model.
        /// </summary>
        private System.Threading.Timer _refreshTimer;
        private readonly string _storageFile;
        /// <summary>
        /// Null until the first search; after that it is the complete account list, and
        /// SaveAccounts persists it rather than Accounts. For example, with five accounts and a
        /// search showing one, all five are still written.
        /// </summary>
        private ObservableCollection<OTPAccountItem> _allAccounts;
        /// <summary>
        /// Set only when the store could neither be read nor copied aside; SaveAccounts then writes
        /// nothing.
        /// </summary>
        private bool _loadFailed;

        public DesktopOTPAuthenticatorPageViewModel()
        {
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            _storageFile = Path.Combine(appData, "otp-accounts.json");

            // The commands discard the returned tasks; AddAccountAsync only raises a callback and
            // completes at once.
            AddAccountCommand = new SimpleCommand(_ => { _ = AddAccountAsync(); });
            ImportCommand = new SimpleCommand(_ => { _ = ImportAsync(); });
            ExportCommand = new SimpleCommand(_ => { _ = ExportAsync(); });

            // Loading runs before the timer starts, so the first tick already sees the stored
            // accounts.
            LoadAccounts();
            StartTimer();
        }

        private void StartTimer()
        {
            // Due time 0 and period 1000 ms, so codes appear at once and are refreshed every
            // second. The callback runs on a thread-pool thread, so the loop is handed to
            // IOC.RunAtUI rather than enumerating Accounts there.
            _refreshTimer = new System.Threading.Timer(_ =>
            {
                IOC.RunAtUI(() =>
                {
                    foreach (var account in Accounts)
                    {
                        account.GenerateCode();
                        account.UpdateCountdown();
                    }
                });
            }, null, 0, 1000);
        }

        private void UpdateStatus()
        {
            // Counts the visible list, so during a search the status reports the number of
            // matches.
            int count = Accounts.Count;
            StatusText = count == 0
                ? Extension.Translate("DesktopOTPAuthenticator_NoAccounts")
                : string.Format(Extension.Translate("DesktopOTPAuthenticator_AccountsStatus"), count);
        }

        private void LoadAccounts()
        {
            try
            {
                if (File.Exists(_storageFile))
                {
                    var json = File.ReadAllText(_storageFile);
                    // The store is a JSON array of OTPAccountItem; a literal null yields null and
                    // adds nothing.
                    var accounts = System.Text.Json.JsonSerializer.Deserialize<OTPAccountItem[]>(json);
                    if (accounts != null)
                    {
                        foreach (var account in accounts)
                        {
                            // Callbacks are wired before an item reaches the list, so its copy,
                            // edit and delete actions work from the start.
                            WireCommands(account);
                            Accounts.Add(account);
                        }
                    }
                }
            }
            catch
            {
                // An unreadable store is kept aside, so the next save can't overwrite its secrets;
                // where it can't be kept, nothing is saved over it.
                try { File.Copy(_storageFile, $"{_storageFile}.{DateTime.Now:yyyyMMddHHmmss}.bak"); }
                catch { _loadFailed = true; }
            }

            // This runs whether loading succeeded, failed or found no file.
            HasAccounts = Accounts.Count > 0;
            UpdateStatus();
        }

        private void SaveAccounts()
        {
            // Prevents an empty in-memory list from replacing a store that could not be read or
            // backed up.
            if (_loadFailed) return;
            try
            {
                // The snapshot is preferred when it exists because Accounts may be a filtered
                // subset.
                var json = System.Text.Json.JsonSerializer.Serialize((_allAccounts ?? Accounts).ToArray(), new System.Text.Json.JsonSerializerOptions
                {
                    WriteIndented = true
                });
                var dir = Path.GetDirectoryName(_storageFile);
                // Creates the app-data folder if it is missing; an existing folder is left as it
                // is.
                Directory.CreateDirectory(dir);
                // Write failures are swallowed, so the in-memory list can drift from the file
                // without any message.
                File.WriteAllText(_storageFile, json);
            }
            catch { }
        }

        private void WireCommands(OTPAccountItem item)
        {
            // Each item calls back into this view model through these delegates rather than
            // holding the commands itself.
            item.OnCopyRequested = CopyCode;
            item.OnEditRequested = async (a) => await EditAccountAsync(a);
            item.OnDeleteRequested = DeleteAccount;
        }

        private void CopyCode(OTPAccountItem item)
        {
            try
            {
                var dp = new Windows.ApplicationModel.DataTransfer.DataPackage();
                dp.SetText(item.CurrentCode);
                Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(dp);
                item.CopiedText = Extension.Translate("DesktopOTPAuthenticator_Copied");
                // The reset runs on a pool thread after two seconds and is marshalled back to the
                // UI. If the code is copied twice in quick succession, the first delay clears the
                // label the second copy set.
                _ = Task.Delay(2000).ContinueWith(_ => IOC.RunAtUI(() => item.CopiedText = ""));
            }
            catch { }
        }

        private void DeleteAccount(OTPAccountItem item)
        {
            // Removal is applied to both lists so the snapshot does not bring the account back on
            // the next search or save.
            Accounts.Remove(item);
            _allAccounts?.Remove(item);
            HasAccounts = Accounts.Count > 0;
            SaveAccounts();
            UpdateStatus();
        }

        /// <summary>
        /// Set by the page to show the Add Account dialog.
        /// </summary>
        public Action ShowAddDialogRequested { get; set; }

        /// <summary>
        /// Set by the page to show the Edit dialog for a specific account.
        /// </summary>
        public Action<OTPAccountItem> ShowEditDialogRequested { get; set; }

        /// <summary>
        /// Completes at once; the account itself is created later, when AddAccount is called with
        /// the dialog's values.
        /// </summary>
        public Task AddAccountAsync()
        {
            ShowAddDialogRequested?.Invoke();
            return Task.CompletedTask;
        }

        public Task EditAccountAsync(OTPAccountItem item)
        {
            ShowEditDialogRequested?.Invoke(item);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Edits change the item in place, so only a save and a status refresh are needed.
        /// </summary>
        public void SaveAfterEdit()
        {
            SaveAccounts();
            UpdateStatus();
        }

        /// <summary>
        /// Defaults are 6 digits, a 30-second period and SHA1; OtpType and Counter are not set
        /// here.
        /// </summary>
        public void AddAccount(string issuer, string accountName, string secret,
            int digits = 6, int period = 30, string algorithm = "SHA1")
        {
            var item = new OTPAccountItem
            {
                Issuer = issuer,
                AccountName = accountName,
                Secret = secret,
                Digits = digits,
                Period = period,
                Algorithm = algorithm
            };
            WireCommands(item);
            // Generating now fills in the code and countdown without waiting for the next timer
            // tick.
            item.GenerateCode();
            item.UpdateCountdown();
            Accounts.Add(item);
            // The item joins the snapshot only if a search has already created it.
            _allAccounts?.Add(item);
            HasAccounts = true;
            SaveAccounts();
            UpdateStatus();
        }

        private async Task ImportAsync()
        {
            try
            {
                var picker = new Windows.Storage.Pickers.FileOpenPicker
                {
                    SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary
                };
                picker.FileTypeFilter.Add(".txt");
                picker.FileTypeFilter.Add(".json");
                // A desktop window must supply its handle to the picker before the picker can be
                // shown.
                var hWnd = WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow);
                WinRT.Interop.InitializeWithWindow.Initialize(picker, hWnd);

                var file = await picker.PickSingleFileAsync();
                if (file == null) return;

                var text = File.ReadAllText(file.Path);
                int added = 0, skipped = 0;

                // Text whose first non-blank character is '[' is read as a JSON backup; anything
                // else is treated as a list of URIs.
                if (text.TrimStart().StartsWith("["))
                {
                    // JSON backup.
                    var imported = System.Text.Json.JsonSerializer.Deserialize<OTPAccountItem[]>(text);
                    if (imported != null)
                    {
                        foreach (var raw in imported)
                        {
                            // The duplicate check uses the raw values, before null fields are
                            // replaced with empty strings.
                            if (IsDuplicate(raw.Issuer, raw.AccountName, raw.Secret)) { skipped++; continue; }
                            // A fresh item copies each field and fills gaps with defaults, so a
                            // Digits of 0 becomes 6 and a missing OtpType becomes totp.
                            var acc = new OTPAccountItem
                            {
                                Issuer = raw.Issuer ?? "",
                                AccountName = raw.AccountName ?? "",
                                Secret = raw.Secret ?? "",
                                Digits = raw.Digits > 0 ? raw.Digits : 6,
                                Period = raw.Period > 0 ? raw.Period : 30,
                                Algorithm = string.IsNullOrEmpty(raw.Algorithm) ? "SHA1" : raw.Algorithm,
                                OtpType = string.IsNullOrEmpty(raw.OtpType) ? "totp" : raw.OtpType,
                                Counter = raw.Counter
                            };
                            // Checked after defaulting, so an entry with a null or blank secret is
                            // counted as skipped.
                            if (string.IsNullOrWhiteSpace(acc.Secret)) { skipped++; continue; }
                            WireCommands(acc);
                            acc.GenerateCode();
                            acc.UpdateCountdown();
                            // The list changes go through IOC.RunAtUI because the code after the
                            // awaited picker may not be running on the UI thread.
                            IOC.RunAtUI(() => { Accounts.Add(acc); _allAccounts?.Add(acc); });
                            added++;
                        }
                    }
                }
                else
                {
                    // Plain otpauth:// URI list (one per line).
                    foreach (var rawLine in text.Split('\n'))
                    {
                        var uri = rawLine.Trim();
                        // Splitting on '\n' and then trimming also removes the '\r' left by CRLF
                        // files. Lines that are not otpauth URIs are ignored and not counted as
                        // skipped.
                        if (!uri.StartsWith("otpauth://", StringComparison.OrdinalIgnoreCase)) continue;
                        var acc = ParseOtpAuthUri(uri);
                        if (acc == null || string.IsNullOrWhiteSpace(acc.Secret)) { skipped++; continue; }
                        if (IsDuplicate(acc.Issuer, acc.AccountName, acc.Secret)) { skipped++; continue; }
                        WireCommands(acc);
                        acc.GenerateCode();
                        acc.UpdateCountdown();
                        IOC.RunAtUI(() => { Accounts.Add(acc); _allAccounts?.Add(acc); });
                        added++;
                    }
                }

                // During an active search the snapshot is kept, because Accounts then holds only a
                // filtered view.
                if (string.IsNullOrWhiteSpace(SearchText)) _allAccounts = null; // re-snapshot on next search
                IOC.RunAtUI(() =>
                {
                    HasAccounts = Accounts.Count > 0;
                    SaveAccounts();
                    UpdateStatus();
                    // This replaces the count that UpdateStatus has just set with the import
                    // result, adding the skipped count only when it is above zero.
                    StatusText = string.Format(Extension.Translate("DesktopOTPAuthenticator_Imported"), added)
                        + (skipped > 0 ? string.Format(Extension.Translate("DesktopOTPAuthenticator_ImportedSkipped"), skipped) : "");
                });
            }
            catch (Exception ex)
            {
                // Read, parse and picker errors all end here and are reported through the status
                // text.
                IOC.RunAtUI(() => StatusText = string.Format(Extension.Translate("DesktopOTPAuthenticator_ImportFailed"), ex.Message));
            }
        }

        private async Task ExportAsync()
        {
            try
            {
                // Nothing to export only when both the visible list and the snapshot are empty or
                // missing.
                if (Accounts.Count == 0 && (_allAccounts == null || _allAccounts.Count == 0))
                {
                    StatusText = Extension.Translate("DesktopOTPAuthenticator_NothingToExport");
                    return;
                }

                var picker = new Windows.Storage.Pickers.FileSavePicker
                {
                    SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary
                };
                // The format is later chosen by the extension of the saved path, not by which
                // choice the user picked.
                picker.FileTypeChoices.Add("otpauth URI list", new List<string> { ".txt" });
                picker.FileTypeChoices.Add("JSON backup", new List<string> { ".json" });
                picker.SuggestedFileName = $"otp-backup-{DateTime.Now:yyyyMMdd}";
                var hWnd = WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow);
                WinRT.Interop.InitializeWithWindow.Initialize(picker, hWnd);

                var file = await picker.PickSaveFileAsync();
                if (file == null) return;

                // The larger list is the full snapshot during a search, so a filtered view still
                // exports every account.
                var source = _allAccounts != null && _allAccounts.Count > Accounts.Count
                    ? _allAccounts.ToArray() : Accounts.ToArray();

                string content;
                if (file.Path.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                {
                    // The JSON format matches the local store, so the file can be read back by
                    // ImportAsync.
                    content = System.Text.Json.JsonSerializer.Serialize(source, new System.Text.Json.JsonSerializerOptions { WriteIndented = true });
                }
                else
                {
                    var lines = new System.Text.StringBuilder();
                    foreach (var account in source)
                    {
                        // One URI per line, the same format the import's plain-text branch reads.
                        lines.AppendLine(BuildOtpAuthUri(account));
                    }
                    content = lines.ToString();
                }
                File.WriteAllText(file.Path, content);
                // Reports how many accounts were written and the bare file name.
                IOC.RunAtUI(() => StatusText = string.Format(Extension.Translate("DesktopOTPAuthenticator_Exported"), source.Length, Path.GetFileName(file.Path)));
            }
            catch (Exception ex)
            {
                IOC.RunAtUI(() => StatusText = string.Format(Extension.Translate("DesktopOTPAuthenticator_ExportFailed"), ex.Message));
            }
        }

        /// <summary>
        /// Issuer and account name are compared case-insensitively. Secrets are compared after
        /// removing spaces and upper-casing, so "abcd efgh" matches "ABCDEFGH".
        /// </summary>
        private bool IsDuplicate(string issuer, string account, string secret)
        {
            // Checks the full snapshot when it is larger, so an account hidden by a search still
            // counts as a duplicate.
            var list = _allAccounts != null && _allAccounts.Count > Accounts.Count ? _allAccounts : Accounts;
            var normSecret = (secret ?? "").Replace(" ", "").ToUpperInvariant();
            return list.Any(a =>
                string.Equals(a.Issuer ?? "", issuer ?? "", StringComparison.OrdinalIgnoreCase) &&
                string.Equals(a.AccountName ?? "", account ?? "", StringComparison.OrdinalIgnoreCase) &&
                string.Equals((a.Secret ?? "").Replace(" ", "").ToUpperInvariant(), normSecret, StringComparison.Ordinal));
        }

        /// <summary>
        /// Parse a single otpauth:// provisioning URI into an OTPAccountItem.
        /// Accepts both otpauth://totp/... and otpauth://hotp/...
        /// </summary>
        internal static OTPAccountItem ParseOtpAuthUri(string uri)
        {
            try
            {
                // A malformed string makes the Uri constructor throw, and the outer catch turns
                // that into a null return.
                var u = new Uri(uri);
                if (!string.Equals(u.Scheme, "otpauth", StringComparison.OrdinalIgnoreCase)) return null;

                // In an otpauth URI the host part carries the type, totp or hotp.
                var otpType = u.Host.ToLowerInvariant(); // totp or hotp
                // The label is the unescaped path; "Issuer:user" gives issuer "Issuer" and account
                // "user", and a label without a colon is used whole as the account.
                var label = Uri.UnescapeDataString(u.AbsolutePath.TrimStart('/'));
                string issuer = "";
                string accountName = label;
                var colon = label.IndexOf(':');
                if (colon >= 0)
                {
                    issuer = label.Substring(0, colon).Trim();
                    accountName = label.Substring(colon + 1).Trim();
                }

                string secret = "";
                string algorithm = "SHA1";
                int digits = 6;
                int period = 30;
                long counter = 0;
                // Each parameter starts at its default, so a URI with only a secret gets SHA1, 6
                // digits and a 30-second period.
                var query = (u.Query ?? "").TrimStart('?');
                foreach (var pair in query.Split('&'))
                {
                    var eq = pair.IndexOf('=');
                    // Pairs with no '=' or an empty key are skipped.
                    if (eq <= 0) continue;
                    var key = Uri.UnescapeDataString(pair.Substring(0, eq)).ToLowerInvariant();
                    var val = Uri.UnescapeDataString(pair.Substring(eq + 1));
                    switch (key)
                    {
                        case "secret": secret = val; break;
                        // An issuer taken from the label takes precedence over the issuer query
                        // parameter.
                        case "issuer": if (string.IsNullOrEmpty(issuer)) issuer = val; break;
                        // A failed TryParse sets digits to 0, which the positive check below turns
                        // back into 6; period behaves the same way.
                        case "digits": int.TryParse(val, out digits); break;
                        case "period": int.TryParse(val, out period); break;
                        case "algorithm": algorithm = val.ToUpperInvariant(); break;
                        case "counter": long.TryParse(val, out counter); break;
                    }
                }

                // With no issuer in the label or the query, the account name is shown as the
                // issuer.
                if (string.IsNullOrEmpty(issuer)) issuer = accountName;
                return new OTPAccountItem
                {
                    Issuer = issuer,
                    AccountName = accountName,
                    Secret = secret,
                    Digits = digits > 0 ? digits : 6,
                    Period = period > 0 ? period : 30,
                    Algorithm = string.IsNullOrEmpty(algorithm) ? "SHA1" : algorithm,
                    OtpType = otpType,
                    Counter = counter
                };
            }
            catch { return null; }
        }

        /// <summary>
        /// Build an otpauth:// provisioning URI for an account (one line of a .txt export).
        /// </summary>
        internal static string BuildOtpAuthUri(OTPAccountItem a)
        {
            // The escaped issuer is used both in the label and in the issuer query parameter.
            var issuer = Uri.EscapeDataString(a.Issuer ?? "");
            var account = Uri.EscapeDataString(a.AccountName ?? "");
            var label = string.IsNullOrEmpty(issuer) ? account : issuer + ":" + account;
            var uri = $"otpauth://{(string.IsNullOrEmpty(a.OtpType) ? "totp" : a.OtpType)}/{label}"
                    + $"?secret={Uri.EscapeDataString((a.Secret ?? "").Replace(" ", ""))}&issuer={issuer}"
                    + $"&digits={a.Digits}&period={a.Period}&algorithm={a.Algorithm}";
            // The counter is added only for hotp, matching what ParseOtpAuthUri reads.
            if (string.Equals(a.OtpType, "hotp", StringComparison.OrdinalIgnoreCase))
                uri += $"&counter={a.Counter}";
            return uri;
        }

        private void FilterAccounts()
        {
            // Filter the in-memory collection for search
            if (_allAccounts == null)
            {
                // The snapshot is taken once from whatever Accounts held at the time, and later
                // calls filter that snapshot.
                _allAccounts = new ObservableCollection<OTPAccountItem>(Accounts);
            }

            // Clearing and refilling the list keeps the same collection instance the view is bound
            // to.
            Accounts.Clear();
            // A blank search restores every account; otherwise an account matches when its issuer
            // or account name contains the text, ignoring case.
            var source = string.IsNullOrWhiteSpace(SearchText)
                ? _allAccounts
                : new ObservableCollection<OTPAccountItem>(_allAccounts.Where(a =>
                    a.Issuer.Contains(SearchText, StringComparison.OrdinalIgnoreCase) ||
                    a.AccountName.Contains(SearchText, StringComparison.OrdinalIgnoreCase)));

            foreach (var item in source)
                Accounts.Add(item);
            // Updates the status so it reflects the new count of visible accounts.
            UpdateStatus();
        }
    }
}
