/*
 * Checks the face swap, blend, enhance, colorize and upscale page, the swap-shot page and the
 * background-removal page end to end. Each test draws PNGs whose shapes sit at known pixels and
 * hands them to a view model. It then runs the command and blocks until the page's busy signal
 * clears. Finally it reads back the written files and compares output paths, sizes and colours at
 * those pixels. Video input is made and read back with the ffmpeg command-line tool. The face
 * tests share the "Face engine" collection, so they never run alongside each other.
 */
using System.Diagnostics;
using Visibility = Microsoft.UI.Xaml.Visibility;
using SixLabors.ImageSharp;
using Image = SixLabors.ImageSharp.Image;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

namespace WhisperUI.Tests;

/// <summary>Face photos drawn for one test: a skin-toned oval on a plain background, the source one with a green mouth.</summary>
static class FacePhotos
{
    /// <summary>
    /// G exceeds R and B by 160, leaving IsGreen an 80-point margin for shifts from JPEG output,
    /// scaling or blending.
    /// </summary>
    public static readonly Rgba32 Green = new(40, 200, 40);

    public static string NewFolder()
    {
        // The "N" format gives 32 hex digits with no hyphens, so every call makes a new, empty
        // folder, and outputs written beside the inputs never meet files from another test.
        var dir = Path.Combine(Path.GetTempPath(), "face-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>200x200: skin oval (centre 100,100; radii 50x65) on blue with a green mouth at x 85..115, y 130..145.</summary>
    public static string Source(string dir, string name = "source.png")
        => Draw(dir, name, new Rgba32(30, 60, 200), new Rgba32(224, 172, 140), 50, 65, mouth: true);

    /// <summary>200x200: plain skin oval (centre 100,100; radii 40x52) on grey. Its mouth position, scaled from the source, is (100,130).</summary>
    public static string Target(string dir, string name = "target.png")
        => Draw(dir, name, new Rgba32(128, 128, 128), new Rgba32(200, 150, 120), 40, 52, mouth: false);

    /// <summary>
    /// Every pixel is tested for the oval by dividing its offset from (100,100) by the radii: with
    /// rx 50, x 150, y 100 gives ex 1 and ey 0, so 1 ≤ 1 and the pixel is skin.
    /// </summary>
    static string Draw(string dir, string name, Rgba32 background, Rgba32 skin, int rx, int ry, bool mouth)
    {
        var path = Path.Combine(dir, name);
        // The whole image starts as background; only pixels inside the oval or the mouth box are
        // painted over.
        using var image = new Image<Rgba32>(200, 200, background);
        for (int y = 0; y < 200; y++)
            for (int x = 0; x < 200; x++)
            {
                double ex = (x - 100) / (double)rx, ey = (y - 100) / (double)ry;
                if (ex * ex + ey * ey <= 1) image[x, y] = skin;
                // The mouth is painted after the skin so it wins where both apply. Its far corner
                // (115,145) gives 0.09 + 0.48 ≈ 0.57 in the source oval, so the whole mouth lies
                // inside the face.
                if (mouth && x >= 85 && x <= 115 && y >= 130 && y <= 145) image[x, y] = Green;
            }
        // ImageSharp chooses the encoder from the extension, so the default names give PNG files.
        image.Save(path);
        return path;
    }

    public static Rgba32 Pixel(string path, int x, int y)
    {
        // The image is loaded and disposed for each call; the Rgba32 returned is a struct copied
        // out before disposal.
        using var image = Image.Load<Rgba32>(path);
        return image[x, y];
    }

    /// <summary>
    /// Both red and blue must trail green by more than 80: Green (40,200,40) passes, while grey 128
    /// and the skin tones, whose green is below their red, fail.
    /// </summary>
    public static bool IsGreen(Rgba32 p) => p.G > p.R + 80 && p.G > p.B + 80;

    /// <summary>
    /// Returns only once busy() reports false, so the assertions that follow see the command's
    /// finished state.
    /// </summary>
    public static void Run(System.Windows.Input.ICommand command, Func<bool> busy)
    {
        command.Execute(null);
        TestPhotos.WaitFor(() => !busy());
    }

    public static async Task<string> Ffmpeg(params string[] args)
    {
        // Only standard error is redirected, because ffmpeg writes its stream report there and
        // callers inspect it.
        var psi = new ProcessStartInfo("ffmpeg") { RedirectStandardError = true, UseShellExecute = false };
        foreach (var a in args) psi.ArgumentList.Add(a);
        using var p = Process.Start(psi)!;
        // Standard error is read to the end before waiting for exit, so a full pipe cannot stall
        // ffmpeg.
        var err = await p.StandardError.ReadToEndAsync();
        await p.WaitForExitAsync();
        // A non-zero exit fails the test, with ffmpeg's own error text as the message.
        Assert.True(p.ExitCode == 0, err);
        return err;
    }
}

/// <summary>The face engine keeps its last error in one place: its tests run one at a time.</summary>
[CollectionDefinition("Face engine")]
public class FaceEngineCollection { }

[Collection("Face engine")]
public class AIFaceBlendTests
{
    /// <summary>
    /// The page counts as busy while its progress indicator is visible.
    /// </summary>
    static void Process(AIFaceBlendPageViewModel vm)
        => FacePhotos.Run(vm.ProcessCommand, () => vm.ProgressVisibility == Visibility.Visible);

    [Fact]
    public void Swap_puts_the_source_face_into_the_target_photo()
    {
        var dir = FacePhotos.NewFolder();
        var vm = new AIFaceBlendPageViewModel();
        vm.SetSourceFile(FacePhotos.Source(dir));
        vm.SetTargetFile(FacePhotos.Target(dir));
        Assert.True(vm.CanProcess);

        Process(vm);

        var output = Path.Combine(dir, "target_swapped.jpg");
        Assert.Equal(output, vm.OutputFilePath);
        Assert.True(vm.HasOutput);
        Assert.Equal(Visibility.Visible, vm.OutputImageVisibility);
        // (100,130) is inside the target oval (ey = 30/52 ≈ 0.58) and the plain target has no
        // green, so green there has to come from the source face.
        Assert.True(FacePhotos.IsGreen(FacePhotos.Pixel(output, 100, 130)));   // the source's mouth, scaled into the target face
        var corner = FacePhotos.Pixel(output, 5, 5);                          // the target's background is kept
        // The corner lies outside both ovals; the target background is 128 grey, and ±10 allows
        // for JPEG changes.
        Assert.InRange(corner.R, 118, 138);
        Assert.InRange(corner.B, 118, 138);
    }

    [Theory]
    [InlineData(AIFaceBlendPageViewModel.ModeBlend, "_blended")]
    [InlineData(AIFaceBlendPageViewModel.ModeEnhance, "_enhanced")]
    [InlineData(AIFaceBlendPageViewModel.ModeColorize, "_colorized")]
    [InlineData(AIFaceBlendPageViewModel.ModeUpscale, "_upscaled")]
    public void Each_mode_writes_its_own_result_beside_the_target(int mode, string suffix)
    {
        var dir = FacePhotos.NewFolder();
        var vm = new AIFaceBlendPageViewModel { EnhanceAfterSwap = false };
        vm.SelectedModeIndex = mode;
        vm.SetTargetFile(FacePhotos.Target(dir, "photo.png"));
        // Only blending needs a source photo: the other modes can run on the target alone, and the
        // source picker is collapsed for them.
        bool needsSource = mode == AIFaceBlendPageViewModel.ModeBlend;
        Assert.Equal(!needsSource, vm.CanProcess);
        Assert.Equal(needsSource ? Visibility.Visible : Visibility.Collapsed, vm.SourceVisibility);
        if (needsSource) vm.SetSourceFile(FacePhotos.Source(dir));

        Process(vm);

        var output = Path.Combine(dir, "photo" + suffix + ".jpg");
        Assert.Equal(output, vm.OutputFilePath);
        using var image = Image.Load<Rgba32>(output);
        // Upscaling with the default factor doubles the 200-pixel width to 400; every other mode
        // keeps 200.
        Assert.Equal(mode == AIFaceBlendPageViewModel.ModeUpscale ? 400 : 200, image.Width);
        if (mode == AIFaceBlendPageViewModel.ModeBlend)
        {
            // An even mix of the source mouth (40,200,40) and target skin (200,150,120) gives
            // (120,175,80): G 175 and R 120 fall inside the ranges.
            var mouth = image[100, 130];                    // half source mouth, half target skin
            Assert.InRange(mouth.G, 150, 195);
            Assert.InRange(mouth.R, 95, 140);
        }
    }

    [Fact]
    public void Upscale_4x_and_colorize_tint_a_grey_photo()
    {
        var dir = FacePhotos.NewFolder();
        var grey = Path.Combine(dir, "old.png");
        // The grey picture is saved inside a using block, so the file is complete and closed
        // before the view model reads it.
        using (var image = new Image<Rgba32>(50, 40, new Rgba32(128, 128, 128))) image.Save(grey);
        var vm = new AIFaceBlendPageViewModel();

        vm.SelectedModeIndex = AIFaceBlendPageViewModel.ModeUpscale;
        // Factor index 1 is expected to scale four times: 50x40 becomes 200x160.
        vm.UpscaleFactorIndex = 1;
        vm.SetTargetFile(grey);
        Process(vm);
        using (var big = Image.Load<Rgba32>(Path.Combine(dir, "old_upscaled.jpg")))
            Assert.Equal((200, 160), (big.Width, big.Height));

        // The same view model and target are reused; only the mode changes, so the result is named
        // after the new mode.
        vm.SelectedModeIndex = AIFaceBlendPageViewModel.ModeColorize;
        Process(vm);
        var p = FacePhotos.Pixel(Path.Combine(dir, "old_colorized.jpg"), 25, 20);
        // A grey input has equal red and blue, so red ending more than 40 above blue shows a warm
        // tint was added.
        Assert.True(p.R > p.B + 40, $"{p}");
    }

    [Fact]
    public void A_target_that_is_not_an_image_gives_no_result()
    {
        var dir = FacePhotos.NewFolder();
        var notImage = Path.Combine(dir, "notes.jpg");
        // The name ends in .jpg but holds text, so the failure has to come from the content, not
        // the extension.
        File.WriteAllText(notImage, "not a picture");
        var vm = new AIFaceBlendPageViewModel();
        vm.SetSourceFile(FacePhotos.Source(dir));
        vm.SetTargetFile(notImage);

        Process(vm);

        Assert.False(vm.HasOutput);
        Assert.False(File.Exists(Path.Combine(dir, "notes_swapped.jpg")));
        Assert.Contains("notes.jpg", vm.StatusText);
        // After a failure the page can still process, so the user can try again.
        Assert.True(vm.CanProcess);
    }

    [Fact]
    public async Task Swap_into_a_video_goes_frame_by_frame_through_ffmpeg()
    {
        var dir = FacePhotos.NewFolder();
        var still = FacePhotos.Target(dir);
        var video = Path.Combine(dir, "clip.mp4");
        // One still looped for one second at 5 frames per second gives a five-frame H.264 clip of
        // the target face.
        await FacePhotos.Ffmpeg("-y", "-loop", "1", "-i", still, "-t", "1", "-r", "5", "-c:v", "libx264", "-pix_fmt", "yuv420p", video);
        var vm = new AIFaceBlendPageViewModel { EnhanceAfterSwap = false };
        vm.SetSourceFile(FacePhotos.Source(dir));
        vm.SetTargetFile(video);
        // The first-frame-only toggle is offered because the target is a video.
        Assert.Equal(Visibility.Visible, vm.FirstFrameToggleVisibility);

        Process(vm);

        var output = Path.Combine(dir, "clip_swapped.mp4");
        Assert.Equal(output, vm.OutputFilePath);
        var frame = Path.Combine(dir, "frame.png");
        var info = await FacePhotos.Ffmpeg("-y", "-i", output, "-frames:v", "1", frame);
        // ffmpeg reports the input's streams on standard error, so "5 fps" there shows the swapped
        // video kept the clip's frame rate.
        Assert.Contains("5 fps", info);
        Assert.True(FacePhotos.IsGreen(FacePhotos.Pixel(frame, 100, 130)));

        // With first frame only, a single JPEG named after frame 1 replaces the video output.
        vm.FirstFrameOnly = true;
        Process(vm);
        Assert.Equal(Path.Combine(dir, "clip_frame1_swapped.jpg"), vm.OutputFilePath);
        Assert.True(FacePhotos.IsGreen(FacePhotos.Pixel(vm.OutputFilePath, 100, 130)));
    }
}

[Collection("Face engine")]
public class SwapShotTests
{
    [Fact]
    public void Swap_makes_a_jpg_with_the_source_face_and_reset_starts_over()
    {
        var dir = FacePhotos.NewFolder();
        var vm = new SwapShotPageViewModel();
        // Swapping stays unavailable until both the source and the target path are set.
        Assert.False(vm.CanSwap);
        vm.SourcePath = FacePhotos.Source(dir);
        vm.TargetPath = FacePhotos.Target(dir);
        Assert.True(vm.CanSwap);

        FacePhotos.Run(vm.SwapCommand, () => vm.IsBusy);

        Assert.True(vm.HasResult);
        Assert.EndsWith(".jpg", vm.ResultPath);
        Assert.Equal(Visibility.Visible, vm.ResultVisibility);
        // While a result is shown the input stack is hidden; reset brings the stack and the source
        // placeholder back and clears both paths.
        Assert.Equal(Visibility.Collapsed, vm.InputStackVisibility);
        Assert.True(FacePhotos.IsGreen(FacePhotos.Pixel(vm.ResultPath!, 100, 130)));

        vm.ResetCommand.Execute(null);
        Assert.False(vm.CanSwap);
        Assert.Equal(Visibility.Visible, vm.InputStackVisibility);
        Assert.Equal(Visibility.Visible, vm.SourcePlaceholderVisibility);
    }

    [Fact]
    public void A_target_that_is_not_an_image_fails_with_the_reason()
    {
        var dir = FacePhotos.NewFolder();
        var notImage = Path.Combine(dir, "notes.png");
        File.WriteAllText(notImage, "not a picture");
        var vm = new SwapShotPageViewModel { SourcePath = FacePhotos.Source(dir), TargetPath = notImage };

        FacePhotos.Run(vm.SwapCommand, () => vm.IsBusy);

        Assert.False(vm.HasResult);
        Assert.Contains("notes.png", vm.StatusText);
        Assert.True(vm.CanSwap);
    }
}

public class AISmartBackgroundRemoveTests
{
    /// <summary>A red square in the middle of a white picture.</summary>
    static string Picture(string dir, string name)
    {
        var path = Path.Combine(dir, name);
        using var image = new Image<Rgba32>(80, 60, new Rgba32(255, 255, 255));
        for (int y = 20; y < 40; y++)
            for (int x = 30; x < 50; x++)
                image[x, y] = new Rgba32(220, 30, 30);
        image.Save(path);
        return path;
    }

    static void Process(AISmartBackgroundRemovePageViewModel vm)
        => FacePhotos.Run(vm.RemoveBackgroundCommand, () => vm.ProgressVisibility == Visibility.Visible);

    [Fact]
    public void Each_image_gets_a_transparent_background_png_beside_it()
    {
        var dir = FacePhotos.NewFolder();
        var vm = new AISmartBackgroundRemovePageViewModel();
        // Each picture is saved in the format its extension names, so the queue holds PNG, JPEG
        // and WebP inputs.
        foreach (var name in new[] { "a.png", "b.jpg", "c.webp" })
            vm.SetInputFile(Picture(dir, name));
        Assert.Equal("3 images", vm.QueueCountText);

        Process(vm);

        foreach (var name in new[] { "a", "b", "c" })
        {
            using var result = Image.Load<Rgba32>(Path.Combine(dir, name + "_nobg.png"));
            // Alpha 0 at the corner shows the white background was removed, while the centre stays
            // opaque and red.
            Assert.Equal(0, result[2, 2].A);
            var inside = result[40, 30];
            Assert.Equal(255, inside.A);
            Assert.True(inside.R > 180 && inside.G < 80, $"{name}: {inside}");
        }
        Assert.Equal(3, vm.ResultFiles.Count);
        Assert.Equal("3 files saved next to originals", vm.ResultsText);
        Assert.Equal(Visibility.Visible, vm.MultiResultVisibility);
        // The input queue is emptied once processing is done.
        Assert.Empty(vm.InputFiles);
    }

    [Fact]
    public void A_file_that_is_not_an_image_is_listed_as_failed()
    {
        var dir = FacePhotos.NewFolder();
        var notImage = Path.Combine(dir, "notes.png");
        File.WriteAllText(notImage, "not a picture");
        var vm = new AISmartBackgroundRemovePageViewModel();
        vm.SetInputFile(Picture(dir, "ok.png"));
        vm.SetInputFile(notImage);

        Process(vm);

        Assert.True(File.Exists(Path.Combine(dir, "ok_nobg.png")));
        Assert.False(File.Exists(Path.Combine(dir, "notes_nobg.png")));
        // A failed file is listed with a ❌ mark followed by its name.
        Assert.Contains(vm.ResultFiles, r => r.StartsWith("❌ notes.png"));
        Assert.Equal("Done. 1 succeeded, 1 failed.", vm.StatusText);
        // With one success the single-result view is expected.
        Assert.Equal(Visibility.Visible, vm.SingleResultVisibility);
    }
}
