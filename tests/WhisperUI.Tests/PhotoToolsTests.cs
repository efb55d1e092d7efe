/*
 * Exercises three image tools through their view models on real files: the EXIF remover, the
 * privacy cleaner and the batch resizer. TestPhotos gives each test its own temp folder, writes
 * solid-colour images with ImageSharp, optionally tagged with camera fields and a GPS position,
 * and reads metadata back through ExifInterop as JSON. Each test adds files and waits for the view
 * model's background work to finish, shown by a summary leaving "..." or IsBusy turning false. It
 * then runs a command and checks the written files and the texts shown to the user. These classes
 * use neither the shared fixture nor the chat service.
 */
using Newtonsoft.Json.Linq;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Metadata.Profiles.Exif;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

namespace WhisperUI.Tests;

/// <summary>Photos with camera and location metadata, made for one test in a folder of its own.</summary>
static class TestPhotos
{
    public static string NewFolder()
    {
        var dir = Path.Combine(Path.GetTempPath(), "photo-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>Writes a JPEG (or PNG by extension) with Make/Model/DateTime and, when asked, a GPS position.</summary>
    public static string Write(string dir, string name, bool camera = true, bool gps = true, int width = 64, int height = 48)
    {
        var path = Path.Combine(dir, name);
        // The pixel colour is fixed; only size and metadata vary between tests, and image.Save
        // picks the file format from the extension of name.
        using var image = new Image<Rgba32>(width, height, new Rgba32(200, 80, 40));
        // With both flags false no ExifProfile is set at all, which gives the bare image that the
        // no-metadata tests rely on.
        if (camera || gps)
        {
            var exif = new ExifProfile();
            if (camera)
            {
                exif.SetValue(ExifTag.Make, "Canon");
                exif.SetValue(ExifTag.Model, "EOS 5D");
                exif.SetValue(ExifTag.DateTime, "2024:05:01 10:20:30");
            }
            if (gps)
            {
                exif.SetValue(ExifTag.GPSLatitudeRef, "N");
                // GPS is stored the EXIF way: degrees, minutes and seconds as rationals, with a
                // separate reference tag for hemisphere.
                exif.SetValue(ExifTag.GPSLatitude, new[] { new Rational(48, 1), new Rational(51, 1), new Rational(30, 1) });
                exif.SetValue(ExifTag.GPSLongitudeRef, "E");
                exif.SetValue(ExifTag.GPSLongitude, new[] { new Rational(2, 1), new Rational(17, 1), new Rational(40, 1) });
            }
            image.Metadata.ExifProfile = exif;
        }
        image.Save(path);
        return path;
    }

    /// <summary>
    /// Parses ExifInterop's JSON text; a tag the file lacks comes back as a missing key, so tests
    /// compare with null.
    /// </summary>
    public static JObject Read(string path) => JObject.Parse(ExifInterop.ReadJson(path));

    /// <summary>
    /// The same polling loop as AIToolsStandIn.WaitFor, but with a fixed 30 second limit for local
    /// image work.
    /// </summary>
    public static void WaitFor(Func<bool> condition)
    {
        var until = DateTime.UtcNow.AddSeconds(30);
        while (!condition())
        {
            if (DateTime.UtcNow > until) throw new TimeoutException();
            Thread.Sleep(20);
        }
    }
}

public class BatchPhotoEXIFRemoverTests
{
    /// <summary>
    /// The remover takes only a navigation service, built directly here instead of being resolved
    /// from the IOC container.
    /// </summary>
    static BatchPhotoEXIFRemoverPageViewModel NewViewModel() => new(new bosxixi.Toolkit14.NavigationService());

    /// <summary>
    /// CleanAll runs in the background; IsBusy turning false marks the end of the whole batch.
    /// </summary>
    static void CleanAll(BatchPhotoEXIFRemoverPageViewModel vm)
    {
        vm.CleanAllCommand.Execute(null);
        TestPhotos.WaitFor(() => !vm.IsBusy);
    }

    [Fact]
    public void PhotoWithGpsIsListedWithItsCameraAndCleanedIntoACopyWithoutGps()
    {
        var dir = TestPhotos.NewFolder();
        var photo = TestPhotos.Write(dir, "holiday.jpg");
        var vm = NewViewModel();

        vm.AddPhotoPath(photo);
        var item = Assert.Single(vm.Photos);
        // Metadata is read after the photo is listed, and "..." is the summary shown until that
        // read finishes.
        TestPhotos.WaitFor(() => item.MetadataSummary != "...");
        Assert.Equal("Canon EOS 5D  ·  2024:05:01 10:20:30  ·  GPS location found", item.MetadataSummary);
        Assert.True(item.HasGps);

        // Mode 1 keeps the camera fields but drops GPS; without ModifyInPlace the result goes to a
        // *_clean copy beside the original.
        vm.StripMode = 1;
        CleanAll(vm);

        var copy = Path.Combine(dir, "holiday_clean.jpg");
        var after = TestPhotos.Read(copy);
        Assert.Null(after["gps"]);
        Assert.Equal(0, ExifInterop.exif_has_gps(copy));
        Assert.Equal("Canon", (string)after["make"]);
        // The original still reports GPS, which shows the copy path left it untouched.
        Assert.Equal(1, ExifInterop.exif_has_gps(photo));
        Assert.Equal("\uE73E", item.StatusGlyph);
        Assert.Equal("Done — 1 cleaned, 0 had no metadata, 0 failed. Saved as *_clean", vm.StatusText);
    }

    /// <summary>
    /// Per mode: 0 leaves no metadata at all (ReadJson gives "{}"), 1 keeps Make without GPS, and 2
    /// drops both Make and GPS but is not checked for an empty result.
    /// </summary>
    [Theory]
    [InlineData(0, false, false)]
    [InlineData(1, true, false)]
    [InlineData(2, false, false)]
    public void ModeDecidesWhatStays(int mode, bool makeStays, bool gpsStays)
    {
        var dir = TestPhotos.NewFolder();
        var photo = TestPhotos.Write(dir, "a.png");
        var vm = NewViewModel();
        vm.AddPhotoPath(photo);
        vm.StripMode = mode;
        CleanAll(vm);

        var after = TestPhotos.Read(Path.Combine(dir, "a_clean.png"));
        Assert.Equal(makeStays, after["make"] != null);
        Assert.Equal(gpsStays, after["gps"] != null);
        if (mode == 0) Assert.Equal("{}", ExifInterop.ReadJson(Path.Combine(dir, "a_clean.png")));
    }

    [Fact]
    public void InPlaceReplacesTheOriginalAndRefreshesItsCard()
    {
        var dir = TestPhotos.NewFolder();
        var photo = TestPhotos.Write(dir, "b.jpg");
        var vm = NewViewModel();
        vm.AddPhotoPath(photo);
        var item = vm.Photos[0];
        TestPhotos.WaitFor(() => item.HasGps);
        // With ModifyInPlace the cleaned image replaces the original file and the card is read
        // again, so HasGps and MetadataSummary change on the same item object.
        vm.ModifyInPlace = true;
        vm.StripMode = 0;
        CleanAll(vm);

        // No _clean copy appears; the folder still holds only b.jpg.
        Assert.Equal(new[] { "b.jpg" }, Directory.GetFiles(dir).Select(Path.GetFileName));
        Assert.Equal("{}", ExifInterop.ReadJson(photo));
        Assert.False(item.HasGps);
        Assert.Equal("No metadata found", item.MetadataSummary);
    }

    [Fact]
    public void PhotoWithoutMetadataCountsAsSkippedAndUnsupportedFilesAreNotListed()
    {
        var dir = TestPhotos.NewFolder();
        var bare = TestPhotos.Write(dir, "bare.jpg", camera: false, gps: false);
        var text = Path.Combine(dir, "notes.jpg");
        File.WriteAllText(text, "not a photo");
        var vm = NewViewModel();

        // A text file with a .jpg name and a path that does not exist are both refused, and adding
        // bare twice lists it once, so exactly one item remains.
        vm.AddPhotoPath(text);
        vm.AddPhotoPath(Path.Combine(dir, "missing.jpg"));
        vm.AddPhotoPath(bare);
        vm.AddPhotoPath(bare);
        var item = Assert.Single(vm.Photos);
        TestPhotos.WaitFor(() => item.MetadataSummary != "...");
        Assert.Equal("No metadata found", item.MetadataSummary);

        // A photo with nothing to strip counts under "had no metadata" instead of cleaned, and its
        // card gets a different glyph from a cleaned one.
        CleanAll(vm);
        Assert.Equal("\uE946", item.StatusGlyph);
        Assert.Equal("Done — 0 cleaned, 1 had no metadata, 0 failed. Saved as *_clean", vm.StatusText);
    }
}

public class PrivacyPhotoCleanerTests
{
    static PrivacyPhotoCleanerPageViewModel NewViewModel() => new(new bosxixi.Toolkit14.NavigationService());

    /// <summary>
    /// Adds every path, then waits until each listed photo has a risk summary; refused files never
    /// enter Photos, so the wait cannot hang on them.
    /// </summary>
    static void Scan(PrivacyPhotoCleanerPageViewModel vm, params string[] paths)
    {
        foreach (var p in paths) vm.AddPhotoPath(p);
        TestPhotos.WaitFor(() => vm.Photos.All(p => p.RiskSummary != "..."));
    }

    static void Clean(PrivacyPhotoCleanerPageViewModel vm)
    {
        vm.CleanShareCommand.Execute(null);
        TestPhotos.WaitFor(() => !vm.IsBusy);
    }

    [Fact]
    public void PhotosAreScoredAndCleanedCopiesWrittenToTheCleanedFolder()
    {
        var dir = TestPhotos.NewFolder();
        var located = TestPhotos.Write(dir, "located.jpg");
        var device = TestPhotos.Write(dir, "device.png", gps: false);
        var bare = TestPhotos.Write(dir, "bare.jpg", camera: false, gps: false);
        var vm = NewViewModel();

        Scan(vm, located, device, bare);
        // One photo per risk level (GPS, camera fields only, nothing), so each counter is one.
        Assert.Equal((1, 1, 1), (vm.GpsCount, vm.DeviceCount, vm.CleanCount));
        Assert.Equal("1 photo(s) reveal your exact location", vm.RiskHeadline);
        // Labels follow the order the photos were added: located, device, bare.
        Assert.Equal(new[] { "HIGH RISK", "MEDIUM", "SAFE" }, vm.Photos.Select(p => p.RiskLabel));
        Assert.Equal("Reveals GPS location  ·  Device: Canon EOS 5D  ·  2024:05:01 10:20:30", vm.Photos[0].RiskSummary);

        // Keep the original names so the copies can be checked by name.
        vm.AnonymizeNames = false;
        Clean(vm);

        // Copies go to a Cleaned subfolder beside the photos. Every copy ends with no metadata
        // whatever its risk, while the original keeps its GPS.
        var cleaned = Path.Combine(dir, "Cleaned");
        Assert.Equal(new[] { "bare.jpg", "device.png", "located.jpg" },
            Directory.GetFiles(cleaned).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
        foreach (var f in Directory.GetFiles(cleaned)) Assert.Equal("{}", ExifInterop.ReadJson(f));
        Assert.Equal(1, ExifInterop.exif_has_gps(located));
        Assert.Equal("Saved to Cleaned folder as located.jpg", vm.Photos[0].RiskSummary);
        Assert.All(vm.Photos, p => Assert.Equal("CLEANED", p.RiskLabel));
        Assert.Equal("Done — 3 share-safe cop(ies) created in the Cleaned folder, 0 failed", vm.StatusText);
    }

    [Fact]
    public void CopiesGetAnonymousNamesOrANumberWhenTheNameIsTaken()
    {
        var dir = TestPhotos.NewFolder();
        var photo = TestPhotos.Write(dir, "me.jpg");
        var vm = NewViewModel();
        Scan(vm, photo);

        // The first run uses the view model's default naming, which gives photo_ plus 8 hex digits
        // with the original extension.
        Clean(vm);
        var anonymous = Assert.Single(Directory.GetFiles(Path.Combine(dir, "Cleaned")));
        Assert.Matches("^photo_[0-9a-f]{8}\\.jpg$", Path.GetFileName(anonymous));

        // Two runs with real names: the first writes me.jpg, and the second finds that name taken
        // and writes me_1.jpg, a different suffix form from the organizer's "a (1).txt".
        vm.AnonymizeNames = false;
        Clean(vm);
        Clean(vm);
        Assert.True(File.Exists(Path.Combine(dir, "Cleaned", "me.jpg")));
        Assert.True(File.Exists(Path.Combine(dir, "Cleaned", "me_1.jpg")));
    }

    [Fact]
    public void HeadlineFollowsTheWorstRiskAndUnsupportedFilesAreNotListed()
    {
        var dir = TestPhotos.NewFolder();
        var notPhoto = Path.Combine(dir, "x.png");
        File.WriteAllText(notPhoto, "text");
        var vm = NewViewModel();

        // A text file named .png is refused, so nothing is listed.
        Scan(vm, notPhoto);
        Assert.Empty(vm.Photos);

        // The headline follows the worst risk present: camera fields without GPS give the
        // device-details message.
        Scan(vm, TestPhotos.Write(dir, "device.jpg", gps: false));
        Assert.Equal("1 photo(s) reveal device details", vm.RiskHeadline);

        vm.ClearCommand.Execute(null);
        Scan(vm, TestPhotos.Write(dir, "bare.png", camera: false, gps: false));
        Assert.Equal("All photos look safe to share", vm.RiskHeadline);

        // Once the list is cleared, the headline returns to its default text and CanClean goes
        // false, since nothing is left to clean.
        vm.ClearCommand.Execute(null);
        Assert.Equal("Your photos may reveal more than you think", vm.RiskHeadline);
        Assert.False(vm.CanClean);
    }
}

public class AIBatchImageResizerTests
{
    /// <summary>
    /// Loads files the way a drop from the shell would, wrapping each path as a StorageFile in a
    /// DataPackage and handing its view to HandleDropAsync. GetXamlRootCallback returns null
    /// because no window exists here.
    /// </summary>
    static async Task<AIBatchImageResizerPageViewModel> LoadAsync(params string[] paths)
    {
        var vm = new AIBatchImageResizerPageViewModel(IOC.Container.GetInstance<bosxixi.Toolkit14.ICustomEvent>());
        vm.GetXamlRootCallback = () => null;
        var package = new Windows.ApplicationModel.DataTransfer.DataPackage();
        // Its finalizer posts to Uno's native dispatcher, which only a running host has.
        GC.SuppressFinalize(package);
        var files = new List<Windows.Storage.IStorageItem>();
        // ImageItems keep the order of paths, and later asserts index into them.
        foreach (var p in paths) files.Add(await Windows.Storage.StorageFile.GetFileFromPathAsync(p));
        package.SetStorageItems(files);
        await vm.HandleDropAsync(package.GetView());
        return vm;
    }

    static void ResizeAll(AIBatchImageResizerPageViewModel vm)
    {
        vm.ResizeAllCommand.Execute(null);
        TestPhotos.WaitFor(() => !vm.IsBusy);
    }

    /// <summary>
    /// Image.Identify reads only the header, returning the pixel size and ImageSharp's format name
    /// without decoding any pixels.
    /// </summary>
    static (int W, int H, string Format) Inspect(string path)
    {
        var info = SixLabors.ImageSharp.Image.Identify(path, out var format);
        return (info.Width, info.Height, format.Name);
    }

    [Fact]
    public void ImagesAreScaledByTheirLongestSideIntoTheChosenFormatInTheOutputFolder()
    {
        var dir = TestPhotos.NewFolder();
        var wide = TestPhotos.Write(dir, "wide.png", width: 200, height: 100);
        var tall = TestPhotos.Write(dir, "tall.tif", camera: false, gps: false, width: 60, height: 300);
        var small = TestPhotos.Write(dir, "small.bmp", camera: false, gps: false, width: 40, height: 30);
        var vm = LoadAsync(wide, tall, small).GetAwaiter().GetResult();
        Assert.Equal(3, vm.ImageItems.Count);
        Assert.Equal((200, 100), (vm.ImageItems[0].OriginalWidth, vm.ImageItems[0].OriginalHeight));

        var output = Path.Combine(dir, "out");
        vm.OutputFolderPath = output;
        // The longest side is scaled to MaxDimension. 200x100 by 50/200 gives 50x25, and 60x300 by
        // 50/300 gives 10x50. 40x30 already fits within 50 and stays 40x30, so smaller images are
        // not enlarged.
        vm.IsMaxDimensionMode = true;
        vm.MaxDimension = 50;
        // Index 2 picks WebP; each output keeps its base name with the new extension, inside
        // OutputFolderPath.
        vm.SelectedFormatIndex = 2;
        ResizeAll(vm);

        Assert.Equal((50, 25, "Webp"), Inspect(Path.Combine(output, "wide.webp")));
        Assert.Equal((10, 50, "Webp"), Inspect(Path.Combine(output, "tall.webp")));
        Assert.Equal((40, 30, "Webp"), Inspect(Path.Combine(output, "small.webp")));
        Assert.All(vm.ImageItems, i => Assert.Equal("\uE73E", i.StatusIcon));
        Assert.Equal("Done! 3 resized successfully, 0 failed", vm.StatusText);
    }

    [Fact]
    public void FormatListMapsToJpegPngWebpAndOnlyJpegShowsQuality()
    {
        var dir = TestPhotos.NewFolder();
        var photo = TestPhotos.Write(dir, "p.png", camera: false, gps: false, width: 100, height: 80);
        var vm = LoadAsync(photo).GetAwaiter().GetResult();
        var output = Path.Combine(dir, "out");
        vm.OutputFolderPath = output;
        // Half size: 100x80 becomes 50x40 in every format.
        vm.ScalePercentage = 50;

        vm.SelectedFormatIndex = 0;
        Assert.True(vm.ShowQualitySlider);
        var offeredAgain = false;
        // Flags when CanResize is raised as true after the JPEG run, and the test waits for that
        // before changing the format and resizing again.
        vm.PropertyChanged += (_, e) => offeredAgain |= e.PropertyName == nameof(vm.CanResize) && vm.CanResize;
        ResizeAll(vm);
        TestPhotos.WaitFor(() => offeredAgain);
        vm.SelectedFormatIndex = 1;
        Assert.False(vm.ShowQualitySlider);
        // The PNG run is made twice on the same base name, and the three files counted below show
        // the second run did not overwrite p.png.
        ResizeAll(vm);
        ResizeAll(vm);

        Assert.Equal((50, 40, "JPEG"), Inspect(Path.Combine(output, "p.jpg")));
        Assert.Equal((50, 40, "PNG"), Inspect(Path.Combine(output, "p.png")));
        Assert.Equal(3, Directory.GetFiles(output).Length);
    }

    [Fact]
    public void PixelModeKeepsTheAspectRatioOrStretches()
    {
        var dir = TestPhotos.NewFolder();
        var vm = LoadAsync(TestPhotos.Write(dir, "p.jpg", camera: false, gps: false, width: 400, height: 200)).GetAwaiter().GetResult();
        var item = vm.ImageItems[0];

        // With the aspect ratio kept, 400x200 must fit inside 100x100: width limits at 100/400 =
        // 0.25, so the height is 50. Item sizes update as the properties change, before any
        // resize.
        vm.IsPixelMode = true;
        vm.TargetWidth = 100;
        vm.TargetHeight = 100;
        Assert.Equal((100, 50), (item.NewWidth, item.NewHeight));

        // Stretching uses both targets as given.
        vm.MaintainAspectRatio = false;
        Assert.Equal((100, 100), (item.NewWidth, item.NewHeight));
    }

    [Fact]
    public void AFileThatIsNotAnImageIsNotListedAndABrokenOneFailsAlone()
    {
        var dir = TestPhotos.NewFolder();
        var fake = Path.Combine(dir, "fake.jpg");
        // A .jpg name with text inside is refused at load, so only good.png is listed.
        File.WriteAllText(fake, "not an image");
        var good = TestPhotos.Write(dir, "good.png", camera: false, gps: false);
        var vm = LoadAsync(fake, good).GetAwaiter().GetResult();
        Assert.Equal(new[] { "good.png" }, vm.ImageItems.Select(i => i.FileName));

        // Cut to its first 60 bytes after loading, so the listed image can no longer be read. The
        // resize fails for this item alone and marks it with its own icon.
        File.WriteAllBytes(good, File.ReadAllBytes(good).Take(60).ToArray());
        ResizeAll(vm);
        Assert.Equal("\uE783", vm.ImageItems[0].StatusIcon);
    }
}
