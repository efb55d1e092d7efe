/*
 * Supplies the English display strings for five tool panes: a personal tunnel, a personal IKEv2
 * VPN server, a DRAM file vault, a desktop OTP authenticator and a download manager. Each member
 * is a static, expression-bodied property, so every read constructs a fresh Translatable holding a
 * Key, which here repeats the property name, and an English DisplayName. No state is shared and no
 * call order matters. Because the class is partial, these members join the rest of LocalizationUI
 * as one type. Several DisplayNames carry numbered placeholders such as {0} that callers fill in
 * before showing the text.
 */
using bosxixi.Toolkit14;
using static bosxixi.Toolkit14.SetttingsGroup;

namespace WhisperUI
{
    /// <summary>
    /// Localized display strings for the tool panes.
    /// </summary>
    public static partial class LocalizationUI
    {
        // ── Personal Tunnel ──
        public static ITranslatable PersonalTunnel_EngineLabel => new Translatable { Key = "PersonalTunnel_EngineLabel", DisplayName = "Engine" };
        /// <summary>
        /// Connect and Disconnect are separate keys rather than one string, so a button that flips
        /// between the two states has to read the matching property for each state.
        /// </summary>
        public static ITranslatable PersonalTunnel_Connect => new Translatable { Key = "PersonalTunnel_Connect", DisplayName = "Connect" };
        public static ITranslatable PersonalTunnel_Disconnect => new Translatable { Key = "PersonalTunnel_Disconnect", DisplayName = "Disconnect" };
        public static ITranslatable PersonalTunnel_PublicEndpoint => new Translatable { Key = "PersonalTunnel_PublicEndpoint", DisplayName = "Public endpoint" };
        /// <summary>
        /// The Key is a string literal, not derived from the property name, so renaming the
        /// property leaves the key unchanged and the two can drift apart.
        /// </summary>
        public static ITranslatable PersonalTunnel_CopyUrl => new Translatable { Key = "PersonalTunnel_CopyUrl", DisplayName = "Copy" };
        /// <summary>
        /// The same English text appears again under PersonalVpnServer_HintCopied, but under a
        /// different key, so a translation entered for one key does not fill in the other.
        /// </summary>
        public static ITranslatable PersonalTunnel_UrlCopied => new Translatable { Key = "PersonalTunnel_UrlCopied", DisplayName = "Copied to clipboard" };
        public static ITranslatable PersonalTunnel_ConfigTitle => new Translatable { Key = "PersonalTunnel_ConfigTitle", DisplayName = "Tunnel configuration" };
        /// <summary>
        /// The property is rebuilt on every access, so a change made to the returned object affects
        /// only that instance; the next read returns a new one with these literal values.
        /// </summary>
        public static ITranslatable PersonalTunnel_ServerAddr => new Translatable { Key = "PersonalTunnel_ServerAddr", DisplayName = "frp server address" };
        public static ITranslatable PersonalTunnel_ServerPort => new Translatable { Key = "PersonalTunnel_ServerPort", DisplayName = "Server port" };
        public static ITranslatable PersonalTunnel_Token => new Translatable { Key = "PersonalTunnel_Token", DisplayName = "Token" };
        public static ITranslatable PersonalTunnel_ProxyName => new Translatable { Key = "PersonalTunnel_ProxyName", DisplayName = "Tunnel name" };
        public static ITranslatable PersonalTunnel_LocalIp => new Translatable { Key = "PersonalTunnel_LocalIp", DisplayName = "Local IP" };
        public static ITranslatable PersonalTunnel_LocalPort => new Translatable { Key = "PersonalTunnel_LocalPort", DisplayName = "Local port" };
        public static ITranslatable PersonalTunnel_RemotePort => new Translatable { Key = "PersonalTunnel_RemotePort", DisplayName = "Remote port" };
        public static ITranslatable PersonalTunnel_Connecting => new Translatable { Key = "PersonalTunnel_Connecting", DisplayName = "Connecting..." };
        /// <summary>
        /// This text asks for a missing value rather than a malformed one, so it is kept apart from
        /// the port-range messages below.
        /// </summary>
        public static ITranslatable PersonalTunnel_ServerAddrFirst => new Translatable { Key = "PersonalTunnel_ServerAddrFirst", DisplayName = "Enter your frp server address first" };
        /// <summary>
        /// 1-65535 is the span of nonzero 16-bit port numbers. The text only states the range, and
        /// local and remote ports get separate keys so the message can name which field is wrong.
        /// </summary>
        public static ITranslatable PersonalTunnel_BadLocalPort => new Translatable { Key = "PersonalTunnel_BadLocalPort", DisplayName = "Local port must be 1-65535" };
        public static ITranslatable PersonalTunnel_BadRemotePort => new Translatable { Key = "PersonalTunnel_BadRemotePort", DisplayName = "Remote port must be 1-65535" };
        /// <summary>
        /// {0} takes a return code. Formatted with string.Format and -3, it reads "Failed to
        /// connect (rc=-3) - check server, token and ports". If this text is formatted, any literal
        /// brace added in a translation must be doubled as {{ or }}, or formatting throws
        /// FormatException.
        /// </summary>
        public static ITranslatable PersonalTunnel_StartFailed => new Translatable { Key = "PersonalTunnel_StartFailed", DisplayName = "Failed to connect (rc={0}) - check server, token and ports" };
        public static ITranslatable PersonalTunnel_HowItWorks => new Translatable { Key = "PersonalTunnel_HowItWorks", DisplayName = "How it works" };
        /// <summary>
        /// The whole paragraph sits under one key, so a translation replaces it as a single unit
        /// and cannot be split into separate sentences.
        /// </summary>
        public static ITranslatable PersonalTunnel_HowItWorksBody => new Translatable { Key = "PersonalTunnel_HowItWorksBody", DisplayName = "Run an frp server (frps) on any machine with a public IP. Enter its address, port and token above, pick which local service to expose and the remote port to publish it on. Press Connect - your local service becomes reachable at server:remote-port from anywhere. Uses the frp protocol v0.67." };

        // ── Personal VPN Server ──
        public static ITranslatable PersonalVpnServer_Running => new Translatable { Key = "PersonalVpnServer_Running", DisplayName = "Running" };
        /// <summary>
        /// Running and Stopped are separate keys, so a status label reads one or the other
        /// depending on the server state.
        /// </summary>
        public static ITranslatable PersonalVpnServer_Stopped => new Translatable { Key = "PersonalVpnServer_Stopped", DisplayName = "Stopped" };
        public static ITranslatable PersonalVpnServer_PrivacyBadge => new Translatable { Key = "PersonalVpnServer_PrivacyBadge", DisplayName = "Your own IKEv2 VPN server - any device connects with its built-in VPN" };
        public static ITranslatable PersonalVpnServer_EngineLabel => new Translatable { Key = "PersonalVpnServer_EngineLabel", DisplayName = "Engine" };
        public static ITranslatable PersonalVpnServer_Start => new Translatable { Key = "PersonalVpnServer_Start", DisplayName = "Start" };
        public static ITranslatable PersonalVpnServer_Stop => new Translatable { Key = "PersonalVpnServer_Stop", DisplayName = "Stop" };
        public static ITranslatable PersonalVpnServer_ClientHintTitle => new Translatable { Key = "PersonalVpnServer_ClientHintTitle", DisplayName = "Connect your device (IKEv2)" };
        public static ITranslatable PersonalVpnServer_Copy => new Translatable { Key = "PersonalVpnServer_Copy", DisplayName = "Copy" };
        public static ITranslatable PersonalVpnServer_HintCopied => new Translatable { Key = "PersonalVpnServer_HintCopied", DisplayName = "Copied to clipboard" };
        public static ITranslatable PersonalVpnServer_ConfigTitle => new Translatable { Key = "PersonalVpnServer_ConfigTitle", DisplayName = "Server configuration" };
        /// <summary>
        /// Label for the port field. Its range message is PersonalVpnServer_BadPort, a single key
        /// because this pane has only one port.
        /// </summary>
        public static ITranslatable PersonalVpnServer_ListenPort => new Translatable { Key = "PersonalVpnServer_ListenPort", DisplayName = "Listen port" };
        public static ITranslatable PersonalVpnServer_Psk => new Translatable { Key = "PersonalVpnServer_Psk", DisplayName = "Pre-shared key" };
        public static ITranslatable PersonalVpnServer_PublicAddr => new Translatable { Key = "PersonalVpnServer_PublicAddr", DisplayName = "Public address" };
        /// <summary>
        /// Formatted with 3, this becomes "3 peers". The count is inserted exactly where {0} sits,
        /// and a translation may move {0} to suit its word order.
        /// </summary>
        public static ITranslatable PersonalVpnServer_PeerCount => new Translatable { Key = "PersonalVpnServer_PeerCount", DisplayName = "{0} peers" };
        public static ITranslatable PersonalVpnServer_Starting => new Translatable { Key = "PersonalVpnServer_Starting", DisplayName = "Starting..." };
        /// <summary>
        /// Prompt for an empty key field, kept separate from the port-range message so each field
        /// gets its own text.
        /// </summary>
        public static ITranslatable PersonalVpnServer_PskFirst => new Translatable { Key = "PersonalVpnServer_PskFirst", DisplayName = "Enter a pre-shared key first" };
        public static ITranslatable PersonalVpnServer_BadPort => new Translatable { Key = "PersonalVpnServer_BadPort", DisplayName = "Port must be 1-65535" };
        /// <summary>
        /// Same rc={0} slot as the tunnel's failure text but with different advice. With 10048 it
        /// reads "Failed to start (rc=10048) - check the port is free and try again".
        /// </summary>
        public static ITranslatable PersonalVpnServer_StartFailed => new Translatable { Key = "PersonalVpnServer_StartFailed", DisplayName = "Failed to start (rc={0}) - check the port is free and try again" };
        public static ITranslatable PersonalVpnServer_HowItWorks => new Translatable { Key = "PersonalVpnServer_HowItWorks", DisplayName = "How it works" };
        /// <summary>
        /// One key covers the full multi-sentence explanation, so a translation replaces the
        /// paragraph as a unit.
        /// </summary>
        public static ITranslatable PersonalVpnServer_HowItWorksBody => new Translatable { Key = "PersonalVpnServer_HowItWorksBody", DisplayName = "This app runs a pure-C IKEv2 VPN server on your PC. Pick a listen port and a pre-shared key, then Start. On your phone or laptop, open the built-in VPN settings, choose IKEv2, enter your public address and the same key. Your device connects securely to your home network. No third-party app or driver required." };

        // ── DRAM File Vault ──
        public static ITranslatable DRAMFileVault_HeroSubtitle => new Translatable { Key = "DRAMFileVault_HeroSubtitle", DisplayName = "Files live in DRAM only — never written to disk. Securely erased the moment you remove them or close the app." };
        /// <summary>
        /// Start Vault, Add Files and Wipe All are separate keys, each for its own action label.
        /// </summary>
        public static ITranslatable DRAMFileVault_StartVault => new Translatable { Key = "DRAMFileVault_StartVault", DisplayName = "Start Vault" };
        public static ITranslatable DRAMFileVault_AddFiles => new Translatable { Key = "DRAMFileVault_AddFiles", DisplayName = "Add Files" };
        public static ITranslatable DRAMFileVault_WipeAll => new Translatable { Key = "DRAMFileVault_WipeAll", DisplayName = "Wipe All" };
        public static ITranslatable DRAMFileVault_RamDrive => new Translatable { Key = "DRAMFileVault_RamDrive", DisplayName = "RAM Drive" };
        /// <summary>
        /// The text opens with an em dash, so it reads as a continuation when placed after the RAM
        /// Drive label: "RAM Drive — real drive letter, RAM speed, vanishes on unmount".
        /// </summary>
        public static ITranslatable DRAMFileVault_RamDriveTag => new Translatable { Key = "DRAMFileVault_RamDriveTag", DisplayName = "— real drive letter, RAM speed, vanishes on unmount" };
        public static ITranslatable DRAMFileVault_MountAsDrive => new Translatable { Key = "DRAMFileVault_MountAsDrive", DisplayName = "Mount as Drive" };
        /// <summary>
        /// Mount as Drive and Unmount &amp; Wipe are separate keys. The ampersand is literal text
        /// here, with no escaping in the string.
        /// </summary>
        public static ITranslatable DRAMFileVault_UnmountWipe => new Translatable { Key = "DRAMFileVault_UnmountWipe", DisplayName = "Unmount & Wipe" };
        public static ITranslatable DRAMFileVault_ExportTooltip => new Translatable { Key = "DRAMFileVault_ExportTooltip", DisplayName = "Export to disk" };
        public static ITranslatable DRAMFileVault_RemoveTooltip => new Translatable { Key = "DRAMFileVault_RemoveTooltip", DisplayName = "Securely remove" };
        public static ITranslatable DRAMFileVault_DropHint => new Translatable { Key = "DRAMFileVault_DropHint", DisplayName = "Drag files here — they will live in DRAM only" };
        public static ITranslatable DRAMFileVault_Footer => new Translatable { Key = "DRAMFileVault_Footer", DisplayName = "Privacy by physics: DRAM contents vanish on power-off. Nothing is written to disk unless you export." };
        public static ITranslatable DRAMFileVault_VaultNotStarted => new Translatable { Key = "DRAMFileVault_VaultNotStarted", DisplayName = "Vault not started" };
        /// <summary>
        /// This is a separate state from DRAMFileVault_VaultNotStarted above: one concerns the
        /// drive mount, the other the vault itself.
        /// </summary>
        public static ITranslatable DRAMFileVault_NotMounted => new Translatable { Key = "DRAMFileVault_NotMounted", DisplayName = "Not mounted" };
        public static ITranslatable DRAMFileVault_VaultRunning => new Translatable { Key = "DRAMFileVault_VaultRunning", DisplayName = "Vault running — files stay in DRAM only" };
        /// <summary>
        /// VaultStartFailed and DRAMFileVault_StartFailed both take one {0} argument but differ in
        /// wording and key, so the caller chooses the one that fits the failing step.
        /// </summary>
        public static ITranslatable DRAMFileVault_VaultStartFailed => new Translatable { Key = "DRAMFileVault_VaultStartFailed", DisplayName = "Vault start failed: {0}" };
        public static ITranslatable DRAMFileVault_VaultDestroyed => new Translatable { Key = "DRAMFileVault_VaultDestroyed", DisplayName = "Vault destroyed — all data securely wiped" };
        /// <summary>
        /// {0} precedes "RAM drive". With the argument 512 MB it reads "Mounting 512 MB RAM
        /// drive…", which ends in a single ellipsis character rather than three dots.
        /// </summary>
        public static ITranslatable DRAMFileVault_Mounting => new Translatable { Key = "DRAMFileVault_Mounting", DisplayName = "Mounting {0} RAM drive…" };
        public static ITranslatable DRAMFileVault_StartFailed => new Translatable { Key = "DRAMFileVault_StartFailed", DisplayName = "Start failed: {0}" };
        /// <summary>
        /// The text appends "(admin rights required)" after whatever {0} holds. With "access
        /// denied" it reads "Mount failed: access denied (admin rights required)".
        /// </summary>
        public static ITranslatable DRAMFileVault_MountFailed => new Translatable { Key = "DRAMFileVault_MountFailed", DisplayName = "Mount failed: {0} (admin rights required)" };
        /// <summary>
        /// {0} is followed directly by a colon, so a bare letter becomes a drive name. With R and
        /// 512 MB it reads "Mounted as R: — 512 MB NTFS RAM drive".
        /// </summary>
        public static ITranslatable DRAMFileVault_MountedAs => new Translatable { Key = "DRAMFileVault_MountedAs", DisplayName = "Mounted as {0}: — {1} NTFS RAM drive" };
        public static ITranslatable DRAMFileVault_Unmounting => new Translatable { Key = "DRAMFileVault_Unmounting", DisplayName = "Unmounting + secure wiping…" };
        /// <summary>
        /// This shares its opening words with DRAMFileVault_NotMounted but is a separate key, so
        /// the two can be translated differently.
        /// </summary>
        public static ITranslatable DRAMFileVault_UnmountedWiped => new Translatable { Key = "DRAMFileVault_UnmountedWiped", DisplayName = "Not mounted — contents securely wiped" };
        /// <summary>
        /// There are four slots, filled in argument order. With 1 GB, 4 GB, 20 MB and 5 MB it reads
        /// "1 GB / 4 GB allocated • read 20 MB • written 5 MB". A translation may reorder the
        /// slots, because indexes rather than positions pick the arguments.
        /// </summary>
        public static ITranslatable DRAMFileVault_DriveStats => new Translatable { Key = "DRAMFileVault_DriveStats", DisplayName = "{0} / {1} allocated • read {2} • written {3}" };
        public static ITranslatable DRAMFileVault_AddFailed => new Translatable { Key = "DRAMFileVault_AddFailed", DisplayName = "Add failed: {0}" };
        public static ITranslatable DRAMFileVault_ExportedTo => new Translatable { Key = "DRAMFileVault_ExportedTo", DisplayName = "Exported to {0}" };
        public static ITranslatable DRAMFileVault_ExportFailed => new Translatable { Key = "DRAMFileVault_ExportFailed", DisplayName = "Export failed: {0}" };
        public static ITranslatable DRAMFileVault_RemoveFailed => new Translatable { Key = "DRAMFileVault_RemoveFailed", DisplayName = "Remove failed: {0}" };
        /// <summary>
        /// "file(s)" avoids choosing a plural form. With 2 it reads "Securely wiped 2 file(s) from
        /// DRAM".
        /// </summary>
        public static ITranslatable DRAMFileVault_WipedFiles => new Translatable { Key = "DRAMFileVault_WipedFiles", DisplayName = "Securely wiped {0} file(s) from DRAM" };
        /// <summary>
        /// Three slots: with 40 MB, 1 GB and 7 it reads "40 MB / 1 GB used — 7 file(s)".
        /// </summary>
        public static ITranslatable DRAMFileVault_CapacityText => new Translatable { Key = "DRAMFileVault_CapacityText", DisplayName = "{0} / {1} used — {2} file(s)" };

        // ── Desktop OTP Authenticator ──
        public static ITranslatable DesktopOTPAuthenticator_AddAccount => new Translatable { Key = "DesktopOTPAuthenticator_AddAccount", DisplayName = "Add Account" };
        public static ITranslatable DesktopOTPAuthenticator_Add => new Translatable { Key = "DesktopOTPAuthenticator_Add", DisplayName = "Add" };
        /// <summary>
        /// Add and Cancel are plain dialog button labels. This Cancel key is separate from any
        /// other pane's cancel text.
        /// </summary>
        public static ITranslatable DesktopOTPAuthenticator_Cancel => new Translatable { Key = "DesktopOTPAuthenticator_Cancel", DisplayName = "Cancel" };
        public static ITranslatable DesktopOTPAuthenticator_UriOptional => new Translatable { Key = "DesktopOTPAuthenticator_UriOptional", DisplayName = "otpauth:// URI (optional)" };
        /// <summary>
        /// The text opens and closes with em dashes so it reads as a divider between the URI field
        /// and the manual fields.
        /// </summary>
        public static ITranslatable DesktopOTPAuthenticator_OrEnterManually => new Translatable { Key = "DesktopOTPAuthenticator_OrEnterManually", DisplayName = "— or enter manually —" };
        public static ITranslatable DesktopOTPAuthenticator_ServiceIssuer => new Translatable { Key = "DesktopOTPAuthenticator_ServiceIssuer", DisplayName = "Service / Issuer" };
        public static ITranslatable DesktopOTPAuthenticator_Account => new Translatable { Key = "DesktopOTPAuthenticator_Account", DisplayName = "Account" };
        /// <summary>
        /// Label text only. It states the expected Base32 encoding but does not enforce it.
        /// </summary>
        public static ITranslatable DesktopOTPAuthenticator_SecretKey => new Translatable { Key = "DesktopOTPAuthenticator_SecretKey", DisplayName = "Secret Key (Base32)" };
        public static ITranslatable DesktopOTPAuthenticator_Advanced => new Translatable { Key = "DesktopOTPAuthenticator_Advanced", DisplayName = "Advanced" };
        /// <summary>
        /// Digits, Period (seconds) and Algorithm are field labels under the Advanced heading, each
        /// with its own key.
        /// </summary>
        public static ITranslatable DesktopOTPAuthenticator_Digits => new Translatable { Key = "DesktopOTPAuthenticator_Digits", DisplayName = "Digits" };
        public static ITranslatable DesktopOTPAuthenticator_PeriodSeconds => new Translatable { Key = "DesktopOTPAuthenticator_PeriodSeconds", DisplayName = "Period (seconds)" };
        public static ITranslatable DesktopOTPAuthenticator_Algorithm => new Translatable { Key = "DesktopOTPAuthenticator_Algorithm", DisplayName = "Algorithm" };
        public static ITranslatable DesktopOTPAuthenticator_NoAccounts => new Translatable { Key = "DesktopOTPAuthenticator_NoAccounts", DisplayName = "No accounts" };
        /// <summary>
        /// {0} is the account count. With 4 it reads "4 account(s) • codes refresh automatically".
        /// </summary>
        public static ITranslatable DesktopOTPAuthenticator_AccountsStatus => new Translatable { Key = "DesktopOTPAuthenticator_AccountsStatus", DisplayName = "{0} account(s) • codes refresh automatically" };
        public static ITranslatable DesktopOTPAuthenticator_Copied => new Translatable { Key = "DesktopOTPAuthenticator_Copied", DisplayName = "Copied!" };
        public static ITranslatable DesktopOTPAuthenticator_Imported => new Translatable { Key = "DesktopOTPAuthenticator_Imported", DisplayName = "Imported {0} account(s)" };
        /// <summary>
        /// The leading comma and space let this text follow DesktopOTPAuthenticator_Imported
        /// directly. Imported with 5 and this with 2 give "Imported 5 account(s), 2 skipped".
        /// </summary>
        public static ITranslatable DesktopOTPAuthenticator_ImportedSkipped => new Translatable { Key = "DesktopOTPAuthenticator_ImportedSkipped", DisplayName = ", {0} skipped" };
        public static ITranslatable DesktopOTPAuthenticator_ImportFailed => new Translatable { Key = "DesktopOTPAuthenticator_ImportFailed", DisplayName = "Import failed: {0}" };
        public static ITranslatable DesktopOTPAuthenticator_NothingToExport => new Translatable { Key = "DesktopOTPAuthenticator_NothingToExport", DisplayName = "Nothing to export" };
        /// <summary>
        /// Two slots: the count, then the destination. With 3 and codes.txt it reads "Exported 3
        /// account(s) to codes.txt".
        /// </summary>
        public static ITranslatable DesktopOTPAuthenticator_Exported => new Translatable { Key = "DesktopOTPAuthenticator_Exported", DisplayName = "Exported {0} account(s) to {1}" };
        public static ITranslatable DesktopOTPAuthenticator_ExportFailed => new Translatable { Key = "DesktopOTPAuthenticator_ExportFailed", DisplayName = "Export failed: {0}" };
        public static ITranslatable DesktopOTPAuthenticator_SearchAccounts => new Translatable { Key = "DesktopOTPAuthenticator_SearchAccounts", DisplayName = "Search accounts..." };
        /// <summary>
        /// Text for the empty list, kept apart from DesktopOTPAuthenticator_NoAccounts above so
        /// each can be worded differently.
        /// </summary>
        public static ITranslatable DesktopOTPAuthenticator_AddFirstAccount => new Translatable { Key = "DesktopOTPAuthenticator_AddFirstAccount", DisplayName = "Add your first 2FA account" };

        // ── Speed Download Manager ──
        public static ITranslatable SpeedDM_PleaseEnterUrl => new Translatable { Key = "SpeedDM_PleaseEnterUrl", DisplayName = "Please enter a URL to download" };
        /// <summary>
        /// The scheme list here repeats the one in SpeedDM_EnterUrl. Both are fixed text, so
        /// editing the list in one leaves the other unchanged.
        /// </summary>
        public static ITranslatable SpeedDM_InvalidUrl => new Translatable { Key = "SpeedDM_InvalidUrl", DisplayName = "Invalid URL - enter an http, https, ftp or magnet link" };
        /// <summary>
        /// Message for a URL that is already in progress; it takes no placeholder, so the URL is
        /// not echoed.
        /// </summary>
        public static ITranslatable SpeedDM_AlreadyDownloading => new Translatable { Key = "SpeedDM_AlreadyDownloading", DisplayName = "This URL is already downloading" };
        public static ITranslatable SpeedDM_StartingDownload => new Translatable { Key = "SpeedDM_StartingDownload", DisplayName = "Starting download: {0}" };
        public static ITranslatable SpeedDM_DownloadComplete => new Translatable { Key = "SpeedDM_DownloadComplete", DisplayName = "Download complete: {0}" };
        /// <summary>
        /// Two slots in order. With "file.zip" and "timeout" it reads "Download failed: file.zip -
        /// timeout".
        /// </summary>
        public static ITranslatable SpeedDM_DownloadFailed => new Translatable { Key = "SpeedDM_DownloadFailed", DisplayName = "Download failed: {0} - {1}" };
        public static ITranslatable SpeedDM_DownloadCanceled => new Translatable { Key = "SpeedDM_DownloadCanceled", DisplayName = "Download canceled: {0}" };
        /// <summary>
        /// Paused and Resumed each take one {0}. With file.zip they read "Paused: file.zip" and
        /// "Resumed: file.zip".
        /// </summary>
        public static ITranslatable SpeedDM_Paused => new Translatable { Key = "SpeedDM_Paused", DisplayName = "Paused: {0}" };
        public static ITranslatable SpeedDM_Resumed => new Translatable { Key = "SpeedDM_Resumed", DisplayName = "Resumed: {0}" };
        public static ITranslatable SpeedDM_EnterUrl => new Translatable { Key = "SpeedDM_EnterUrl", DisplayName = "Enter URL to download (http, https, ftp, magnet)" };
        public static ITranslatable SpeedDM_Download => new Translatable { Key = "SpeedDM_Download", DisplayName = "Download" };
        public static ITranslatable SpeedDM_Paste => new Translatable { Key = "SpeedDM_Paste", DisplayName = "Paste" };
        /// <summary>
        /// Paste and Paste URL are separate keys, so a short button label and a longer one can be
        /// translated independently.
        /// </summary>
        public static ITranslatable SpeedDM_PasteUrl => new Translatable { Key = "SpeedDM_PasteUrl", DisplayName = "Paste URL" };
        public static ITranslatable SpeedDM_OpenTorrent => new Translatable { Key = "SpeedDM_OpenTorrent", DisplayName = "Open a .torrent file" };
        /// <summary>
        /// Torrent and "Open a .torrent file" are separate keys. The lowercase .torrent is literal
        /// text inside the longer string.
        /// </summary>
        public static ITranslatable SpeedDM_Torrent => new Translatable { Key = "SpeedDM_Torrent", DisplayName = "Torrent" };
    }
}
