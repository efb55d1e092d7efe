/*
 * Holds the list of user-picked files for a conversion page and turns each one into a new file
 * when GenerateNowCommand runs. PickFileCommand fills SelectedItem and creates the
 * CancellationTokenSource that the conversions chain from. GenerateNowCommand then walks the items
 * one at a time and runs whichever branches the AppGlobalSettings app flags enable: a HEIC
 * conversion done by the item itself, or an ffmpeg audio, video or image run whose output name and
 * arguments come from the settings. ProcessFfmpegLine reads ffmpeg's output lines to update each
 * item's duration and position. CloseCommand empties the list, and CanDrop follows it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using bosxixi.Toolkit;
using bosxixi.Toolkit14;
using CliWrap;
using Microsoft.ApplicationInsights;
using Windows.Storage.Pickers;

namespace WhisperUI.Apps.WhisperUI;

/// <summary>
/// One shared instance, so SelectedItem and CancellationToken keep their values for as long as this
/// instance lives.
/// </summary>
[Singleton]
public class HeicConversionPageViewModel : ViewModelBase {
    public INavigation Navigation { get; }
    public SimpleCommand OpenFileCommand;
    public SimpleCommand CloseCommand;

    public SimpleCommand GenerateNowCommand;
    public SimpleCommand PickFileCommand;

    public Func<Microsoft.UI.Xaml.XamlRoot> GetXamlRootCallback;
    private readonly ICustomEvent customEvent;

    /// <summary>
    /// InitCommands runs here so every command field is assigned before a view binds to it.
    /// </summary>
    public HeicConversionPageViewModel(INavigation navigation, ICustomEvent customEvent) {
        Navigation = navigation;
        this.customEvent = customEvent;
        UseLocalDispather = true;
        InitCommands();
    }

    /// <summary>
    /// Null until PickFileCommand picks at least one file. Each ffmpeg run in GenerateNowCommand
    /// replaces it with a source linked to the previous one, so cancelling any earlier source in
    /// the chain also cancels every run started after it.
    /// </summary>
    public CancellationTokenSource CancellationToken { get; set; } = null;

    public bool IsHeicStudioApp {
        get {
            return AppGlobalSettings.IsHeicStudioApp;
        }
    }

    /// <summary>
    /// Also true for the image conversion app. GenerateNowCommand checks the raw settings flag for
    /// its audio branch, not this property.
    /// </summary>
    public bool IsAacStudioApp {
        get {
            return AppGlobalSettings.IsAacStudioApp || AppGlobalSettings.IsImageConversionStudioApp;
        }
    }

    public bool IsImageConversionStudioApp {
        get {
            return AppGlobalSettings.IsImageConversionStudioApp;
        }
    }

    /// <summary>
    /// Also true for the AI format converter app, and GenerateNowCommand uses this property, so the
    /// video branch runs in both apps.
    /// </summary>
    public bool IsHevcStudioApp {
        get {
            return AppGlobalSettings.IsHevcStudioApp || AppGlobalSettings.IsAIFormatConverterApp;
        }
    }

    private void InitCommands() {
        // The filter "*" allows every file type. If the user cancels or picks nothing, the list
        // stays as it was.
        PickFileCommand = new(async (_) => {
            using var op = customEvent.StartOp("HeicConversionPageViewModel_PickFileCommand");
            using var __ = MakeBusy();

            var filePicker = new FileOpenPicker() {
                FileTypeFilter =
            {
                "*"
            },
            };

            GlobalApp.Initialize(filePicker);

            var files = await filePicker.PickMultipleFilesAsync();
            if (files.IsNotEmptyItems()) {


                op.AddUpdate("filecount", files.Count().ToString());
                // All files from one pick share this source. Items added by an earlier pick keep
                // the source they were given.
                CancellationToken = new CancellationTokenSource();

                foreach (var file in files) {
                    SelectedItem.Add(
                        new HeicFileItem {
                            Path = file!.Path,
                            CancellationToken = CancellationToken,
                        }
                    );
                }
            }

            // CanDrop depends on whether SelectedItem is empty, so the view is told to read it
            // again after the list changes.
            RaisePropertyChanged(nameof(CanDrop));
        });

        // Records how many items there were before clearing them. Running conversions are not
        // cancelled here.
        CloseCommand = new(async (_) => {

            using var op_1 = customEvent.StartOp("HeicConversionPageViewModel_CloseCommand");
            op_1.AddUpdate("filecount", SelectedItem.Count().ToString());
            SelectedItem.Clear();
            RaisePropertyChanged(nameof(CanDrop));
        });

        // Items are converted one after another, never in parallel. A failure on one item is
        // caught inside the loop, so the next item still runs. The app flags are checked in
        // separate if statements, so when several are true, more than one branch runs for the same
        // item.
        GenerateNowCommand = new(async (_) => {
            using var __ = MakeBusy();
            using var op = customEvent.StartOp("HeicConversionPageViewModel_GenerateNowCommand");
            // Index of the current item, used to tag telemetry keys such as message_0 or error_2
            // so they can be matched to positions in SelectedItem.
            var file_count = 0;
            foreach (var item in SelectedItem) {
                try {
                    // The item produces its own converted file at NewPath. It is moved only when a
                    // usable SaveFolder exists; otherwise it stays where the conversion wrote it.
                    if (AppGlobalSettings.IsHeicStudioApp) {//HEIC
                        await item.OpenHeicFileAsync();

                        if (item.NewPath.IsNotEmptyItems()) {
                            var folder = SaveFolder;
                            if (folder.IsNotEmptyItems()) {

                                var filename = Path.GetFileNameWithoutExtension(item.Path);
                                var extension = Path.GetExtension(item.NewPath);

                                var saveFile = Path.Combine(folder, filename + extension);
                                // Keeps the original base name with the new file's extension:
                                // a.heic converted to a temp x.jpg becomes a.jpg in the save
                                // folder. The true flag overwrites an existing file of that name,
                                // unlike the numbered naming in the ffmpeg branches.
                                File.Move(item.NewPath, saveFile, true);
                                item.NewPath = saveFile;
                                item.RaisePropertyChanged(nameof(item.HasFile));
                            }
                        }
                    }

                    #region 视频音频转换
                    // Extracts or re-encodes the audio with ffmpeg. The output extension comes
                    // from the audio format setting.
                    if (AppGlobalSettings.IsAacStudioApp) {//AAC
                        var extension = AppGlobalSettings.YtDlpPostProcessingAudioFormat;
                        if (extension is not null && extension.IsNotEmptyItems()) {

                            string? fullNewFilename = null;
                            string? finalFormat = null;

                            // ALAC has no extension of its own, so the file gets .m4a and the
                            // codec is set explicitly. Every other format passes no -acodec, and
                            // ffmpeg picks the codec from the extension.
                            if (extension == "alac") {
                                extension = ".m4a";
                                finalFormat = "alac";
                            }

                            using (item.MakeBusy()) {
                                item.RaisePropertyChanged(nameof(item.Finished));

                                //动态得到文件路径
                                var dirPath = SaveFolder.IfEmptyUse(new FileInfo(item.Path).Directory!.FullName);

                                //生成文件名
                                fullNewFilename = $"{Path.GetFileNameWithoutExtension(item.Path)}.{extension.Trim('.')}";

                                //合并生成完整地址
                                var fullNewFileTitleName = Path.Combine(dirPath, fullNewFilename);

                                // Avoids overwriting existing files. If song.mp3 exists, the loop
                                // tries song.1.mp3, then song.2.mp3, and so on until it finds a
                                // free name.
                                var i = 1;
                                while (File.Exists(fullNewFileTitleName)) {
                                    fullNewFilename = $"{Path.GetFileNameWithoutExtension(item.Path)}.{i++}.{extension.Trim('.')}";
                                    fullNewFileTitleName = Path.Combine(dirPath, fullNewFilename);
                                }

                                var stdOutBuffer = new StringBuilder();
                                var stdErrBuffer = new StringBuilder();

                                // ffmpeg reads options in order, so -i and the input come first
                                // and the output path is added last.
                                var arr = new List<string>();
                                arr.Add("-i");
                                arr.Add(item.Path);

                                // A track setting of "1" gives "0:a:1", the second audio stream of
                                // the first input, since ffmpeg stream indexes start at zero.
                                if (AppGlobalSettings.YtDlpPostProcessingAudioTrack.IsNotEmptyItems()) {
                                    arr.Add("-map");
                                    arr.Add("0:a:" + AppGlobalSettings.YtDlpPostProcessingAudioTrack);
                                }

                                // Drops the video stream so the output holds only audio.
                                arr.Add("-vn");

                                if (finalFormat.IsNotEmptyItems()) {
                                    arr.Add("-acodec");
                                    arr.Add(finalFormat);
                                }

                                if (AppGlobalSettings.ConvertToMono) {
                                    arr.Add("-ac");
                                    arr.Add("1");
                                }

                                if (AppGlobalSettings.AudioSamplingRate.IsNotEmptyItems()) {
                                    arr.Add("-ar");
                                    arr.Add(AppGlobalSettings.AudioSamplingRate);
                                }

                                if (AppGlobalSettings.AudioBitRate.IsNotEmptyItems()) {
                                    arr.Add("-ab");
                                    arr.Add(AppGlobalSettings.AudioBitRate);
                                }

                                arr.Add(fullNewFileTitleName);

                                // Requires CancellationToken to have been set by PickFileCommand;
                                // if it is null, this dereference throws and the per-item catch
                                // records it.
                                var cToken = CancellationTokenSource.CreateLinkedTokenSource(CancellationToken!.Token);
                                CancellationToken = cToken;

                                using var forceToken = new CancellationTokenSource();
                                // When the item's own source is cancelled, the forceful token
                                // fires one second later. This gives ffmpeg that long to stop on
                                // the graceful token before it is killed.
                                using var forceRegistration = item.CancellationToken!.Token.Register(() => forceToken.CancelAfter(1000));

                                // Both stdout and stderr feed ProcessFfmpegLine and stdOutBuffer,
                                // so the log holds both streams. ffmpeg writes its Duration and
                                // time= progress lines to stderr. Validation is off, so a non-zero
                                // exit code does not throw; success is judged afterwards by
                                // whether the output file exists.
                                await Cli.Wrap(NativeResource.FFmpegExecutable)
                                    .WithArguments(arr)
                                    .WithStandardOutputPipe(PipeTarget.ToDelegate(async (input, ct) => ProcessFfmpegLine(input, stdOutBuffer, item)))
                                    .WithStandardErrorPipe(PipeTarget.ToDelegate(async (input, ct) => ProcessFfmpegLine(input, stdOutBuffer, item)))
                                    .WithValidation(CommandResultValidation.None)
                                    .ExecuteAsync(forceToken.Token, cToken.Token);

                                var sucMessage = stdOutBuffer.ToString();
                                var errorMessage = stdErrBuffer.ToString();

                                // Existence of the output file is the only test of success. A
                                // partial file left by a cancelled or failed run still counts as
                                // finished.
                                if (File.Exists(fullNewFileTitleName)) {
                                    item.Finished = true;
                                    item.NewPath = fullNewFileTitleName;
                                    item.RaisePropertyChanged(nameof(item.HasFile));
                                    item.RaisePropertyChanged(nameof(item.Finished));
                                }

                                if (sucMessage.IsNotEmptyItems()) {
                                    item.Logs.Add(sucMessage);
                                }

                                if (errorMessage.IsNotEmptyItems()) {

                                    item.Logs.Add(errorMessage);
                                }
                            }
                        }
                    }
                    // Transcodes video with ffmpeg using the encoder, preset, frame rate, scaling
                    // and extra arguments from the settings. Empty settings are left out, so
                    // ffmpeg uses its defaults for them.
                    if (IsHevcStudioApp) {//HEVC
                        var extension = AppGlobalSettings.TranscodeVideoFormat;

                        if (extension is not null && extension.IsNotEmptyItems()) {
                            string? fullNewFilename = null;

                            using (item.MakeBusy()) {
                                item.RaisePropertyChanged(nameof(item.Finished));

                                //动态得到文件路径
                                var dirPath = SaveFolder.IfEmptyUse(new FileInfo(item.Path).Directory!.FullName);

                                //生成文件名
                                fullNewFilename = $"{Path.GetFileNameWithoutExtension(item.Path)}.{extension.Trim('.')}";

                                //合并生成完整地址
                                var fullNewFileTitleName = Path.Combine(dirPath, fullNewFilename);
                                var i = 1;
                                while (File.Exists(fullNewFileTitleName)) {
                                    fullNewFilename = $"{Path.GetFileNameWithoutExtension(item.Path)}.{i++}.{extension.Trim('.')}";
                                    fullNewFileTitleName = Path.Combine(dirPath, fullNewFilename);
                                }

                                // Telemetry values are keyed by file_count, so each item's output
                                // path, input path, messages and errors stay apart.
                                op.AddUpdate($"fullNewFileTitleName_{file_count}", fullNewFileTitleName);


                                var arr = new List<string>();
                                arr.Add("-i");
                                arr.Add(item.Path);
                                op.AddUpdate($"intputfile_{file_count}", item.Path);


                                if (AppGlobalSettings.TranscodeVideoEncoder.IsNotEmptyItems()) {
                                    arr.Add("-c:v");
                                    arr.Add(AppGlobalSettings.TranscodeVideoEncoder);
                                    op.AddUpdate(nameof(AppGlobalSettings.TranscodeVideoEncoder), AppGlobalSettings.TranscodeVideoEncoder);
                                }

                                if (AppGlobalSettings.TranscodePreset.IsNotEmptyItems()) {
                                    arr.Add("-preset");
                                    arr.Add(AppGlobalSettings.TranscodePreset);
                                    op.AddUpdate(nameof(AppGlobalSettings.TranscodePreset), AppGlobalSettings.TranscodePreset);
                                }

                                if (AppGlobalSettings.TranscodeAudioEncoder.IsNotEmptyItems()) {
                                    arr.Add("-c:a");
                                    arr.Add(AppGlobalSettings.TranscodeAudioEncoder);
                                    op.AddUpdate(nameof(AppGlobalSettings.TranscodeAudioEncoder), AppGlobalSettings.TranscodeAudioEncoder);
                                }

                                if (AppGlobalSettings.TranscodeVideoFrameRate.IsNotEmptyItems()) {
                                    arr.Add("-r");
                                    arr.Add(AppGlobalSettings.TranscodeVideoFrameRate);
                                    op.AddUpdate(nameof(AppGlobalSettings.TranscodeVideoFrameRate), AppGlobalSettings.TranscodeVideoFrameRate);
                                }

                                // With a resolution of "1920:1080": widthratio gives
                                // scale=1920:-1, and heightratio gives scale=-1:1080; in both, -1
                                // makes ffmpeg keep the aspect ratio. ignoreratio gives
                                // scale=1920:1080, stretching to the exact size. Only these three
                                // modes add a filter value.
                                var res = AppGlobalSettings.VideoResolution;
                                var mode = AppGlobalSettings.VideoUpScaleToMode;
                                if (res.IsNotEmptyItems()) {
                                    arr.Add("-vf");
                                    if (mode == "widthratio") {
                                        arr.Add("scale=" + res.Split(":").First() + ":-1");
                                    }

                                    if (mode == "heightratio") {
                                        arr.Add("scale=-1:" + res.Split(":").Last());
                                    }

                                    if (mode == "ignoreratio") {
                                        arr.Add("scale=" + res);
                                    }
                                }


                                // The user's extra arguments are split by the chosen splitter:
                                // commas, lines with blank lines skipped, or otherwise single
                                // spaces. They go after the built-in options and before the output
                                // path, so ffmpeg applies them to the output.
                                if (AppGlobalSettings.TranscodeExtra.IsNotEmptyItems()) {
                                    if (AppGlobalSettings.TranscodeExtraSplitter == "Comma") {
                                        arr.AddRange(AppGlobalSettings.TranscodeExtra.Split(','));
                                    }
                                    else if (AppGlobalSettings.TranscodeExtraSplitter == "NewLine") {
                                        using StreamReader reader = new(AppGlobalSettings.TranscodeExtra.GenerateStreamFromString());

                                        while (true) {
                                            var line = reader.ReadLine();
                                            if (line == null) {
                                                break;
                                            }
                                            else if (line.IsNotEmptyItems()) {
                                                arr.Add(line);
                                            }
                                        }
                                    }
                                    else {
                                        arr.AddRange(AppGlobalSettings.TranscodeExtra.Split(' '));
                                    }
                                    op.AddUpdate(nameof(AppGlobalSettings.TranscodeExtraSplitter), AppGlobalSettings.TranscodeExtraSplitter);
                                    op.AddUpdate(nameof(AppGlobalSettings.TranscodeExtra), AppGlobalSettings.TranscodeExtra);
                                }

                                arr.Add(fullNewFileTitleName);

                                var cToken = CancellationTokenSource.CreateLinkedTokenSource(CancellationToken!.Token);
                                CancellationToken = cToken;
                                // Unlike the audio branch, no output buffer is passed to
                                // ProcessFfmpegLine. The log text comes from the two values
                                // ExecuteCLIAsync returns, and only the chained CancellationToken
                                // can stop the run.
                                var (suc, error) = await CLIToolBox.ExecuteCLIAsync([.. arr], NativeResource.FFmpegExecutable, (c) => ProcessFfmpegLine(c, null, item), CancellationToken.Token, null);

                                var sucMessage = suc.ToString();
                                var errorMessage = error.ToString();

                                if (File.Exists(fullNewFileTitleName)) {
                                    item.Finished = true;
                                    item.NewPath = fullNewFileTitleName;
                                    item.RaisePropertyChanged(nameof(item.HasFile));
                                    item.RaisePropertyChanged(nameof(item.Finished));
                                }

                                if (sucMessage.IsNotEmptyItems()) {
                                    item.Logs.Add(sucMessage);
                                    op.AddUpdate($"message_{file_count}", sucMessage);
                                }

                                if (errorMessage.IsNotEmptyItems()) {
                                    op.AddUpdate($"error_{file_count}", errorMessage);
                                    item.Logs.Add(errorMessage);
                                }
                            }
                        }
                    }
                    #endregion

                    #region 图片转换
                    // Converts images with ffmpeg into the preferred format, with optional quality
                    // and scaling.
                    if (AppGlobalSettings.IsImageConversionStudioApp) {//图片转换
                        var extension = AppGlobalSettings.ImageConversionStudioPreferFormat;

                        if (extension is not null && extension.IsNotEmptyItems()) {
                            string? fullNewFilename = null;

                            using (item.MakeBusy()) {
                                item.RaisePropertyChanged(nameof(item.Finished));

                                //动态得到文件路径
                                var dirPath = SaveFolder.IfEmptyUse(new FileInfo(item.Path).Directory!.FullName);

                                //生成文件名
                                fullNewFilename = $"{Path.GetFileNameWithoutExtension(item.Path)}.{extension.Trim('.')}";

                                //合并生成完整地址
                                var fullNewFileTitleName = Path.Combine(dirPath, fullNewFilename);
                                var i = 1;
                                while (File.Exists(fullNewFileTitleName)) {
                                    fullNewFilename = $"{Path.GetFileNameWithoutExtension(item.Path)}.{i++}.{extension.Trim('.')}";
                                    fullNewFileTitleName = Path.Combine(dirPath, fullNewFilename);
                                }

                                op.AddUpdate($"fullNewFileTitleName_{file_count}", fullNewFileTitleName);

                                var arr = new List<string>();
                                arr.Add("-i");
                                arr.Add(item.Path);
                                // 质量控制：q:v 越小质量越好，范围 2-31。
                                // 公式：q:v = 31 - (txtQuality / 100) * (31 - 2)
                                var quality = AppGlobalSettings.FaceFusionOutputImageQuality;
                                // A value that is not an integer skips quality control entirely.
                                if (quality is not null && quality.IsNotEmptyItems() && int.TryParse(quality, out var txtQuality)) {
                                    // 100 adds no -q:v, leaving the quality choice to ffmpeg.
                                    if (txtQuality != 100) {
                                        const int qMin = 2;
                                        const int qMax = 31;
                                        // 80 gives 31 - 0.8 × 29 = 7.8, rounded to 8. 50 gives
                                        // 16.5, which Math.Round rounds to the even 16. 150 gives
                                        // -12.5, and the clamp below raises it to 2.
                                        int qv = (int)Math.Round(qMax - ((txtQuality / 100.0) * (qMax - qMin)));
                                        // 确保在 2-31 范围内
                                        qv = Math.Max(qMin, Math.Min(qMax, qv));
                                        arr.Add("-q:v");
                                        arr.Add(qv.ToString());
                                    }
                                }

                                var resolution = AppGlobalSettings.FaceFusionOutputImageResolution;
                                // "None" in any letter case means no scaling. Any other value is
                                // passed straight into the scale filter.
                                if (resolution is not null && resolution.IsNotEmptyItems() && !resolution.IsEqualToInsensitive("None")) {
                                    arr.Add("-vf");
                                    arr.Add("scale=" + resolution);
                                }

                                op.AddUpdate($"intputfile_{file_count}", item.Path);

                                // Uses the same extra-argument settings and splitting rules as the
                                // video branch.
                                if (AppGlobalSettings.TranscodeExtra.IsNotEmptyItems()) {
                                    if (AppGlobalSettings.TranscodeExtraSplitter == "Comma") {
                                        arr.AddRange(AppGlobalSettings.TranscodeExtra.Split(','));
                                    }
                                    else if (AppGlobalSettings.TranscodeExtraSplitter == "NewLine") {
                                        using StreamReader reader = new(AppGlobalSettings.TranscodeExtra.GenerateStreamFromString());

                                        while (true) {
                                            var line = reader.ReadLine();
                                            if (line == null) {
                                                break;
                                            }
                                            else if (line.IsNotEmptyItems()) {
                                                arr.Add(line);
                                            }
                                        }
                                    }
                                    else {
                                        arr.AddRange(AppGlobalSettings.TranscodeExtra.Split(' '));
                                    }
                                    op.AddUpdate(nameof(AppGlobalSettings.TranscodeExtraSplitter), AppGlobalSettings.TranscodeExtraSplitter);
                                    op.AddUpdate(nameof(AppGlobalSettings.TranscodeExtra), AppGlobalSettings.TranscodeExtra);
                                }

                                arr.Add(fullNewFileTitleName);

                                var cToken = CancellationTokenSource.CreateLinkedTokenSource(CancellationToken!.Token);
                                CancellationToken = cToken;
                                var (suc, error) = await CLIToolBox.ExecuteCLIAsync([.. arr], NativeResource.FFmpegExecutable, (c) => ProcessFfmpegLine(c, null, item), CancellationToken.Token, null);

                                var sucMessage = suc.ToString();
                                var errorMessage = error.ToString();

                                if (File.Exists(fullNewFileTitleName)) {
                                    item.Finished = true;
                                    item.NewPath = fullNewFileTitleName;
                                    item.RaisePropertyChanged(nameof(item.HasFile));
                                    item.RaisePropertyChanged(nameof(item.Finished));
                                }

                                if (sucMessage.IsNotEmptyItems()) {
                                    item.Logs.Add(sucMessage);
                                    op.AddUpdate($"message_{file_count}", sucMessage);
                                }

                                if (errorMessage.IsNotEmptyItems()) {
                                    op.AddUpdate($"error_{file_count}", errorMessage);
                                    item.Logs.Add(errorMessage);
                                }
                            }
                        }
                    }
                    #endregion

                    // Raised for every item, whichever branch ran, so the view refreshes after the
                    // HEIC branch too, which raises only HasFile.
                    item.RaisePropertyChanged(nameof(item.Logs));
                    item.RaisePropertyChanged(nameof(item.NewPath));
                    item.RaisePropertyChanged(nameof(item.HasFile));
                    item.RaisePropertyChanged(nameof(item.ToSize));
                }
                catch (Exception ex) {
                    // Records the message under this item's index and lets the loop continue with
                    // the next file.
                    op.AddUpdate($"exception_{file_count}", ex.Message);
                    ex.TrackError();
                }
                // Incremented after failures as well, so the index always matches the item's
                // position in the list.
                file_count++;
            }
        });

        OpenFileCommand = new(async (file) => {
            using var _ = MakeBusy();
        });
    }

    /// <summary>
    /// Called once per ffmpeg output line, possibly from a pipe thread. Any exception is swallowed,
    /// so a malformed line never stops the output stream. Fractions of a second are cut off, so
    /// Duration and Position are whole seconds.
    /// </summary>
    private static void ProcessFfmpegLine(string input, StringBuilder? sb, HeicFileItem item) {
        try {
            sb?.AppendLine(input);
            if (input.IsNotEmptyItems()) {
                // "  Duration: 00:03:25.04, start: 0.000000" becomes "00:03:25.04, start..." once
                // the word, spaces and colon are trimmed. Splitting on '.' leaves "00:03:25",
                // which parses as 3 minutes 25 seconds. A metadata line like "DURATION :
                // 00:03:25.040000000" gives the same result.
                if (input.Contains("DURATION") || input.Contains("Duration")) {
                    if (input.Contains(":")) {
                        if (TimeSpan.TryParse(input.Replace("DURATION", string.Empty).Replace("Duration", string.Empty).Trim().Trim(':').Trim().Split('.').FirstOrDefault(), out var duration) && duration > TimeSpan.Zero) {
                            // Only the first positive duration is kept, so later DURATION lines
                            // from other streams do not replace it.
                            if (item.Duration == default) {
                                item.Duration = duration;
                                item.RaisePropertyChanged(nameof(item.ProgressValue));
                            }
                        }
                    }
                }

                // From "frame= 100 fps=25 time=00:01:02.50 bitrate=..." the space-split token
                // "time=00:01:02.50" gives a position of 62 seconds. A value like time=N/A fails
                // to parse and is ignored.
                if (input.Contains("time=")) {
                    var time = input.Split(' ').FirstOrDefault(c => c.Contains("time="));

                    if (time is not null) {
                        var timeFirstPart = time.Replace("time=", string.Empty).Trim().Split('.').FirstOrDefault();
                        if (timeFirstPart is not null && TimeSpan.TryParse(timeFirstPart, out var d) && d > TimeSpan.Zero) {
                            item.Position = d;
                            item.RaisePropertyChanged(nameof(item.ProgressValue));
                        }
                    }
                }
            }
        }
        catch (Exception) {
        }
    }

    /// <summary>
    /// True only while no files are listed.
    /// </summary>
    public bool CanDrop {
        get {
            return SelectedItem.IsEmptyItems();
        }
    }

    /// <summary>
    /// Returns the configured save location only if it is turned on and the folder exists.
    /// Otherwise it falls back to the Downloads folder in the macOS app. It returns null in all
    /// other cases, and the ffmpeg branches then write beside the source file.
    /// </summary>
    public string? SaveFolder {
        get {
            if (AppGlobalSettings.UseSaveLocation) {
                var dir = AppGlobalSettings.SaveLocationPath;
                if (dir is not null && dir.IsNotEmptyItems()) {
                    if (Directory.Exists(dir)) {
                        return dir;
                    }
                }
            }
            if (AppGlobalSettings.IsSkiaMacOSApp) {
                if (AppGlobalSettings.TryGetDownloadsFolder(out var dir)) {
                    return dir;
                }
            }
            return null;
        }
    }

    private ObservableCollection<HeicFileItem> _item = [];

    /// <summary>
    /// Set raises a change notification when a new collection is assigned. Adding or removing items
    /// goes through the collection's own notifications instead.
    /// </summary>
    public ObservableCollection<HeicFileItem> SelectedItem {
        get {
            return _item;
        }
        set {
            Set(ref _item, value);
        }
    }

    /// <summary>
    /// Only marks the view model busy and opens a telemetry operation for the duration of the load.
    /// </summary>
    public async override Task LoadAsync() {
        using var _ = MakeBusy();
        using var op = customEvent.StartOp("HeicConversionPageViewModel_LoadAsync");
    }
}
