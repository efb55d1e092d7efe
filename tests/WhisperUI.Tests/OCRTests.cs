/*
 * Tests AIOCRPageViewModel against the shared AIToolsStandIn fixture. Each view model is built
 * after the fixture is put in use and the OCR languages URL points at it. Images are drawn with
 * ImageMagick's convert, and extraction runs through the command while IsBusy is polled.
 */
using bosxixi.Toolkit14;
using WhisperUI.Services;
using Xunit;

namespace WhisperUI.Tests;

[Collection(nameof(AIToolsStandIn))]
public class AIOCRTests(AIToolsStandIn standIn)
{
    AIOCRPageViewModel NewViewModel()
    {
        standIn.Use();
        AppGlobalSettings.OCRLanguagesServiceUrl = standIn.Url;
        return new AIOCRPageViewModel(IOC.Container.GetInstance<IOCRService>());
    }

    /// <summary>A PNG with the text in black on white, drawn by ImageMagick.</summary>
    static string ImageWithText(string text)
    {
        // On a 720x120 white canvas, 48 pt black text is drawn 20 px from the left with its
        // baseline 80 px down.
        var path = Path.Combine(AIToolsStandIn.NewFolder(), "scan.png");
        var convert = System.Diagnostics.Process.Start("/usr/bin/convert", new[] { "-size", "720x120", "xc:white", "-font", "DejaVu-Sans",
            "-pointsize", "48", "-fill", "black", "-annotate", "+20+80", text, path })!;
        convert.WaitForExit();
        Assert.Equal(0, convert.ExitCode);
        return path;
    }

    static void Extract(AIOCRPageViewModel vm)
    {
        vm.ExtractTextCommand.Execute(null);
        AIToolsStandIn.WaitFor(() => !vm.IsBusy);
    }

    [Fact]
    public async Task TextOfAnImageIsExtracted()
    {
        var vm = NewViewModel();
        await vm.LoadAsync();
        vm.SelectedLanguage = "en";
        vm.ImagePath = ImageWithText("Invoice 4711 paid");

        Extract(vm);

        Assert.Equal("Done", vm.StatusMessage);
        Assert.Equal("Invoice 4711 paid", vm.ResultText);
    }

    [Fact]
    public async Task LanguagesComeFromTheLanguageService()
    {
        var vm = NewViewModel();
        await vm.LoadAsync();
        Assert.Equal(new[] { "en", "de", "fr", "es", "it", "pt", "ru", "ja", "ko", "zh-Hans", "zh-Hant" }, vm.Languages);
    }

    [Fact]
    public void MissingImageFileIsReported()
    {
        var vm = NewViewModel();
        // The folder is new and empty, so the image can't exist. The error lands in StatusMessage
        // and ResultText stays empty.
        vm.ImagePath = Path.Combine(AIToolsStandIn.NewFolder(), "none.png");

        Extract(vm);

        Assert.StartsWith("Error: Image file not found:", vm.StatusMessage);
        Assert.Equal("", vm.ResultText);
    }
}
