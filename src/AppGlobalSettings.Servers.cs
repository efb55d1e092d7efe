namespace WhisperUI;

public static partial class AppGlobalSettings
{
    /// <summary>The resolver the DNS lookup tool asks while the personal DNS server is stopped.</summary>
    public static string DnsLookupFallbackServer
    {
        get => CurrentSettingsAccessor.GetValue(nameof(DnsLookupFallbackServer)).IfEmptyUse("8.8.8.8");
        set => CurrentSettingsAccessor.SetValue(nameof(DnsLookupFallbackServer), value);
    }

    /// <summary>The port that resolver answers on.</summary>
    public static string DnsLookupFallbackPort
    {
        get => CurrentSettingsAccessor.GetValue(nameof(DnsLookupFallbackPort)).IfEmptyUse("53");
        set => CurrentSettingsAccessor.SetValue(nameof(DnsLookupFallbackPort), value);
    }

    /// <summary>The personal mail server's SMTP port when none was saved.</summary>
    public static string PersonalMailServerDefaultSmtpPort
    {
        get => CurrentSettingsAccessor.GetValue(nameof(PersonalMailServerDefaultSmtpPort)).IfEmptyUse("587");
        set => CurrentSettingsAccessor.SetValue(nameof(PersonalMailServerDefaultSmtpPort), value);
    }

    /// <summary>The personal mail server's IMAP port when none was saved.</summary>
    public static string PersonalMailServerDefaultImapPort
    {
        get => CurrentSettingsAccessor.GetValue(nameof(PersonalMailServerDefaultImapPort)).IfEmptyUse("993");
        set => CurrentSettingsAccessor.SetValue(nameof(PersonalMailServerDefaultImapPort), value);
    }

    /// <summary>The personal VPN server's IKE port when none was saved.</summary>
    public static string PersonalVpnServerDefaultListenPort
    {
        get => CurrentSettingsAccessor.GetValue(nameof(PersonalVpnServerDefaultListenPort)).IfEmptyUse("500");
        set => CurrentSettingsAccessor.SetValue(nameof(PersonalVpnServerDefaultListenPort), value);
    }
}
