/*
 * Supplies English default texts for the disk benchmark and analyzer, the mail, DNS and web server
 * screens and the tunnel screen, as static properties on the shared LocalizationUI partial class.
 * Every property is expression-bodied, so each read builds a new SetttingsGroup.Translatable
 * holding a Key and a DisplayName, and nothing is cached between reads. Each Key comes from nameof
 * on its own property, so the key and the member name cannot drift apart. Texts that contain {0}
 * or {1} are composite format strings for a caller to fill, and the rest are shown as they stand.
 */
using bosxixi.Toolkit14;
using SetttingsGroup = bosxixi.Toolkit14.SetttingsGroup;

namespace WhisperUI
{
    public static partial class LocalizationUI
    {
        /// <summary>
        /// The getter runs its new expression on every access, so reading
        /// FastDiskBenchmark_WriteHeader twice gives two distinct objects with equal Key and
        /// DisplayName, and a reference comparison between them is false. The nameof is evaluated
        /// at compile time to the string "FastDiskBenchmark_WriteHeader", so renaming the property
        /// renames the key with it.
        /// </summary>
        public static ITranslatable FastDiskBenchmark_WriteHeader => new SetttingsGroup.Translatable() { Key = nameof(FastDiskBenchmark_WriteHeader), DisplayName = "Write" };

        public static ITranslatable FastDiskAnalyzer_SelectDrive => new SetttingsGroup.Translatable() { Key = nameof(FastDiskAnalyzer_SelectDrive), DisplayName = "Select a drive to analyze." };

        /// <summary>
        /// Holds one format item, {0}: formatted with "Access denied" the text reads "Error loading
        /// drives: Access denied". A string.Format call that supplies no argument for {0} throws
        /// FormatException.
        /// </summary>
        public static ITranslatable FastDiskAnalyzer_ErrorLoadingDrives => new SetttingsGroup.Translatable() { Key = nameof(FastDiskAnalyzer_ErrorLoadingDrives), DisplayName = "Error loading drives: {0}" };

        /// <summary>
        /// A general analyzer error that wraps one {0} value, like ErrorLoadingDrives and
        /// ScanError, yet it has its own key, so each of the three can be translated separately.
        /// </summary>
        public static ITranslatable FastDiskAnalyzer_Error => new SetttingsGroup.Translatable() { Key = nameof(FastDiskAnalyzer_Error), DisplayName = "Error: {0}" };

        /// <summary>
        /// Has no braces, so it can be displayed directly with no formatting step.
        /// </summary>
        public static ITranslatable FastDiskAnalyzer_PleaseSelect => new SetttingsGroup.Translatable() { Key = nameof(FastDiskAnalyzer_PleaseSelect), DisplayName = "Please select a drive or folder to scan." };

        /// <summary>
        /// Plain status text with no argument; the path being scanned is inserted only by the
        /// ScanningPath variant below.
        /// </summary>
        public static ITranslatable FastDiskAnalyzer_Scanning => new SetttingsGroup.Translatable() { Key = nameof(FastDiskAnalyzer_Scanning), DisplayName = "Scanning..." };

        /// <summary>
        /// Formatting with "C:\" gives "Scanning: C:\". The sibling
        /// FastDiskAnalyzer_ScanningPathProgress differs only by a trailing "...", and each key
        /// carries its own translation.
        /// </summary>
        public static ITranslatable FastDiskAnalyzer_ScanningPath => new SetttingsGroup.Translatable() { Key = nameof(FastDiskAnalyzer_ScanningPath), DisplayName = "Scanning: {0}" };

        public static ITranslatable FastDiskAnalyzer_FailedToStart => new SetttingsGroup.Translatable() { Key = nameof(FastDiskAnalyzer_FailedToStart), DisplayName = "Error: Failed to start scan." };

        /// <summary>
        /// Same shape as ScanningPath with literal dots after the format item, so "D:\Data" becomes
        /// "Scanning: D:\Data...". The dots are plain text and are not part of {0}.
        /// </summary>
        public static ITranslatable FastDiskAnalyzer_ScanningPathProgress => new SetttingsGroup.Translatable() { Key = nameof(FastDiskAnalyzer_ScanningPathProgress), DisplayName = "Scanning: {0}..." };

        /// <summary>
        /// {0} takes a number of seconds and the "s" after it is literal, so passing 12.5 gives
        /// "Scan: 12.5s"; an argument that already carries a unit would show it twice.
        /// </summary>
        public static ITranslatable FastDiskAnalyzer_ScanDuration => new SetttingsGroup.Translatable() { Key = nameof(FastDiskAnalyzer_ScanDuration), DisplayName = "Scan: {0}s" };

        /// <summary>
        /// Takes two arguments, files first and folders second: 1200 and 35 give "1200 files, 35
        /// folders". A translation may move the words around but must keep {0} for files and {1}
        /// for folders, because the index inside the braces, not its place in the sentence, selects
        /// the argument.
        /// </summary>
        public static ITranslatable FastDiskAnalyzer_FilesAndFolders => new SetttingsGroup.Translatable() { Key = nameof(FastDiskAnalyzer_FilesAndFolders), DisplayName = "{0} files, {1} folders" };

        /// <summary>
        /// {0} receives whatever summary the caller passes; with "3.2 GB" the text is "Scan
        /// complete: 3.2 GB".
        /// </summary>
        public static ITranslatable FastDiskAnalyzer_ScanComplete => new SetttingsGroup.Translatable() { Key = nameof(FastDiskAnalyzer_ScanComplete), DisplayName = "Scan complete: {0}" };

        public static ITranslatable FastDiskAnalyzer_NoData => new SetttingsGroup.Translatable() { Key = nameof(FastDiskAnalyzer_NoData), DisplayName = "Scan returned no data." };

        /// <summary>
        /// The plain cancel message with no argument; CancelledAfter below is the variant that adds
        /// the elapsed time.
        /// </summary>
        public static ITranslatable FastDiskAnalyzer_Cancelled => new SetttingsGroup.Translatable() { Key = nameof(FastDiskAnalyzer_Cancelled), DisplayName = "Scan cancelled." };

        /// <summary>
        /// As with ScanDuration, the "s" after {0} is literal text, so 4 yields "Cancelled after
        /// 4s".
        /// </summary>
        public static ITranslatable FastDiskAnalyzer_CancelledAfter => new SetttingsGroup.Translatable() { Key = nameof(FastDiskAnalyzer_CancelledAfter), DisplayName = "Cancelled after {0}s" };

        /// <summary>
        /// {0} is shown inside the parentheses after "status:", so 5 gives "Scan error (status:
        /// 5)"; ScanError below is the form that wraps a message.
        /// </summary>
        public static ITranslatable FastDiskAnalyzer_ScanErrorStatus => new SetttingsGroup.Translatable() { Key = nameof(FastDiskAnalyzer_ScanErrorStatus), DisplayName = "Scan error (status: {0})" };

        /// <summary>
        /// Message form of a scan failure: "Path not found" gives "Scan error: Path not found".
        /// </summary>
        public static ITranslatable FastDiskAnalyzer_ScanError => new SetttingsGroup.Translatable() { Key = nameof(FastDiskAnalyzer_ScanError), DisplayName = "Scan error: {0}" };

        /// <summary>
        /// Has no placeholder, so it is shown unformatted when there is nothing to export.
        /// </summary>
        public static ITranslatable FastDiskAnalyzer_NoExportData => new SetttingsGroup.Translatable() { Key = nameof(FastDiskAnalyzer_NoExportData), DisplayName = "No scan data to export." };

        public static ITranslatable FastDiskAnalyzer_TextFile => new SetttingsGroup.Translatable() { Key = nameof(FastDiskAnalyzer_TextFile), DisplayName = "Text File" };

        public static ITranslatable FastDiskAnalyzer_ReportTitle => new SetttingsGroup.Translatable() { Key = nameof(FastDiskAnalyzer_ReportTitle), DisplayName = "Disk Analysis Report" };

        /// <summary>
        /// The number 20 is literal text and not a format item, so this heading reads "Top 20"
        /// however many files a caller lists under it.
        /// </summary>
        public static ITranslatable FastDiskAnalyzer_TopFiles => new SetttingsGroup.Translatable() { Key = nameof(FastDiskAnalyzer_TopFiles), DisplayName = "Top 20 Largest Files" };

        public static ITranslatable FastDiskAnalyzer_FileTypeDist => new SetttingsGroup.Translatable() { Key = nameof(FastDiskAnalyzer_FileTypeDist), DisplayName = "File Type Distribution" };

        /// <summary>
        /// {0} takes the saved file's location: "C:\report.txt" gives "Report saved to
        /// C:\report.txt".
        /// </summary>
        public static ITranslatable FastDiskAnalyzer_ReportSaved => new SetttingsGroup.Translatable() { Key = nameof(FastDiskAnalyzer_ReportSaved), DisplayName = "Report saved to {0}" };

        /// <summary>
        /// Export failures have their own key, separate from FastDiskAnalyzer_Error, although both
        /// follow the same "label: {0}" pattern.
        /// </summary>
        public static ITranslatable FastDiskAnalyzer_ExportError => new SetttingsGroup.Translatable() { Key = nameof(FastDiskAnalyzer_ExportError), DisplayName = "Export error: {0}" };

        /// <summary>
        /// Mail server texts begin here. More PersonalMailServer_ entries follow the DNS block
        /// below and in src/LocalizationUI.Texts.cs, and since all of them are members of one
        /// partial class, any name used twice is a compile error.
        /// </summary>
        public static ITranslatable PersonalMailServer_Compose => new SetttingsGroup.Translatable() { Key = nameof(PersonalMailServer_Compose), DisplayName = "Compose" };

        public static ITranslatable PersonalMailServer_ServerSettings => new SetttingsGroup.Translatable() { Key = nameof(PersonalMailServer_ServerSettings), DisplayName = "Server Settings" };

        public static ITranslatable PersonalMailServer_WelcomeTitle => new SetttingsGroup.Translatable() { Key = nameof(PersonalMailServer_WelcomeTitle), DisplayName = "Your Personal Mail Server" };

        /// <summary>
        /// The whole paragraph sits under one key, so a translator replaces it as a unit; it
        /// contains no braces, so no formatting step is needed.
        /// </summary>
        public static ITranslatable PersonalMailServer_WelcomeDescription => new SetttingsGroup.Translatable() { Key = nameof(PersonalMailServer_WelcomeDescription), DisplayName = "Run your own private email server on this PC. Send, receive, and store email locally — no cloud, no third party, full privacy." };

        public static ITranslatable PersonalMailServer_Feature_IMAP => new SetttingsGroup.Translatable() { Key = nameof(PersonalMailServer_Feature_IMAP), DisplayName = "Built-in SMTP and IMAP server" };

        public static ITranslatable PersonalMailServer_Feature_Send => new SetttingsGroup.Translatable() { Key = nameof(PersonalMailServer_Feature_Send), DisplayName = "Send and receive email locally" };

        public static ITranslatable PersonalMailServer_Feature_Search => new SetttingsGroup.Translatable() { Key = nameof(PersonalMailServer_Feature_Search), DisplayName = "Fast full-text search" };

        public static ITranslatable PersonalMailServer_Feature_Folders => new SetttingsGroup.Translatable() { Key = nameof(PersonalMailServer_Feature_Folders), DisplayName = "Multiple mailboxes and folders" };

        public static ITranslatable PersonalMailServer_GetStarted => new SetttingsGroup.Translatable() { Key = nameof(PersonalMailServer_GetStarted), DisplayName = "Get started in three steps" };

        /// <summary>
        /// The step numbers "1." to "3." are written into each text and are not supplied by a
        /// placeholder, so reordering the steps means editing the texts themselves.
        /// </summary>
        public static ITranslatable PersonalMailServer_Step1 => new SetttingsGroup.Translatable() { Key = nameof(PersonalMailServer_Step1), DisplayName = "1. Start your server" };

        public static ITranslatable PersonalMailServer_Step2 => new SetttingsGroup.Translatable() { Key = nameof(PersonalMailServer_Step2), DisplayName = "2. Send yourself a test email" };

        public static ITranslatable PersonalMailServer_Step3 => new SetttingsGroup.Translatable() { Key = nameof(PersonalMailServer_Step3), DisplayName = "3. Point any email app at this PC" };

        public static ITranslatable PersonalMailServer_Folders => new SetttingsGroup.Translatable() { Key = nameof(PersonalMailServer_Folders), DisplayName = "Mailboxes" };

        public static ITranslatable PersonalMailServer_SearchPlaceholder => new SetttingsGroup.Translatable() { Key = nameof(PersonalMailServer_SearchPlaceholder), DisplayName = "Search emails..." };

        public static ITranslatable PersonalMailServer_Reply => new SetttingsGroup.Translatable() { Key = nameof(PersonalMailServer_Reply), DisplayName = "Reply" };

        public static ITranslatable PersonalMailServer_Forward => new SetttingsGroup.Translatable() { Key = nameof(PersonalMailServer_Forward), DisplayName = "Forward" };

        public static ITranslatable PersonalMailServer_Delete => new SetttingsGroup.Translatable() { Key = nameof(PersonalMailServer_Delete), DisplayName = "Delete" };

        public static ITranslatable PersonalMailServer_ComposeEmail => new SetttingsGroup.Translatable() { Key = nameof(PersonalMailServer_ComposeEmail), DisplayName = "Compose Email" };

        public static ITranslatable PersonalMailServer_To => new SetttingsGroup.Translatable() { Key = nameof(PersonalMailServer_To), DisplayName = "To" };

        public static ITranslatable PersonalMailServer_CC => new SetttingsGroup.Translatable() { Key = nameof(PersonalMailServer_CC), DisplayName = "CC" };

        public static ITranslatable PersonalMailServer_Subject => new SetttingsGroup.Translatable() { Key = nameof(PersonalMailServer_Subject), DisplayName = "Subject" };

        /// <summary>
        /// The trailing "..." here is three periods, while Sending and Loading further down use the
        /// single ellipsis character "…"; these are different strings.
        /// </summary>
        public static ITranslatable PersonalMailServer_ComposeBodyPlaceholder => new SetttingsGroup.Translatable() { Key = nameof(PersonalMailServer_ComposeBodyPlaceholder), DisplayName = "Write your message..." };

        public static ITranslatable PersonalMailServer_Attach => new SetttingsGroup.Translatable() { Key = nameof(PersonalMailServer_Attach), DisplayName = "Attach" };

        public static ITranslatable PersonalMailServer_Send => new SetttingsGroup.Translatable() { Key = nameof(PersonalMailServer_Send), DisplayName = "Send" };

        public static ITranslatable PersonalMailServer_Cancel => new SetttingsGroup.Translatable() { Key = nameof(PersonalMailServer_Cancel), DisplayName = "Cancel" };

        /// <summary>
        /// Mail and DNS each have their own PrivacyBadge key with parallel wording, so changing the
        /// translation of one leaves the other as it is.
        /// </summary>
        public static ITranslatable PersonalMailServer_PrivacyBadge => new SetttingsGroup.Translatable() { Key = nameof(PersonalMailServer_PrivacyBadge), DisplayName = "All mail stays on this PC — no cloud, full privacy" };

        public static ITranslatable PersonalMailServer_SendTestEmail => new SetttingsGroup.Translatable() { Key = nameof(PersonalMailServer_SendTestEmail), DisplayName = "Send Test Email" };

        public static ITranslatable PersonalMailServer_StartMyServer => new SetttingsGroup.Translatable() { Key = nameof(PersonalMailServer_StartMyServer), DisplayName = "Start My Server" };

        public static ITranslatable PersonalMailServer_StopServer => new SetttingsGroup.Translatable() { Key = nameof(PersonalMailServer_StopServer), DisplayName = "Stop Server" };

        public static ITranslatable PersonalMailServer_StatusRunning => new SetttingsGroup.Translatable() { Key = nameof(PersonalMailServer_StatusRunning), DisplayName = "Your mail server is running" };

        /// <summary>
        /// These DNS entries sit between mail entries. Their position has no effect, because each
        /// property is read on its own, by name.
        /// </summary>
        public static ITranslatable PersonalDNSServer_StatusRunning => new SetttingsGroup.Translatable() { Key = nameof(PersonalDNSServer_StatusRunning), DisplayName = "Your DNS server is running" };

        public static ITranslatable PersonalDNSServer_StatusStopped => new SetttingsGroup.Translatable() { Key = nameof(PersonalDNSServer_StatusStopped), DisplayName = "Your DNS server is stopped" };

        public static ITranslatable PersonalDNSServer_PrivacyBadge => new SetttingsGroup.Translatable() { Key = nameof(PersonalDNSServer_PrivacyBadge), DisplayName = "All DNS queries stay on this PC — no cloud, full privacy" };

        /// <summary>
        /// The English text is identical to PersonalMailServer_StartMyServer, but nameof gives this
        /// entry the key "PersonalDNSServer_StartMyServer", so the two can receive different
        /// translations.
        /// </summary>
        public static ITranslatable PersonalDNSServer_StartMyServer => new SetttingsGroup.Translatable() { Key = nameof(PersonalDNSServer_StartMyServer), DisplayName = "Start My Server" };

        public static ITranslatable PersonalDNSServer_StopServer => new SetttingsGroup.Translatable() { Key = nameof(PersonalDNSServer_StopServer), DisplayName = "Stop Server" };

        public static ITranslatable PersonalDNSServer_Settings => new SetttingsGroup.Translatable() { Key = nameof(PersonalDNSServer_Settings), DisplayName = "Server Settings" };

        public static ITranslatable PersonalDNSServer_Save => new SetttingsGroup.Translatable() { Key = nameof(PersonalDNSServer_Save), DisplayName = "Save" };

        /// <summary>
        /// "Cancel" also appears under PersonalMailServer_Cancel, PersonalWebServer_Cancel and
        /// Button_Cancel; all four read the same in English but each has its own key.
        /// </summary>
        public static ITranslatable PersonalDNSServer_Cancel => new SetttingsGroup.Translatable() { Key = nameof(PersonalDNSServer_Cancel), DisplayName = "Cancel" };

        public static ITranslatable PersonalDNSServer_ListenAddress => new SetttingsGroup.Translatable() { Key = nameof(PersonalDNSServer_ListenAddress), DisplayName = "Listen address" };

        public static ITranslatable PersonalDNSServer_ListenPort => new SetttingsGroup.Translatable() { Key = nameof(PersonalDNSServer_ListenPort), DisplayName = "Listen port" };

        /// <summary>
        /// The numbers 53 and 5353 are literal wording, not placeholders, so this hint stays the
        /// same whatever port is configured.
        /// </summary>
        public static ITranslatable PersonalDNSServer_PortHint => new SetttingsGroup.Translatable() { Key = nameof(PersonalDNSServer_PortHint), DisplayName = "Port 53 is the DNS standard but requires administrator rights on Windows. The default 5353 works without elevation." };

        public static ITranslatable PersonalDNSServer_PortLabel => new SetttingsGroup.Translatable() { Key = nameof(PersonalDNSServer_PortLabel), DisplayName = "Port" };

        public static ITranslatable PersonalDNSServer_QueryLog => new SetttingsGroup.Translatable() { Key = nameof(PersonalDNSServer_QueryLog), DisplayName = "Live Query Log" };

        public static ITranslatable PersonalDNSServer_CustomRecords => new SetttingsGroup.Translatable() { Key = nameof(PersonalDNSServer_CustomRecords), DisplayName = "Custom DNS Records" };

        public static ITranslatable PersonalDNSServer_LookupTool => new SetttingsGroup.Translatable() { Key = nameof(PersonalDNSServer_LookupTool), DisplayName = "DNS Lookup" };

        public static ITranslatable PersonalDNSServer_Resolve => new SetttingsGroup.Translatable() { Key = nameof(PersonalDNSServer_Resolve), DisplayName = "Resolve" };

        public static ITranslatable PersonalDNSServer_StatTotal => new SetttingsGroup.Translatable() { Key = nameof(PersonalDNSServer_StatTotal), DisplayName = "Total Queries" };

        public static ITranslatable PersonalDNSServer_StatLocal => new SetttingsGroup.Translatable() { Key = nameof(PersonalDNSServer_StatLocal), DisplayName = "Local" };

        public static ITranslatable PersonalDNSServer_StatForwarded => new SetttingsGroup.Translatable() { Key = nameof(PersonalDNSServer_StatForwarded), DisplayName = "Forwarded" };

        /// <summary>
        /// The key ends in Nxdomain while the text users see is "Not Found"; only the DisplayName
        /// is shown, and the key stays whatever nameof produces.
        /// </summary>
        public static ITranslatable PersonalDNSServer_StatNxdomain => new SetttingsGroup.Translatable() { Key = nameof(PersonalDNSServer_StatNxdomain), DisplayName = "Not Found" };

        public static ITranslatable PersonalDNSServer_StatUptime => new SetttingsGroup.Translatable() { Key = nameof(PersonalDNSServer_StatUptime), DisplayName = "Uptime" };

        /// <summary>
        /// Plain text with no argument, unlike PersonalWebServer_StartFailed, which inserts a
        /// return code.
        /// </summary>
        public static ITranslatable PersonalDNSServer_StartFailed => new SetttingsGroup.Translatable() { Key = nameof(PersonalDNSServer_StartFailed), DisplayName = "Failed to start — the port may be in use" };

        public static ITranslatable PersonalDNSServer_ZoneAddFailed => new SetttingsGroup.Translatable() { Key = nameof(PersonalDNSServer_ZoneAddFailed), DisplayName = "Could not add record — check the name and IP" };

        /// <summary>
        /// The mail server's stopped text reads "Server stopped" rather than the "Your ... server
        /// is" form used for DNS, and it is placed after the DNS block instead of beside
        /// PersonalMailServer_StatusRunning.
        /// </summary>
        public static ITranslatable PersonalMailServer_StatusStopped => new SetttingsGroup.Translatable() { Key = nameof(PersonalMailServer_StatusStopped), DisplayName = "Server stopped" };

        public static ITranslatable PersonalMailServer_StartServerFirst => new SetttingsGroup.Translatable() { Key = nameof(PersonalMailServer_StartServerFirst), DisplayName = "Start the server first" };

        /// <summary>
        /// Uses the single ellipsis character "…", as Loading below does, so a text search for
        /// three periods will not find either entry.
        /// </summary>
        public static ITranslatable PersonalMailServer_Sending => new SetttingsGroup.Translatable() { Key = nameof(PersonalMailServer_Sending), DisplayName = "Sending…" };

        /// <summary>
        /// The check mark is part of the literal itself and is not added separately.
        /// </summary>
        public static ITranslatable PersonalMailServer_TestDelivered => new SetttingsGroup.Translatable() { Key = nameof(PersonalMailServer_TestDelivered), DisplayName = "Delivered ✓ — check the inbox" };

        public static ITranslatable PersonalMailServer_Loading => new SetttingsGroup.Translatable() { Key = nameof(PersonalMailServer_Loading), DisplayName = "Loading…" };

        public static ITranslatable PersonalMailServer_SMTPOutgoing => new SetttingsGroup.Translatable() { Key = nameof(PersonalMailServer_SMTPOutgoing), DisplayName = "SMTP (Outgoing)" };

        public static ITranslatable PersonalMailServer_IMAPIncoming => new SetttingsGroup.Translatable() { Key = nameof(PersonalMailServer_IMAPIncoming), DisplayName = "IMAP (Incoming)" };

        /// <summary>
        /// Web server texts start here; Save, Cancel and the port entries follow the DNS ones in
        /// wording but each has its own key.
        /// </summary>
        public static ITranslatable PersonalWebServer_Settings => new SetttingsGroup.Translatable() { Key = nameof(PersonalWebServer_Settings), DisplayName = "Settings" };

        public static ITranslatable PersonalWebServer_Save => new SetttingsGroup.Translatable() { Key = nameof(PersonalWebServer_Save), DisplayName = "Save" };

        public static ITranslatable PersonalWebServer_Cancel => new SetttingsGroup.Translatable() { Key = nameof(PersonalWebServer_Cancel), DisplayName = "Cancel" };

        public static ITranslatable PersonalWebServer_ListenPort => new SetttingsGroup.Translatable() { Key = nameof(PersonalWebServer_ListenPort), DisplayName = "Listen port" };

        /// <summary>
        /// The 1024 limit and the restart advice are wording only; this entry enforces nothing.
        /// </summary>
        public static ITranslatable PersonalWebServer_PortHint => new SetttingsGroup.Translatable() { Key = nameof(PersonalWebServer_PortHint), DisplayName = "Ports below 1024 need administrator rights. Restart the server after changing the port." };

        public static ITranslatable PersonalWebServer_Running => new SetttingsGroup.Translatable() { Key = nameof(PersonalWebServer_Running), DisplayName = "Running" };

        public static ITranslatable PersonalWebServer_Stopped => new SetttingsGroup.Translatable() { Key = nameof(PersonalWebServer_Stopped), DisplayName = "Stopped" };

        public static ITranslatable PersonalWebServer_PrivacyBadge => new SetttingsGroup.Translatable() { Key = nameof(PersonalWebServer_PrivacyBadge), DisplayName = "Local HTTP server — your machine, your files" };

        public static ITranslatable PersonalWebServer_PortLabel => new SetttingsGroup.Translatable() { Key = nameof(PersonalWebServer_PortLabel), DisplayName = "Port" };

        public static ITranslatable PersonalWebServer_EngineLabel => new SetttingsGroup.Translatable() { Key = nameof(PersonalWebServer_EngineLabel), DisplayName = "Engine" };

        public static ITranslatable PersonalWebServer_Start => new SetttingsGroup.Translatable() { Key = nameof(PersonalWebServer_Start), DisplayName = "Start" };

        public static ITranslatable PersonalWebServer_Stop => new SetttingsGroup.Translatable() { Key = nameof(PersonalWebServer_Stop), DisplayName = "Stop" };

        /// <summary>
        /// Has no placeholder, so the site address is not part of this text and has to be shown
        /// next to it.
        /// </summary>
        public static ITranslatable PersonalWebServer_SiteLiveAt => new SetttingsGroup.Translatable() { Key = nameof(PersonalWebServer_SiteLiveAt), DisplayName = "Your site is live at" };

        public static ITranslatable PersonalWebServer_OpenInBrowser => new SetttingsGroup.Translatable() { Key = nameof(PersonalWebServer_OpenInBrowser), DisplayName = "Open in Browser" };

        /// <summary>
        /// The .py extension and the file-to-route rule are plain wording; no placeholder carries
        /// the folder path.
        /// </summary>
        public static ITranslatable PersonalWebServer_SiteFolderHint => new SetttingsGroup.Translatable() { Key = nameof(PersonalWebServer_SiteFolderHint), DisplayName = "Site folder — each .py file becomes a route" };

        /// <summary>
        /// Holds only the suffix "script(s)" with no {0}, so any count shown beside it is placed
        /// there by the caller rather than by formatting this text.
        /// </summary>
        public static ITranslatable PersonalWebServer_Scripts => new SetttingsGroup.Translatable() { Key = nameof(PersonalWebServer_Scripts), DisplayName = "script(s)" };

        public static ITranslatable PersonalWebServer_ChooseFolder => new SetttingsGroup.Translatable() { Key = nameof(PersonalWebServer_ChooseFolder), DisplayName = "Choose Folder" };

        public static ITranslatable PersonalWebServer_CreateSamples => new SetttingsGroup.Translatable() { Key = nameof(PersonalWebServer_CreateSamples), DisplayName = "Create Samples" };

        public static ITranslatable PersonalWebServer_HowItWorks => new SetttingsGroup.Translatable() { Key = nameof(PersonalWebServer_HowItWorks), DisplayName = "How it works" };

        /// <summary>
        /// One long paragraph with the tokens hello.py, index.py, /hello and Content-Type written
        /// into the literal; no placeholder protects them, so a translation has to keep them as
        /// they are.
        /// </summary>
        public static ITranslatable PersonalWebServer_HowItWorksBody => new SetttingsGroup.Translatable() { Key = nameof(PersonalWebServer_HowItWorksBody), DisplayName = "Drop Python scripts into your site folder. GET /hello runs hello.py — the script prints a Content-Type header, a blank line, then the response body. index.py answers on /. Requires Python installed on this PC." };

        public static ITranslatable PersonalWebServer_NoFolderSelected => new SetttingsGroup.Translatable() { Key = nameof(PersonalWebServer_NoFolderSelected), DisplayName = "No folder selected" };

        public static ITranslatable PersonalWebServer_PickFolderFirst => new SetttingsGroup.Translatable() { Key = nameof(PersonalWebServer_PickFolderFirst), DisplayName = "Pick a folder first" };

        /// <summary>
        /// {0} is the return code: formatting with -1 gives "Failed to start server (rc=-1) — port
        /// in use?".
        /// </summary>
        public static ITranslatable PersonalWebServer_StartFailed => new SetttingsGroup.Translatable() { Key = nameof(PersonalWebServer_StartFailed), DisplayName = "Failed to start server (rc={0}) — port in use?" };

        /// <summary>
        /// The file names index.py and hello.py are fixed in the text and are not inserted by
        /// formatting.
        /// </summary>
        public static ITranslatable PersonalWebServer_SamplesCreated => new SetttingsGroup.Translatable() { Key = nameof(PersonalWebServer_SamplesCreated), DisplayName = "Sample scripts created (index.py, hello.py)" };

        public static ITranslatable PersonalTunnel_Connected => new SetttingsGroup.Translatable() { Key = nameof(PersonalTunnel_Connected), DisplayName = "Connected" };

        public static ITranslatable PersonalTunnel_Disconnected => new SetttingsGroup.Translatable() { Key = nameof(PersonalTunnel_Disconnected), DisplayName = "Disconnected" };

        /// <summary>
        /// Has no placeholder; "frp" is part of the wording, written in lower case.
        /// </summary>
        public static ITranslatable PersonalTunnel_PrivacyBadge => new SetttingsGroup.Translatable() { Key = nameof(PersonalTunnel_PrivacyBadge), DisplayName = "Expose a local port to the internet through your own frp server" };
    }
}
