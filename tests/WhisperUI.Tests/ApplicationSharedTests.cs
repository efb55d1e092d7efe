/*
 * Checks that ApplicationShared derives the app name and the user page group from the package
 * identity, which each test swaps into the static AppInfo.PackageFamilyName and puts back
 * afterwards.
 */
using bosxixi.Toolkit14;
using Xunit;

namespace WhisperUI.Tests;

public class ApplicationSharedTests
{
    static T WithIdentity<T>(string identity, Func<T> run)
    {
        // The identity is process-wide static state, so the prior value is kept and restored in
        // finally, even when run throws, so that later tests see their own identity.
        var before = AppInfo.PackageFamilyName;
        AppInfo.PackageFamilyName = identity;
        try { return run(); }
        finally { AppInfo.PackageFamilyName = before; }
    }

    [Fact]
    public void UpdateAppName_gives_the_name_of_the_identity()
    {
        Assert.Equal("AI Voice Clone", WithIdentity("com.dortarel.aivoiceclone", ApplicationShared.UpdateAppName));
        Assert.Equal("AI Voice Replicator", WithIdentity("AIVoiceReplicator", ApplicationShared.UpdateAppName));
    }

    [Fact]
    public async Task User_page_group_without_its_settings_file_is_an_empty_page()
    {
        var group = await WithIdentity("com.dortarel.aiocr", ApplicationShared.GetUserPageGroupAsync);
        Assert.NotNull(group);
        Assert.Null(group!.Items);
    }
}
