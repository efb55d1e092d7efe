using System.Diagnostics;
using bosxixi.Toolkit14;
using Microsoft.AspNetCore.Builder;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using WhisperUI.Services;
using Xunit;

namespace WhisperUI.Tests;

/// <summary>Starts the service stand-ins and points the image, video and blob store settings at them.</summary>
public sealed class AIServicesFixture : IAsyncLifetime
{
    /// <summary>
    /// Null until InitializeAsync runs; DisposeAsync dereferences it with "!", so it relies on
    /// xUnit calling InitializeAsync first.
    /// </summary>
    WebApplication? app;

    public async Task InitializeAsync()
    {
        app = await ServiceStandIns.StandInServer.StartAsync();
        // One server answers for all five services, so each URL setting gets the same base
        // address.
        var url = ServiceStandIns.StandInServer.Address(app);
        AppGlobalSettings.AIImageServiceUrl = url;
        AppGlobalSettings.PhotoOpsServiceUrl = url;
        AppGlobalSettings.AIVideoServiceUrl = url;
        AppGlobalSettings.GCPGlobalCacheUrl = url;
        AppGlobalSettings.ChatbotServiceUrl = url;
    }

    public async Task DisposeAsync() => await app!.StopAsync();
}

/// <summary>
/// Classes marked [Collection("AI services")] share one fixture instance, and xUnit runs the
/// classes of one collection one after another, so the static settings one test changes cannot be
/// changed by another test at the same time.
/// </summary>
[CollectionDefinition("AI services")]
public class AIServicesCollection : ICollectionFixture<AIServicesFixture> { }

static class TestImages
{
    public static string Write(string name, int width, int height, Rgba32 color)
    {
        // ImageSharp picks the encoder from the extension of name, so "reference.png" is saved as
        // PNG.
        var path = Path.Combine(TestPhotos.NewFolder(), name);
        using var image = new Image<Rgba32>(width, height, color);
        image.Save(path);
        return path;
    }

    public static Image<Rgba32> Load(byte[] bytes) => SixLabors.ImageSharp.Image.Load<Rgba32>(bytes);
}

/// <summary>Reads the bytes of the last generated image, which the view model keeps for save and copy.</summary>
class TinyBananaProbe(ICustomEvent customEvent) : AITinyBananaPageViewModel(customEvent)
{
    /// <summary>
    /// Stays null when generation fails, which ServiceErrorIsShownInTheStatus checks.
    /// </summary>
    public byte[]? ImageBytes => _generatedImageBytes;
}

class PhotoGeneratorProbe(ICustomEvent customEvent, IChatbotService chatbot) : AIPhotoGeneratorPageViewModel(customEvent, chatbot)
{
    public byte[]? ImageBytes => _generatedImageBytes;
}

[Collection("AI services")]
public class AITinyBananaTests
{
    [Fact]
    public void PromptAndReferenceImageMakeOnePicture()
    {
        var vm = new TinyBananaProbe(new CustomEvent()) { GetXamlRootCallback = () => null! };
        vm.InputImagePath = TestImages.Write("reference.png", 32, 32, new Rgba32(0, 0, 255));
        vm.PromptText = "red sunset over the sea";

        vm.GenerateCommand.Execute(null);
        // Execute starts the generation and returns before it ends, so the test polls IsBusy until
        // the work finishes.
        TestPhotos.WaitFor(() => !vm.IsBusy);

        Assert.DoesNotContain("Error", vm.StatusText);
        using var image = TestImages.Load(vm.ImageBytes!);
        Assert.Equal(image.Width, image.Height);
        // The gradient starts with the prompt's first colour word, blended with the blue reference.
        var corner = image[0, 0];
        Assert.True(corner.R > 60 && corner.B > 120 && corner.G < 20, corner.ToString());
    }

    [Fact]
    public void ServiceErrorIsShownInTheStatus()
    {
        var vm = new TinyBananaProbe(new CustomEvent()) { GetXamlRootCallback = () => null! };
        var saved = AppGlobalSettings.AIImageServiceUrl;
        // The extra path makes the request reach no route, so the server answers 404, which the
        // status shows as NotFound; the finally block restores the URL so later tests in the
        // collection reach the service again.
        AppGlobalSettings.AIImageServiceUrl = saved + "/no-such-service";
        try
        {
            vm.PromptText = "a cat";
            vm.GenerateCommand.Execute(null);
            TestPhotos.WaitFor(() => !vm.IsBusy);
        }
        finally
        {
            AppGlobalSettings.AIImageServiceUrl = saved;
        }

        Assert.StartsWith("Error: API returned NotFound", vm.StatusText);
        Assert.Null(vm.ImageBytes);
    }
}

[Collection("AI services")]
public class AIPhotoGeneratorTests
{
    [Fact]
    public void AspectQualityAndStyleShapeThePictureWhichJoinsTheHistory()
    {
        var vm = new PhotoGeneratorProbe(new CustomEvent(), new ChatbotService()) { GetXamlRootCallback = () => null! };
        vm.PromptText = "yellow green meadow";
        vm.IsAspectRatio16x9 = true;
        vm.Quality = 0;
        vm.SelectStylePreset("pixelart");

        vm.GenerateCommand.Execute(null);
        // The picture joins the history once it is decoded for display, after the request ends.
        TestPhotos.WaitFor(() => !vm.IsBusy && vm.ImageHistory.Count > 0);

        using var image = TestImages.Load(vm.ImageBytes!);
        // With 16:9 and quality 0 the expected size is 256×144, since 256 / 16 × 9 = 144.
        Assert.Equal((256, 144), (image.Width, image.Height));
        // Pixel art: 8×8 blocks of one colour.
        Assert.Equal(image[0, 0], image[7, 7]);
        var item = Assert.Single(vm.ImageHistory);
        // Same, not Equal: the history item holds the very array the view model keeps, not a copy.
        Assert.Same(vm.ImageBytes, item.ImageBytes);
        Assert.Equal("yellow green meadow", item.Prompt);
    }

    [Fact]
    public void EnhancedPromptReplacesThePrompt()
    {
        var vm = new AIPhotoGeneratorPageViewModel(new CustomEvent(), new ChatbotService());
        // Expected result "A cat on the mat": runs of spaces collapse, the repeated "cat" is
        // dropped and the first letter is capitalised.
        vm.PromptText = "  a cat cat  on the   mat ";

        vm.EnhancePromptCommand.Execute(null);
        TestPhotos.WaitFor(() => !vm.IsEnhancing);

        Assert.Equal("A cat on the mat", vm.PromptText);
    }

    [Fact]
    public void OneStyleAtATimeAndSelectingItAgainClearsIt()
    {
        var vm = new AIPhotoGeneratorPageViewModel(new CustomEvent(), new ChatbotService());

        vm.SelectStylePreset("anime");
        vm.SelectStylePreset("sketch");
        Assert.Equal("sketch", vm.SelectedStyleKey);
        // Both preset rows are searched, so choosing "sketch" after "anime" must leave exactly one
        // preset selected across the two.
        Assert.Equal(["sketch"], vm.StylePresets.Concat(vm.StylePresetsRow2).Where(p => p.IsSelected).Select(p => p.Key));

        // Choosing the selected key again clears the selection instead of keeping it.
        vm.SelectStylePreset("sketch");
        Assert.Null(vm.SelectedStyleKey);
        Assert.DoesNotContain(vm.StylePresets.Concat(vm.StylePresetsRow2), p => p.IsSelected);
    }
}

[Collection("AI services")]
public class AIPhotoOpsTests
{
    [Fact]
    public void PromptedEditIsAppliedToTheInputImage()
    {
        var vm = new AIPhotoOpsPageViewModel(new CustomEvent(), new AIPhotoOpsService(new CustomEvent()));
        // A 40×20 input: after a 90-degree rotation the output must be 20×40, and (10, 20) is its
        // centre pixel, where grayscale means R, G and B are equal.
        vm.AddInputImages([TestImages.Write("photo.png", 40, 20, new Rgba32(200, 80, 40))]);
        vm.UserPrompt = "make it grayscale and rotate it 90 degrees";

        vm.ProcessCommand.Execute(null);
        TestPhotos.WaitFor(() => !vm.IsBusy);

        Assert.True(vm.HasOutputImage, vm.StatusText);
        using var image = TestImages.Load(vm.CurrentOutputFile!.Bytes);
        Assert.Equal((20, 40), (image.Width, image.Height));
        var pixel = image[10, 20];
        Assert.True(pixel.R == pixel.G && pixel.G == pixel.B, pixel.ToString());
    }

    /// <summary>
    /// Calls the service directly, without a view model, writing one 16×16 input per colour, named
    /// in0.png, in1.png and so on.
    /// </summary>
    static async Task<PhotoOpsResult> ProcessAsync(string prompt, params Rgba32[] colors)
    {
        var paths = colors.Select((c, i) => TestImages.Write($"in{i}.png", 16, 16, c)).ToList();
        return await new AIPhotoOpsService(new CustomEvent()).ProcessImagesAsync(paths, prompt);
    }

    [Fact]
    public async Task SeveralOutputsComeAsJsonFiles()
    {
        var result = await ProcessAsync("invert", new Rgba32(255, 0, 0), new Rgba32(0, 255, 0));

        Assert.True(result.Success, result.Message);
        Assert.Equal("Processed 2 output file(s)", result.Message);
        // Inverting gives 255 minus each channel, so red (255, 0, 0) becomes (0, 255, 255); the
        // second output is read from its FilePath to check the file written to disk as well as the
        // bytes in memory.
        Assert.Equal(new Rgba32(0, 255, 255), TestImages.Load(result.OutputFiles[0].Bytes)[0, 0]);
        Assert.Equal(new Rgba32(255, 0, 255), TestImages.Load(File.ReadAllBytes(result.OutputFiles[1].FilePath))[0, 0]);
    }

    [Fact]
    public async Task ZipOutputIsExtracted()
    {
        // The word "zip" in the prompt makes the server answer with a zip; blue (0, 0, 255)
        // inverted is (255, 255, 0) in edited_2.png.
        var result = await ProcessAsync("invert and send a zip", new Rgba32(255, 0, 0), new Rgba32(0, 0, 255));

        Assert.True(result.Success, result.Message);
        Assert.Equal("Extracted 2 file(s) from zip", result.Message);
        Assert.Equal(["edited_1.png", "edited_2.png"], result.OutputFiles.Select(f => f.FileName));
        Assert.Equal(new Rgba32(255, 255, 0), TestImages.Load(result.OutputFiles[1].Bytes)[0, 0]);
    }

    [Fact]
    public async Task SingleImageOutputKeepsTheSuggestedName()
    {
        var result = await ProcessAsync("flip it", new Rgba32(10, 20, 30));

        Assert.True(result.Success, result.Message);
        Assert.Equal("Image processed successfully", result.Message);
        var file = Assert.Single(result.OutputFiles);
        Assert.Equal("edited_1.png", file.FileName);
        Assert.Equal("image/png", file.ContentType);
    }

    [Fact]
    public async Task ErrorStatusGivesAFailedResultWithTheServiceMessage()
    {
        // The server cannot apply this prompt and answers 422, and its message must reach the
        // result after the status name.
        var result = await ProcessAsync("make it look like a dream", new Rgba32(10, 20, 30));

        Assert.False(result.Success);
        Assert.StartsWith("API error (UnprocessableEntity): The PhotoOps stand-in applies only", result.Message);
    }

    [Fact]
    public async Task MissingInputFileFailsBeforeAnyUpload()
    {
        // The path does not exist, so the service must fail with the path in its message.
        var result = await new AIPhotoOpsService(new CustomEvent()).ProcessImagesAsync(["/no/such/photo.png"], "invert");

        Assert.False(result.Success);
        Assert.Equal("Image file not found: /no/such/photo.png", result.Message);
    }
}

[Collection("AI services")]
public class AIVideoFrameRateEnhancherTests
{
    /// <summary>
    /// Prints only the requested entry of the first video stream, with no section wrappers or key
    /// names, so the trimmed output is the bare value, such as "30/1".
    /// </summary>
    static string Ffprobe(string path, string entry)
    {
        var start = new ProcessStartInfo("ffprobe", ["-v", "error", "-select_streams", "v:0", "-show_entries", entry, "-of", "default=nw=1:nk=1", path]) { RedirectStandardOutput = true };
        using var process = Process.Start(start)!;
        // Standard output is read to the end before WaitForExit, so a full pipe cannot block
        // ffprobe while the test waits on it.
        var output = process.StandardOutput.ReadToEnd().Trim();
        process.WaitForExit();
        return output;
    }

    [Fact]
    public void VideoComesBackAtTheChosenFrameRate()
    {
        var video = Path.Combine(TestPhotos.NewFolder(), "clip.mp4");
        // The lavfi test source makes a 64×48 clip of one second at 10 fps, which is 10 frames.
        using (var ffmpeg = Process.Start("ffmpeg", ["-v", "error", "-f", "lavfi", "-i", "testsrc=size=64x48:rate=10:duration=1", "-pix_fmt", "yuv420p", video]))
            ffmpeg.WaitForExit();
        // The output name holds a part the test cannot know, so the file is found by its write
        // time; the one-second margin covers timestamp granularity.
        var before = DateTime.Now;
        var vm = new AIVideoFrameRateEnhancherPageViewModel(new CustomEvent()) { GetXamlRootCallback = () => null! };
        vm.VideoPath = video;
        // The assertions below expect index 0 to be 30 fps.
        vm.SelectedFPSIndex = 0;

        vm.EnhanceCommand.Execute(null);
        TestPhotos.WaitFor(() => !vm.IsBusy);

        Assert.True(vm.HasEnhancedVideo, vm.StatusText);
        var enhanced = new DirectoryInfo(Path.GetTempPath()).GetFiles("aivideoframerate_*_enhanced.mp4")
            .Where(f => f.LastWriteTime >= before.AddSeconds(-1)).OrderBy(f => f.LastWriteTime).Last().FullName;
        Assert.Equal("30/1", Ffprobe(enhanced, "stream=r_frame_rate"));
        // The 10 frames of the one-second clip became more than twice as many.
        Assert.True(int.Parse(Ffprobe(enhanced, "stream=nb_frames")) > 20);
    }
}
