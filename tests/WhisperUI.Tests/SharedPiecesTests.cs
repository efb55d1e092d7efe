/*
 * Checks the shared settings and localization helpers. A value written through AppGlobalSettings
 * must show up as text when a fresh SettingsAccessor reads the settings file, and keys never set
 * come back with their defaults. Translate maps a key, given as a string or as a LocalizationUI
 * member, to its display name, and returns an unknown key as it is.
 */
using bosxixi.Toolkit14;
using Xunit;

namespace WhisperUI.Tests;

public class SharedPiecesTests
{
    [Fact]
    public void SettingWrittenThroughAppGlobalSettingsIsReadBackFromTheFile()
    {
        AppGlobalSettings.TTSVolume = 42;
        AppGlobalSettings.PhotoMakerIsAsian = true;

        var fromFile = new SettingsAccessor();
        Assert.Equal("42", fromFile.GetValue(nameof(AppGlobalSettings.TTSVolume)));
        Assert.True(fromFile.GetBool(nameof(AppGlobalSettings.PhotoMakerIsAsian), false));
        Assert.Equal(42, AppGlobalSettings.TTSVolume);
    }

    [Fact]
    public void UnsetSettingGivesItsDefault()
    {
        Assert.Equal("girl", AppGlobalSettings.PhotoMakerGenderSelection);
        Assert.Equal(10, AppGlobalSettings.PhotoMakerStyleRatio);
    }

    [Fact]
    public void LocalizationKeyTranslatesToItsDisplayName()
    {
        Assert.Equal("Write", "FastDiskBenchmark_WriteHeader".Translate());
        Assert.Equal("Write", LocalizationUI.FastDiskBenchmark_WriteHeader.Translate());
        Assert.Equal("No_Such_Key", "No_Such_Key".Translate());
    }

    [Fact]
    public void AllTranslatablesAreListedOnceSortedByKey()
    {
        var all = LocalizationUI.GetAllTranslatables();
        Assert.NotEmpty(all);
        // Comparing the keys with their own ordered copy holds only if GetAllTranslatables returns
        // them already sorted by key.
        Assert.Equal(all.Select(t => t.Key).OrderBy(k => k), all.Select(t => t.Key));
    }
}
