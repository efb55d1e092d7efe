/*
 * Starts and stops an embedded mail server through EmailServerInterop and reads messages from a
 * maildir under the app's local folder through MailReaderInterop, parsing the JSON each call
 * returns into folder and message items. Selecting a folder loads up to 100 of its messages,
 * newest first. Selecting a message fills the preview fields and then fetches the body in the
 * background. The IsConnected setter is the hub of server state: it sets IsServerRunning to the
 * same value, refreshes the status text, colour and toggle label, and starts or stops a
 * five-second timer that reloads the list when the message count changes. Settings are kept in
 * local app settings and the username and password in the Windows PasswordVault; the constructor
 * reads them back and may connect straight away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Microsoft.UI.Xaml;
using bosxixi.Toolkit14;
using Microsoft.UI.Xaml.Media;

using Windows.Security.Credentials;
using Windows.Storage;
using System.IO;
using System.Text;
using WinRT.Interop;
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace WhisperUI
{
    /// <summary>
    /// Personal Mail Server ViewModel – runs a mail server on this PC and reads its local maildir.
    /// </summary>
    [Singleton]
    public class PersonalMailServerPageViewModel : ViewModelBase
    {
        #region Private Fields

        // Connection
        private bool _isConnected = false;
        /// <summary>
        /// Set to the same value as _isConnected by the IsConnected setter; the toggle, test mail
        /// and auto-refresh logic all read IsServerRunning.
        /// </summary>
        private bool _isServerRunning = false;

        // Settings
        private string _smtpServer = string.Empty;
        /// <summary>
        /// Only the starting value: LoadSavedCredentials, run from the constructor, replaces it
        /// with the saved setting or with its own fallback.
        /// </summary>
        private string _smtpPort = "2525";
        private string _imapServer = string.Empty;
        private string _imapPort = "1143";
        private string _username = string.Empty;
        private string _password = string.Empty;
        private bool _useSSL = true;
        /// <summary>
        /// Placeholder only; UpdateServerStatusText, called while loading credentials, replaces it
        /// with a translated label.
        /// </summary>
        private string _serverToggleLabel = "Start My Server";
        private string _testMailStatus = string.Empty;
        private string _serverStatusText = "Not connected";
        private Brush _serverStatusColor = new SolidColorBrush(Microsoft.UI.Colors.Gray);

        // Folders & Emails
        private MailFolder_Item _selectedFolder;
        private MailMessage_Item _selectedEmail;
        private string _searchText = string.Empty;

        // Preview
        private string _previewSubject = string.Empty;
        private string _previewFrom = string.Empty;
        private string _previewTo = string.Empty;
        private string _previewDate = string.Empty;
        private string _previewBody = string.Empty;

        // Compose
        private bool _isComposeVisible = false;
        private string _composeTo = string.Empty;
        private string _composeCC = string.Empty;
        private string _composeSubject = string.Empty;
        private string _composeBody = string.Empty;
        private string _attachmentCountText = string.Empty;

        // Credentials storage
        private PasswordVault _passwordVault;
        /// <summary>
        /// Files chosen in AddAttachmentAsync, appended to on each pick and emptied whenever
        /// compose, reply or forward opens; only their count is shown on the page.
        /// </summary>
        private List<StorageFile> _attachments = new List<StorageFile>();
        /// <summary>
        /// Account whose messages are listed. The refresh command, search and the auto-refresh
        /// timer all read it, and LoadEmailsFromFolderAsync sets it before loading.
        /// </summary>
        private string _currentFolderName = "INBOX";
        /// <summary>
        /// Unfiltered copy of the last folder load. A blank search restores the list from it, and
        /// deletes remove items from it as well as from Emails.
        /// </summary>
        private List<MailMessage_Item> _allEmails = new List<MailMessage_Item>();

        /// <summary>
        /// Created the first time the server is marked running and then reused; marking the server
        /// stopped only pauses it.
        /// </summary>
        private Microsoft.UI.Xaml.DispatcherTimer _refreshTimer;
        /// <summary>
        /// Stays null unless the debug TCP option is on when the view model is constructed.
        /// </summary>
        private DebugTcpServer _debugTcpServer;
        /// <summary>
        /// -1 means no baseline yet. The first tick after a start only records the count, so it
        /// never triggers a reload by itself.
        /// </summary>
        private int _lastKnownCount = -1;

        #endregion

        #region Public Properties

        public string SMTPServer
        {
            get => _smtpServer;
            set => Set(nameof(SMTPServer), ref _smtpServer, value);
        }

        public string SMTPPort
        {
            get => _smtpPort;
            set { Set(nameof(SMTPPort), ref _smtpPort, value); RaisePropertyChanged(nameof(SmtpPortDisplay)); }
        }

        public string IMAPServer
        {
            get => _imapServer;
            set => Set(nameof(IMAPServer), ref _imapServer, value);
        }

        public string IMAPPort
        {
            get => _imapPort;
            set { Set(nameof(IMAPPort), ref _imapPort, value); RaisePropertyChanged(nameof(ImapPortDisplay)); }
        }

        public string Username
        {
            get => _username;
            set => Set(nameof(Username), ref _username, value);
        }

        public string Password
        {
            get => _password;
            set => Set(nameof(Password), ref _password, value);
        }

        public bool UseSSL
        {
            get => _useSSL;
            set => Set(nameof(UseSSL), ref _useSSL, value);
        }

        public bool IsConnected
        {
            get => _isConnected;
            set
            {
                // Both fields go through Set, so change notifications fire for IsConnected and
                // IsServerRunning alike and controls bound to either one update.
                Set(nameof(IsConnected), ref _isConnected, value);
                Set(nameof(IsServerRunning), ref _isServerRunning, value);
                // Runs after both fields are set, because the status text reads IsConnected and
                // the timer logic reads IsServerRunning.
                UpdateServerStatusText();
                UpdateAutoRefresh();
            }
        }

        public bool IsServerRunning
        {
            get => _isServerRunning;
            set => Set(nameof(IsServerRunning), ref _isServerRunning, value);
        }

        /// <summary>
        /// Computed on every read, e.g. SMTPPort "2525" gives "SMTP 2525".
        /// </summary>
        public string SmtpPortDisplay => "SMTP " + SMTPPort;
        public string ImapPortDisplay => "IMAP " + IMAPPort;

        public string ServerToggleLabel
        {
            get => _serverToggleLabel;
            set => Set(nameof(ServerToggleLabel), ref _serverToggleLabel, value);
        }

        public string TestMailStatus
        {
            get => _testMailStatus;
            set => Set(nameof(TestMailStatus), ref _testMailStatus, value);
        }

        public string ServerStatusText
        {
            get => _serverStatusText;
            set => Set(nameof(ServerStatusText), ref _serverStatusText, value);
        }

        public Brush ServerStatusColor
        {
            get => _serverStatusColor;
            set => Set(nameof(ServerStatusColor), ref _serverStatusColor, value);
        }

        public ObservableCollection<MailFolder_Item> Folders { get; } = new ObservableCollection<MailFolder_Item>();

        public MailFolder_Item SelectedFolder
        {
            get => _selectedFolder;
            set
            {
                // A non-null folder starts a load that is not awaited; the load catches its own
                // exceptions. Setting null leaves the current list as it is.
                Set(nameof(SelectedFolder), ref _selectedFolder, value);
                if (value != null)
                {
                    _ = LoadEmailsFromFolderAsync(value.FullName);
                }
            }
        }

        public ObservableCollection<MailMessage_Item> Emails { get; } = new ObservableCollection<MailMessage_Item>();

        public MailMessage_Item SelectedEmail
        {
            get => _selectedEmail;
            set
            {
                // Null, for instance when nothing is selected, blanks every preview field; any
                // other message fills them through LoadPreview.
                Set(nameof(SelectedEmail), ref _selectedEmail, value);
                if (value != null)
                {
                    LoadPreview(value);
                }
                else
                {
                    ClearPreview();
                }
            }
        }

        public string SearchText
        {
            get => _searchText;
            set => Set(nameof(SearchText), ref _searchText, value);
        }

        public string PreviewSubject
        {
            get => _previewSubject;
            set => Set(nameof(PreviewSubject), ref _previewSubject, value);
        }

        public string PreviewFrom
        {
            get => _previewFrom;
            set => Set(nameof(PreviewFrom), ref _previewFrom, value);
        }

        public string PreviewTo
        {
            get => _previewTo;
            set => Set(nameof(PreviewTo), ref _previewTo, value);
        }

        public string PreviewDate
        {
            get => _previewDate;
            set => Set(nameof(PreviewDate), ref _previewDate, value);
        }

        public string PreviewBody
        {
            get => _previewBody;
            set => Set(nameof(PreviewBody), ref _previewBody, value);
        }

        public bool IsComposeVisible
        {
            get => _isComposeVisible;
            set => Set(nameof(IsComposeVisible), ref _isComposeVisible, value);
        }

        public string ComposeTo
        {
            get => _composeTo;
            set => Set(nameof(ComposeTo), ref _composeTo, value);
        }

        public string ComposeCC
        {
            get => _composeCC;
            set => Set(nameof(ComposeCC), ref _composeCC, value);
        }

        public string ComposeSubject
        {
            get => _composeSubject;
            set => Set(nameof(ComposeSubject), ref _composeSubject, value);
        }

        public string ComposeBody
        {
            get => _composeBody;
            set => Set(nameof(ComposeBody), ref _composeBody, value);
        }

        public string AttachmentCountText
        {
            get => _attachmentCountText;
            set => Set(nameof(AttachmentCountText), ref _attachmentCountText, value);
        }

        #endregion

        #region Commands

        public ICommand RefreshFoldersCommand { get; }
        public ICommand RefreshEmailsCommand { get; }
        public ICommand SearchEmailsCommand { get; }
        public ICommand ComposeEmailCommand { get; }
        public ICommand CloseComposeCommand { get; }
        public ICommand SendEmailCommand { get; }
        public ICommand ReplyCommand { get; }
        public ICommand ForwardCommand { get; }
        public ICommand DeleteEmailCommand { get; }
        public ICommand AddAttachmentCommand { get; }
        public ICommand ToggleServerCommand { get; }
        public ICommand SendTestEmailCommand { get; }

        #endregion

        #region Constructor

        public PersonalMailServerPageViewModel()
        {
            // Created before LoadSavedCredentials is called below, because that method reads from
            // the vault and SaveCredentials later writes to it.
            try { _passwordVault = new PasswordVault(); } catch (NotImplementedException) { }

            // Setup commands
            RefreshFoldersCommand = new SimpleCommand(async _ => await LoadFoldersAsync());
            // The lambda reads _currentFolderName when the command runs, so it always refreshes
            // the folder selected at that moment.
            RefreshEmailsCommand = new SimpleCommand(async _ => await LoadEmailsFromFolderAsync(_currentFolderName));
            SearchEmailsCommand = new SimpleCommand(async _ => await SearchEmailsAsync());
            ComposeEmailCommand = new SimpleCommand(_ => OpenCompose());
            CloseComposeCommand = new SimpleCommand(_ => CloseCompose());
            SendEmailCommand = new SimpleCommand(async _ => await SendEmailAsync());
            ReplyCommand = new SimpleCommand(_ => PrepareReply());
            ForwardCommand = new SimpleCommand(_ => PrepareForward());
            DeleteEmailCommand = new SimpleCommand(async _ => await DeleteSelectedEmailAsync());
            AddAttachmentCommand = new SimpleCommand(async _ => await AddAttachmentAsync());
            ToggleServerCommand = new SimpleCommand(async _ => await ToggleServerAsync());
            SendTestEmailCommand = new SimpleCommand(async _ => await SendTestEmailAsync());

            // May start TestAndConnectAsync without awaiting it, so the constructor returns before
            // any server start has finished.
            LoadSavedCredentials();

            if (AppGlobalSettings.IsDebuggerTcpEnabled)
            {
                // Listens on 19222 and routes text commands to HandleDebugCommand; the last
                // argument reports 1 while IsBusy is true and 0 otherwise.
                _debugTcpServer = new DebugTcpServer(
                    19222,
                    HandleDebugCommand,
                    () => IsBusy ? 1 : 0);
                _debugTcpServer.Start();
            }
        }

        #endregion

        #region Server Methods

        private void UpdateServerStatusText()
        {
            if (IsConnected)
            {
                // Besides the text, the running state also switches the brush to green and the
                // button label to the stop text; the stopped state below restores gray and the
                // start text.
                ServerStatusText = XamarinExtension.Translate(LocalizationUI.PersonalMailServer_StatusRunning);
                ServerStatusColor = new SolidColorBrush(Microsoft.UI.Colors.LimeGreen);
                ServerToggleLabel = XamarinExtension.Translate(LocalizationUI.PersonalMailServer_StopServer);
            }
            else
            {
                ServerStatusText = XamarinExtension.Translate(LocalizationUI.PersonalMailServer_StatusStopped);
                ServerStatusColor = new SolidColorBrush(Microsoft.UI.Colors.Gray);
                ServerToggleLabel = XamarinExtension.Translate(LocalizationUI.PersonalMailServer_StartMyServer);
            }
        }

        // Where every maildir lives on disk: a plain local path under the app's local folder.
        public static string MaildirPath
        {
            get
            {
                // CreateDirectory does nothing when the folder already exists. A failure is
                // swallowed, so the path is returned even if the folder could not be created.
                var path = Path.Combine(ApplicationData.Current.LocalFolder.Path, "maildir");
                try { Directory.CreateDirectory(path); } catch { }
                return path;
            }
        }

        public async Task TestAndConnectAsync()
        {
            try
            {
                IsBusy = true;

                // Any running instance is stopped first so every start begins from a stopped
                // server; a failing stop is ignored.
                try { EmailServerInterop.email_server_stop(); } catch { }

                // A blank SMTPServer becomes "localhost", and a port that does not parse falls
                // back, e.g. SMTPPort "abc" gives smtp_port 2525. The hostname comes from
                // SMTPServer, not IMAPServer.
                var config = new
                {
                    hostname = string.IsNullOrWhiteSpace(SMTPServer) ? "localhost" : SMTPServer,
                    maildir = MaildirPath,
                    smtp_port = int.TryParse(SMTPPort, out var sp) ? sp : 2525,
                    imap_port = int.TryParse(IMAPPort, out var ip) ? ip : 1143
                };

                // The anonymous type's property names become the JSON keys as written, e.g.
                // {"hostname":"localhost","maildir":"...","smtp_port":2525,"imap_port":1143}.
                var configJson = System.Text.Json.JsonSerializer.Serialize(config);
                // The start call runs on a worker thread. A return code of 0 counts as success and
                // any other value as failure.
                var rc = await Task.Run(() => EmailServerInterop.email_server_start(0, configJson));

                if (rc == 0)
                {
                    IsConnected = true;
                    // Settings and credentials are stored only after a successful start, and the
                    // folder list is loaded only then too.
                    SaveCredentials();
                    await LoadFoldersAsync();
                }
                else
                {
                    IsConnected = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception during the start leaves the page in the stopped state, which also
                // stops the refresh timer.
                IsConnected = false;
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task EnsureConnectedAsync()
        {
            int status = 0;
            // A status call that throws leaves status at 0, which this method treats the same as a
            // stopped server.
            try { status = EmailServerInterop.email_server_status(); } catch { }
            if (status == 0)
            {
                // Without a saved IMAPServer and Username no start is tried, and the caller
                // carries on whether or not the server runs.
                if (string.IsNullOrEmpty(IMAPServer) || string.IsNullOrEmpty(Username)) return;
                await TestAndConnectAsync();
            }
        }

        #endregion

        #region Data Methods

        private async Task LoadFoldersAsync()
        {
            try
            {
                IsBusy = true;

                // The result is expected to be a JSON array of objects that carry "account" and
                // "total"; the call runs off the UI thread.
                var accountsJson = await Task.Run(() => MailReaderInterop.Accounts(MaildirPath));

                // Rebuild the observable collection on the UI thread.
                IOC.RunAtUI(() =>
                {
                    Folders.Clear();
                    try
                    {
                        using var doc = JsonDocument.Parse(accountsJson);
                        if (doc.RootElement.ValueKind == JsonValueKind.Array)
                        {
                            foreach (var acc in doc.RootElement.EnumerateArray())
                            {
                                // An entry whose "account" is missing, null or empty is skipped.
                                var account = acc.TryGetProperty("account", out var a) ? a.GetString() ?? "" : "";
                                if (!string.IsNullOrEmpty(account))
                                {
                                    Folders.Add(new MailFolder_Item
                                    {
                                        Name = account,
                                        FullName = account,
                                        MessageCount = acc.TryGetProperty("total", out var t) ? t.GetInt32() : 0
                                    });
                                }
                            }
                        }
                    }
                    catch (Exception parseEx)
                    {
                        System.Diagnostics.Debug.WriteLine("Parse accounts: " + parseEx.Message);
                    }

                    if (Folders.Count > 0)
                    {
                        // Selecting the first folder, through the SelectedFolder setter, starts
                        // loading its messages, so every folder refresh also reloads the message
                        // list.
                        SelectedFolder = Folders[0];
                    }
                });

                await Task.CompletedTask;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task LoadEmailsFromFolderAsync(string folderName)
        {
            try
            {
                IsBusy = true;
                // Set before anything else, so refresh, search and the timer target this folder
                // even if the load below fails.
                _currentFolderName = folderName;

                // The lists and preview are cleared before reading, so a failed or empty read
                // leaves an empty list and a blank preview.
                Emails.Clear();
                _allEmails.Clear();
                ClearPreview();

                // Asks for at most 100 messages. Items whose date could not be parsed hold
                // DateTime.MinValue and therefore sort to the end.
                var emailsJson = await Task.Run(() => MailReaderInterop.List(MaildirPath, folderName, 100));
                var emails = ParseEmailsFromJson(emailsJson).OrderByDescending(e => e.Date);

                foreach (var email in emails)
                {
                    Emails.Add(email);
                    _allEmails.Add(email);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        // Mail reader JSON → MailMessage_Item. Fields read: id, account, file,
        // subject, from, to, body, date, unread, has_attachments.
        private List<MailMessage_Item> ParseEmailsFromJson(string json)
        {
            var emails = new List<MailMessage_Item>();
            try
            {
                // A blank result or the literal "[]" returns an empty list without parsing.
                if (string.IsNullOrWhiteSpace(json) || json == "[]") return emails;

                using var doc = JsonDocument.Parse(json);
                if (doc.RootElement.ValueKind != JsonValueKind.Array) return emails;

                // A value of the wrong JSON type in any field throws inside this loop. The catch
                // then returns the messages parsed so far.
                foreach (var el in doc.RootElement.EnumerateArray())
                {
                    var email = new MailMessage_Item
                    {
                        Subject = el.TryGetProperty("subject", out var s) ? s.GetString() ?? "(No Subject)" : "(No Subject)",
                        From = el.TryGetProperty("from", out var f) ? f.GetString() ?? "Unknown" : "Unknown",
                        To = el.TryGetProperty("to", out var t) ? t.GetString() ?? "" : "",
                        Body = el.TryGetProperty("body", out var b) ? b.GetString() ?? "" : "",
                        HasAttachments = el.TryGetProperty("has_attachments", out var ha) && ha.GetBoolean(),
                        MessageId = el.TryGetProperty("id", out var id) ? id.GetInt32() : 0,
                        Account = el.TryGetProperty("account", out var acc) ? acc.GetString() ?? "" : "",
                        FileName = el.TryGetProperty("file", out var fn) ? fn.GetString() ?? "" : "",
                        Unread = el.TryGetProperty("unread", out var u) && u.GetBoolean(),
                        Date = el.TryGetProperty("date", out var d) && DateTime.TryParse(d.GetString(), out var parsed) ? parsed : DateTime.MinValue
                    };
                    emails.Add(email);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Error parsing JSON: {ex.Message}");
            }
            return emails;
        }

        private async Task SearchEmailsAsync()
        {
            try
            {
                // A blank search rebuilds the list from the unfiltered copy without calling the
                // reader again.
                if (string.IsNullOrWhiteSpace(SearchText))
                {
                    Emails.Clear();
                    foreach (var email in _allEmails.OrderByDescending(e => e.Date))
                        Emails.Add(email);
                    return;
                }

                // Searches only the current folder; the flag and the limit of 100 are passed on as
                // given.
                var json = await Task.Run(() => MailReaderInterop.Search(
                    MaildirPath, _currentFolderName, SearchText, true, 100));
                // The results replace Emails but never _allEmails, so clearing the search brings
                // back the full folder load.
                var filtered = ParseEmailsFromJson(json);

                Emails.Clear();
                foreach (var email in filtered.OrderByDescending(e => e.Date))
                    Emails.Add(email);
                await Task.CompletedTask;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
        }

        private void LoadPreview(MailMessage_Item email)
        {
            if (email == null) return;
            PreviewSubject = email.Subject;
            PreviewFrom = email.From;
            PreviewTo = email.To;
            // A 24-hour format with no seconds; headers are set at once, and only the body waits
            // for the background read.
            PreviewDate = email.Date.ToString("yyyy-MM-dd HH:mm");
            // Show a loading text, then fetch the body off the UI thread and
            // swap it in if this email is still selected.
            PreviewBody = XamarinExtension.Translate(LocalizationUI.PersonalMailServer_Loading);
            // Not awaited: the preview shows the loading text at once and the body arrives later.
            _ = LoadPreviewBodyAsync(email);
        }

        private async Task LoadPreviewBodyAsync(MailMessage_Item email)
        {
            try
            {
                var body = email.Body;
                // The file is read only when the list entry has no body but does name an account
                // and a file. Storing the result on the item means selecting it again skips the
                // read.
                if (string.IsNullOrEmpty(body) && !string.IsNullOrEmpty(email.Account) && !string.IsNullOrEmpty(email.FileName))
                {
                    var fileJson = await Task.Run(() => MailReaderInterop.ReadFile(MaildirPath, email.Account, email.FileName));
                    using var doc = JsonDocument.Parse(fileJson);
                    if (doc.RootElement.ValueKind == JsonValueKind.Object &&
                        doc.RootElement.TryGetProperty("body", out var b))
                    {
                        body = b.GetString() ?? "";
                        email.Body = body;
                    }
                }
                // An empty body from both sources shows "(No content)" rather than a blank pane.
                if (string.IsNullOrEmpty(body)) body = "(No content)";

                // Strip HTML tags
                if (body.Contains('<') && body.Contains('>'))
                    body = HtmlExtensions.StripHtml(body);

                // ReferenceEquals checks the same instance is still selected, so a slow read for
                // an earlier message cannot overwrite the preview of a newer one; the update runs
                // on the UI thread.
                if (ReferenceEquals(SelectedEmail, email))
                    IOC.RunAtUI(() => PreviewBody = body);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                // After a failure the cached body, if any, is shown; "(No content)" appears only
                // when that body is null.
                if (ReferenceEquals(SelectedEmail, email))
                    IOC.RunAtUI(() => PreviewBody = email.Body ?? "(No content)");
            }
        }

        #endregion

        #region Compose & Reply

        private void OpenCompose()
        {
            // Every new message starts from empty fields and no attachments, whatever was typed
            // before.
            ComposeTo = string.Empty;
            ComposeCC = string.Empty;
            ComposeSubject = string.Empty;
            ComposeBody = string.Empty;
            _attachments.Clear();
            AttachmentCountText = string.Empty;
            IsComposeVisible = true;
        }

        private void CloseCompose()
        {
            IsComposeVisible = false;
        }

        private void PrepareReply()
        {
            if (SelectedEmail == null) return;

            // A reply goes only to the original sender; CC is cleared.
            ComposeTo = SelectedEmail.From;
            ComposeCC = string.Empty;
            // The prefix test ignores case, so "RE: hi" is kept as it is while "hi" becomes "Re:
            // hi". Parsing always fills Subject, so it is never null here.
            ComposeSubject = SelectedEmail.Subject.StartsWith("Re:", StringComparison.OrdinalIgnoreCase)
                ? SelectedEmail.Subject
                : "Re: " + SelectedEmail.Subject;

            // Quotes the preview text exactly as shown, which after loading is the HTML-stripped
            // body.
            var body = PreviewBody ?? string.Empty;
            ComposeBody = $"\n\n--- Original Message ---\nFrom: {SelectedEmail.From}\nDate: {SelectedEmail.Date:yyyy-MM-dd HH:mm}\n\n{body}";
            _attachments.Clear();
            AttachmentCountText = string.Empty;
            IsComposeVisible = true;
        }

        private void PrepareForward()
        {
            if (SelectedEmail == null) return;

            ComposeTo = string.Empty;
            ComposeCC = string.Empty;
            // Same prefix rule as reply, using "Fwd:". The recipient is left empty for the user to
            // fill in.
            ComposeSubject = SelectedEmail.Subject.StartsWith("Fwd:", StringComparison.OrdinalIgnoreCase)
                ? SelectedEmail.Subject
                : "Fwd: " + SelectedEmail.Subject;

            var body = PreviewBody ?? string.Empty;
            ComposeBody = $"\n\n--- Forwarded Message ---\nFrom: {SelectedEmail.From}\nDate: {SelectedEmail.Date:yyyy-MM-dd HH:mm}\nSubject: {SelectedEmail.Subject}\n\n{body}";
            _attachments.Clear();
            AttachmentCountText = string.Empty;
            IsComposeVisible = true;
        }

        private async Task SendEmailAsync()
        {
            try
            {
                // A blank recipient returns without sending or any message, and the compose pane
                // stays open.
                if (string.IsNullOrWhiteSpace(ComposeTo)) return;

                IsBusy = true;
                // May start the server first, using the saved settings.
                await EnsureConnectedAsync();

                var fullBody = ComposeBody ?? string.Empty;
                // The trimmed recipient, with any CC recipients after it in the same list, subject
                // and body are passed as they are. Only a return code of 0 closes the compose pane,
                // so after a failure the draft stays open for another try.
                var rc = await Task.Run(() => EmailServerInterop.email_server_send(
                    string.IsNullOrWhiteSpace(ComposeCC) ? ComposeTo.Trim() : $"{ComposeTo.Trim()}, {ComposeCC.Trim()}", ComposeSubject ?? "", fullBody));

                if (rc == 0)
                {
                    IsComposeVisible = false;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task DeleteSelectedEmailAsync()
        {
            try
            {
                if (SelectedEmail == null) return;

                // Captured before the await, so a change of selection during the file delete does
                // not change which message is removed.
                var emailToRemove = SelectedEmail;

                // Remove the message file from the account's cur or new folder.
                if (!string.IsNullOrEmpty(emailToRemove.Account) && !string.IsNullOrEmpty(emailToRemove.FileName))
                {
                    await Task.Run(() =>
                    {
                        // Looks in "cur" first, then "new", and deletes only the first match. A
                        // file found in neither leaves the disk unchanged, but the message is
                        // still removed from both lists below.
                        foreach (var sub in new[] { "cur", "new" })
                        {
                            var p = Path.Combine(MaildirPath, emailToRemove.Account, sub, emailToRemove.FileName);
                            if (File.Exists(p))
                            {
                                File.Delete(p);
                                break;
                            }
                        }
                    });
                }

                Emails.Remove(emailToRemove);
                _allEmails.Remove(emailToRemove);
                ClearPreview();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
        }

        private async Task AddAttachmentAsync()
        {
            try
            {
                var picker = new Windows.Storage.Pickers.FileOpenPicker();
                // A desktop WinUI app must tie the picker to its window handle before showing it;
                // without InitializeWithWindow the picker cannot open.
                var hwnd = WindowNative.GetWindowHandle(App.MainWindow);
                InitializeWithWindow.Initialize(picker, hwnd);

                picker.SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary;
                // "*" lets any file type be picked.
                picker.FileTypeFilter.Add("*");

                var files = await picker.PickMultipleFilesAsync();
                if (files != null && files.Count > 0)
                {
                    foreach (var file in files)
                    {
                        // New picks add to earlier ones, e.g. 2 files and then 3 more give "5
                        // file(s) attached".
                        _attachments.Add(file);
                    }
                    AttachmentCountText = $"{_attachments.Count} file(s) attached";
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
        }

        #endregion

        #region Server Control

        private async Task ToggleServerAsync()
        {
            // Stopping ignores any error from the server and always marks the page stopped.
            // Starting goes through the full connect path, which also saves settings and loads
            // folders.
            if (IsServerRunning)
            {
                try { EmailServerInterop.email_server_stop(); } catch { }
                IsConnected = false;
            }
            else
            {
                await TestAndConnectAsync();
            }
        }

        private async Task SendTestEmailAsync()
        {
            try
            {
                // Tries one start. If the server is still not running afterwards, the user is
                // asked to start it first.
                if (!IsServerRunning)
                {
                    await TestAndConnectAsync();
                    if (!IsServerRunning)
                    {
                        TestMailStatus = XamarinExtension.Translate(LocalizationUI.PersonalMailServer_StartServerFirst);
                        return;
                    }
                }

                TestMailStatus = XamarinExtension.Translate(LocalizationUI.PersonalMailServer_Sending);

                var host = string.IsNullOrWhiteSpace(SMTPServer) ? "localhost" : SMTPServer;
                // Blank Username gives "me@" plus the host. A name without '@', e.g. "user" with a
                // blank SMTPServer, gives "user@localhost". A name that already contains '@' is
                // used as it is.
                var to = string.IsNullOrWhiteSpace(Username) ? "me@" + host : (Username.Contains('@') ? Username : Username + "@" + host);
                // The local time in the subject tells successive test mails apart.
                var stamp = DateTime.Now.ToString("HH:mm:ss");
                var subject = $"Test email — {stamp}";
                var body = "Hello from your own mail server!\r\n\r\n" +
                           "This message never left your PC. It was accepted by the SMTP server running in this app " +
                           "and delivered straight into your local maildir.\r\n\r\n" +
                           "Full privacy. Zero cloud.";

                var rc = await Task.Run(() => EmailServerInterop.email_server_send(to, subject, body));

                if (rc == 0)
                {
                    TestMailStatus = XamarinExtension.Translate(LocalizationUI.PersonalMailServer_TestDelivered);
                    // A short pause before the folders are reloaded, to give the delivered message
                    // time to reach the maildir. The reload reselects the first folder and so
                    // refreshes its list.
                    await Task.Delay(800);
                    await LoadFoldersAsync();
                }
                else
                {
                    // A non-zero return code is shown to the user as a number.
                    TestMailStatus = $"Send failed (code {rc})";
                }
            }
            catch (Exception ex)
            {
                TestMailStatus = "Send failed";
            }
        }

        private void UpdateAutoRefresh()
        {
            if (IsServerRunning)
            {
                if (_refreshTimer == null)
                {
                    // A DispatcherTimer raises Tick on the UI thread, so the refresh handler can
                    // update the bound collections directly.
                    _refreshTimer = new Microsoft.UI.Xaml.DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
                    // The handler is attached only once, because the timer itself is created only
                    // once.
                    _refreshTimer.Tick += async (s, e) => await AutoRefreshTickAsync();
                }
                _refreshTimer.Start();
            }
            else
            {
                _refreshTimer?.Stop();
                // Reset so the next start takes a fresh baseline instead of comparing against a
                // count from an earlier run.
                _lastKnownCount = -1;
            }
        }

        private async Task AutoRefreshTickAsync()
        {
            try
            {
                // Skipped while another operation is busy, which keeps timer reloads from
                // overlapping folder or message loads.
                if (IsBusy || string.IsNullOrEmpty(_currentFolderName)) return;
                // Every message is counted, not only the 100 a load shows, so a folder already at
                // 100 still sees its count change when a message arrives.
                var json = await Task.Run(() => MailReaderInterop.List(MaildirPath, _currentFolderName, int.MaxValue));
                int count = 0;
                try
                {
                    using var doc = JsonDocument.Parse(json);
                    // Only the number of listed messages is compared, e.g. a baseline of 5 that
                    // becomes 6 after a delivery triggers a reload.
                    if (doc.RootElement.ValueKind == JsonValueKind.Array) count = doc.RootElement.GetArrayLength();
                }
                catch { return; }
                if (_lastKnownCount >= 0 && count != _lastKnownCount)
                {
                    await LoadEmailsFromFolderAsync(_currentFolderName);
                }
                // Updated after any reload, so the next tick compares against the count just seen.
                _lastKnownCount = count;
            }
            catch { }
        }

        private int HandleDebugCommand(string msg)
        {
            // Each command runs on the thread pool. The method returns 0 at once, and the result
            // reaches clients only through broadcast events.
            _ = Task.Run(() =>
            {
                try
                {
                    // The first word, lowercased, picks the command and later words are arguments,
                    // e.g. "READ me 3" gives cmd "read", account "me" and index 3.
                    var parts = (msg ?? "").Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    var cmd = parts.Length > 0 ? parts[0].ToLowerInvariant() : "";
                    string result;
                    switch (cmd)
                    {
                        case "server-start":
                        {
                            // Uses fixed values rather than the page settings. Unlike the page
                            // path, it does not stop a running server before starting.
                            var config = System.Text.Json.JsonSerializer.Serialize(new
                            {
                                hostname = "localhost", maildir = MaildirPath,
                                smtp_port = 2525, imap_port = 1143
                            });
                            var rc = EmailServerInterop.email_server_start(0, config);
                            result = $"{{\"type\":\"server-start\",\"rc\":{rc}}}";
                            // The command runs off the UI thread, so the bound state change is
                            // marshalled to it; only a return code of 0 marks the page running.
                            if (rc == 0) IOC.RunAtUI(() => IsConnected = true);
                            break;
                        }
                        case "server-stop":
                            EmailServerInterop.email_server_stop();
                            IOC.RunAtUI(() => IsConnected = false);
                            result = "{\"type\":\"server-stop\",\"rc\":0}";
                            break;
                        case "server-status":
                            // The raw status integer from the server is embedded in the reply.
                            result = $"{{\"type\":\"server-status\",\"running\":{EmailServerInterop.email_server_status()}}}";
                            break;
                        case "test-email":
                        {
                            var rc = EmailServerInterop.email_server_send("me@localhost",
                                "TCP test " + DateTime.Now.ToString("HH:mm:ss"),
                                "Body from TCP debug test. https://mailvault.example");
                            result = $"{{\"type\":\"test-email\",\"rc\":{rc}}}";
                            break;
                        }
                        case "inbox":
                        {
                            // With no argument, null is passed as the folder.
                            var folder = parts.Length > 1 ? parts[1] : null; // account name, or all accounts
                            result = MailReaderInterop.List(MaildirPath, folder, 20);
                            break;
                        }
                        case "read":
                        {
                            var account = parts.Length > 1 ? parts[1] : "me";
                            // Defaults to account "me" and index 1; an argument that does not
                            // parse as a number also gives 1.
                            var index = parts.Length > 2 && int.TryParse(parts[2], out var n) ? n : 1;
                            result = MailReaderInterop.Read(MaildirPath, account, index);
                            break;
                        }
                        case "maildir":
                            // Serializing the path adds the quotes and escapes its backslashes, so
                            // the reply stays valid JSON.
                            result = "{\"type\":\"maildir\",\"path\":" + System.Text.Json.JsonSerializer.Serialize(MaildirPath) + "}";
                            break;
                        default:
                            result = "{\"type\":\"error\",\"content\":\"unknown command\"}";
                            break;
                    }
                    // Every command, unknown ones included, is followed by a "done" event so
                    // clients know the reply is complete.
                    _debugTcpServer?.BroadcastEvent(result);
                    _debugTcpServer?.BroadcastEvent("{\"type\":\"done\"}");
                }
                catch (Exception ex)
                {
                    // Serializing the message escapes quotes in it, so the error event stays valid
                    // JSON.
                    _debugTcpServer?.BroadcastEvent("{\"type\":\"error\",\"content\":" + System.Text.Json.JsonSerializer.Serialize(ex.Message) + "}");
                }
            });
            return 0;
        }

        #endregion

        #region Helper Methods

        private void ClearPreview()
        {
            PreviewSubject = string.Empty;
            PreviewFrom = string.Empty;
            PreviewTo = string.Empty;
            PreviewDate = string.Empty;
            PreviewBody = string.Empty;
        }

        private void SaveCredentials()
        {
            try
            {
                // Settings live under "PMS_" keys in local app settings. UseSSL is stored as a
                // bool, which LoadSavedCredentials reads back with a type test.
                ApplicationData.Current.LocalSettings.Values["PMS_SMTPServer"] = SMTPServer;
                ApplicationData.Current.LocalSettings.Values["PMS_SMTPPort"] = SMTPPort;
                ApplicationData.Current.LocalSettings.Values["PMS_IMAPServer"] = IMAPServer;
                ApplicationData.Current.LocalSettings.Values["PMS_IMAPPort"] = IMAPPort;
                ApplicationData.Current.LocalSettings.Values["PMS_UseSSL"] = UseSSL;

                try
                {
                    // Every stored credential for the resource is removed first, so at most one
                    // remains. The catch covers the case where none exist, in which
                    // FindAllByResource throws.
                    var existing = _passwordVault.FindAllByResource("PersonalMailServer");
                    foreach (var cred in existing)
                    {
                        _passwordVault.Remove(cred);
                    }
                }
                catch { }

                // With an empty username or password nothing is added back, so the vault ends up
                // with no entry for this resource.
                if (!string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password))
                {
                    var credential = new PasswordCredential("PersonalMailServer", Username, Password);
                    _passwordVault.Add(credential);
                }
            }
            catch { }
        }

        private void LoadSavedCredentials()
        {
            try
            {
                var settings = ApplicationData.Current.LocalSettings;
                // Missing keys fall back to an empty server name and to the default port settings.
                SMTPServer = settings.Values["PMS_SMTPServer"]?.ToString() ?? string.Empty;
                SMTPPort = settings.Values["PMS_SMTPPort"]?.ToString() ?? AppGlobalSettings.PersonalMailServerDefaultSmtpPort;
                IMAPServer = settings.Values["PMS_IMAPServer"]?.ToString() ?? string.Empty;
                IMAPPort = settings.Values["PMS_IMAPPort"]?.ToString() ?? AppGlobalSettings.PersonalMailServerDefaultImapPort;
                UseSSL = settings.Values["PMS_UseSSL"] is bool b ? b : true;

                try
                {
                    var creds = _passwordVault.FindAllByResource("PersonalMailServer");
                    if (creds != null && creds.Count > 0)
                    {
                        // Credentials returned by FindAllByResource carry no password until
                        // RetrievePassword is called. Only the first credential is used.
                        creds[0].RetrievePassword();
                        Username = creds[0].UserName;
                        Password = creds[0].Password;
                    }
                }
                catch { }

                // Shows the stopped state at first, because IsConnected is still false at this
                // point.
                UpdateServerStatusText();

                // Auto-connect if we have saved credentials
                if (!string.IsNullOrEmpty(IMAPServer) && !string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password))
                {
                    // Starts only when IMAPServer, Username and Password were all saved. It is not
                    // awaited, so it finishes after construction.
                    _ = TestAndConnectAsync();
                }
            }
            catch { }
        }

        #endregion
    }
}
