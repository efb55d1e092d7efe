/*
 * Presents the AI FFmpeg steps as a chat. OpenFileAsync runs the base probe, classifies the file
 * as video, audio or image, and fills the display strings from the format and stream data. For
 * video it also makes a thumbnail. The base class's hooks add the user's requests, the generated
 * commands and each run's outcome to ChatMessages. ScrollToBottomCallback is called after
 * assistant and result messages. Close clears the chat along with the base state.
 */
using System.Collections.ObjectModel;
using Humanizer;
using Microsoft.UI;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using WhisperUI.Services;

namespace WhisperUI;

/// <summary>
/// One entry in ChatMessages. User requests set IsUserMessage, generated commands set
/// IsCommandMessage, and other messages set neither.
/// </summary>
public class MediaToolkitChatMessage
{
    public string Header { get; set; }
    public string Content { get; set; }
    public string Icon { get; set; }
    public Windows.UI.Color IconTint { get; set; }
    /// <summary>
    /// A new brush is built from IconTint on each read.
    /// </summary>
    public SolidColorBrush IconColor => new(IconTint);
    public string Timestamp { get; set; }
    public bool IsUserMessage { get; set; }
    public bool IsCommandMessage { get; set; }
}

/// <summary>
/// The AI FFmpeg steps as a chat: the file's type (video, audio or image) and metadata are shown,
/// each request and the generated command go into the conversation, and the run's result follows.
/// </summary>
[Singleton]
public class AIMediaToolkitPageViewModel : AIFFmpegPageViewModel
{
    public ObservableCollection<MediaToolkitChatMessage> ChatMessages { get; } = new();
    public bool HasChatMessages => ChatMessages.Count > 0;

    public Action ScrollToBottomCallback;

    private string _mediaType;
    /// <summary>"video", "audio" or "image"; null without a file.</summary>
    public string MediaType
    {
        get => _mediaType;
        set
        {
            Set(nameof(MediaType), ref _mediaType, value);
            RaisePropertyChanged(nameof(HasMediaFile), nameof(IsVideoFile), nameof(IsAudioFile), nameof(IsImageFile), nameof(VideoThumbnail), nameof(ImagePreview));
        }
    }
    public bool HasMediaFile => MediaType != null;
    public bool IsVideoFile => MediaType == "video";
    public bool IsAudioFile => MediaType == "audio";
    public bool IsImageFile => MediaType == "image";

    /// <summary>A frame of the video, as a picture file.</summary>
    public string VideoThumbnailPath { get; private set; }
    /// <summary>
    /// Both previews are rebuilt on each read and are raised from MediaType's setter, so they
    /// follow a change of type.
    /// </summary>
    public ImageSource VideoThumbnail => IsVideoFile && VideoThumbnailPath != null ? new BitmapImage(new Uri(VideoThumbnailPath)) : null;
    public ImageSource ImagePreview => IsImageFile ? new BitmapImage(new Uri(ReferenceAudioPath)) : null;

    public string MediaFileSize { get; private set; }
    public string VideoResolution { get; private set; }
    public string VideoDuration { get; private set; }
    public string VideoCodec { get; private set; }
    public string VideoFramerate { get; private set; }
    public string VideoBitrate { get; private set; }
    public string AudioFormat { get; private set; }
    public string AudioDuration { get; private set; }
    public string AudioSampleRate { get; private set; }
    public string AudioBitrate { get; private set; }
    public string AudioChannels { get; private set; }
    public string ImageDimensions { get; private set; }
    public string ImageFormat { get; private set; }
    public string ImageColorDepth { get; private set; }

    public AIMediaToolkitPageViewModel(IChatbotService chatbotService) : base(chatbotService)
    {
        // HasChatMessages is derived from the collection, so it is raised on every change to it.
        ChatMessages.CollectionChanged += (_, _) => RaisePropertyChanged(nameof(HasChatMessages));
    }

    public override async Task OpenFileAsync(string path)
    {
        await base.OpenFileAsync(path);
        // The base method keeps the previous SelectedItem on failure, so a path mismatch means the
        // open failed. Its status message is then echoed into the chat.
        if (SelectedItem == null || SelectedItem.Path != path)
        {
            if (ConversionStatus != null) AddMessage("System", ConversionStatus, "\uE783", Colors.OrangeRed);
            return;
        }
        var item = SelectedItem;
        var format = item.Format;
        var video = item.VideoStream;
        var audio = item.AudioStream;
        var formatName = (string)format?["format_name"] ?? string.Empty;
        // A video stream counts as an image when the container is a still format: image2, any
        // *_pipe format (a PNG is reported as png_pipe) or webp. Otherwise any video stream makes
        // the file video, an audio stream alone makes it audio, and no stream leaves the type
        // null.
        var type = video != null && (formatName == "image2" || formatName.EndsWith("_pipe") || formatName == "webp") ? "image"
            : video != null ? "video" : audio != null ? "audio" : null;

        // Humanizer formats the size with at most one decimal; for example, 1,572,864 bytes shows
        // as 1.5 MB.
        MediaFileSize = $"Size: {new FileInfo(path).Length.Bytes().Humanize("0.#")}";
        var duration = item.GetDuration();
        var durationText = duration is { } d ? $"Duration: {d:hh\\:mm\\:ss\\.ff}" : "Duration: unknown";
        var (width, height) = item.GetWidthHeight();
        // The same values fill the video and image fields, and the audio fields below, since only
        // one set applies to a given file.
        VideoResolution = ImageDimensions = $"Resolution: {width}x{height}";
        VideoDuration = AudioDuration = durationText;
        VideoCodec = $"Codec: {video?["codec_name"]}";
        VideoFramerate = $"Frame rate: {FrameRate((string)video?["avg_frame_rate"]):0.##} fps";
        VideoBitrate = $"Bitrate: {Kbps((string)format?["bit_rate"])} kb/s";
        AudioFormat = $"Format: {audio?["codec_name"]}";
        AudioSampleRate = $"Sample rate: {audio?["sample_rate"]} Hz";
        // The audio bitrate falls back to the container's overall bitrate when the stream has
        // none.
        AudioBitrate = $"Bitrate: {Kbps((string)audio?["bit_rate"] ?? (string)format?["bit_rate"])} kb/s";
        AudioChannels = $"Channels: {audio?["channels"]}" + (audio?["channel_layout"] is { } layout ? $" ({layout})" : "");
        ImageFormat = $"Format: {video?["codec_name"]}";
        ImageColorDepth = $"Color: {video?["pix_fmt"]}";
        // The thumbnail is made before MediaType is set, so VideoThumbnail, raised by that setter,
        // already finds its path.
        VideoThumbnailPath = type == "video" ? await CLIToolBox.MakeThumbnailAsync(path, 480) : null;
        // These properties have private setters that raise nothing, so all of them are announced
        // here at once.
        RaisePropertyChanged(nameof(MediaFileSize), nameof(VideoResolution), nameof(VideoDuration), nameof(VideoCodec), nameof(VideoFramerate),
            nameof(VideoBitrate), nameof(AudioFormat), nameof(AudioDuration), nameof(AudioSampleRate), nameof(AudioBitrate), nameof(AudioChannels),
            nameof(ImageDimensions), nameof(ImageFormat), nameof(ImageColorDepth));
        MediaType = type;
        // MediaFileSize[6..] drops the six-character "Size: " prefix, leaving for example "1.5
        // MB".
        AddMessage("System", $"{Path.GetFileName(path)} opened ({type ?? "unknown type"}, {MediaFileSize[6..]}).", "\uE8B5", Colors.DodgerBlue);
    }

    /// <summary>
    /// True here and false in the base class; the value is passed to the chat service with every
    /// request.
    /// </summary>
    protected override bool UseStoredConversation => true;

    protected override void OnUserMessage(string prompt)
        => ChatMessages.Add(new MediaToolkitChatMessage { Content = prompt, IsUserMessage = true, Timestamp = DateTime.Now.ToString("HH:mm") });

    protected override void OnAssistantMessage(string text, string command)
    {
        // A null command means the answer had none or the request failed, so the text goes in as a
        // plain AI message. Otherwise the explanation becomes the header of a command message,
        // defaulting to "ffmpeg command".
        if (command == null)
            AddMessage("AI", text, "\uE99A", Colors.MediumPurple);
        else
            ChatMessages.Add(new MediaToolkitChatMessage
            {
                Header = text ?? "ffmpeg command",
                Content = command,
                Icon = "\uE756",
                IconTint = Colors.MediumPurple,
                IsCommandMessage = true,
                Timestamp = DateTime.Now.ToString("HH:mm")
            });
        ScrollToBottomCallback?.Invoke();
    }

    protected override void OnConversionFinished()
    {
        // OutputFilePath is set only on success, so it decides between a result message and a
        // failure message.
        if (OutputFilePath != null)
            AddMessage("Done", $"{ConversionStatus}\n{OutputFilePath}", "\uE73E", Colors.LimeGreen);
        else
            AddMessage("Failed", ConversionStatus, "\uE783", Colors.OrangeRed);
        ScrollToBottomCallback?.Invoke();
    }

    /// <summary>
    /// The chat is cleared after the base reset, so the next file starts with an empty conversation
    /// view.
    /// </summary>
    protected override void Close()
    {
        base.Close();
        VideoThumbnailPath = null;
        MediaType = null;
        ChatMessages.Clear();
    }

    void AddMessage(string header, string content, string icon, Windows.UI.Color color)
        => ChatMessages.Add(new MediaToolkitChatMessage
        {
            Header = header,
            Content = content,
            Icon = icon,
            IconTint = color,
            Timestamp = DateTime.Now.ToString("HH:mm")
        });

    /// <summary>
    /// Parses the rate as a fraction; for example, 30000/1001 gives 29.97. Null or malformed rates,
    /// and a zero denominator as in 0/0, give 0.
    /// </summary>
    static double FrameRate(string rate)
    {
        var parts = rate?.Split('/');
        return parts?.Length == 2 && double.TryParse(parts[0], CultureInfo.InvariantCulture, out var a) && double.TryParse(parts[1], CultureInfo.InvariantCulture, out var b) && b > 0 ? a / b : 0;
    }

    /// <summary>
    /// Converts bits per second to whole kb/s: "128000" gives "128", and missing or unparseable
    /// values give "?".
    /// </summary>
    static string Kbps(string bitsPerSecond)
        => double.TryParse(bitsPerSecond, CultureInfo.InvariantCulture, out var b) ? (b / 1000).ToString("0", CultureInfo.InvariantCulture) : "?";

}
