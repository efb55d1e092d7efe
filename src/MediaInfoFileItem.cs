/*
 * Turns ffprobe's JSON for one file into a view model: the parsed format object, the stream
 * objects, and display sections built from them. FromFFprobeJson parses the text once and keeps
 * the re-serialized JSON as Info. It then adds a Format section followed by one section per
 * stream, in the JSON's order. GetDuration falls back from the format to the main video stream to
 * the first audio stream, while GetWidthHeight reads only the video stream.
 */
using Newtonsoft.Json.Linq;

namespace WhisperUI;

/// <summary>A media file as ffprobe describes it: the raw info and its sections (format, then one per stream).</summary>
public class MediaInfoFileItem : ViewModelBase
{
    public string Path { get; set; }

    /// <summary>ffprobe's JSON of the file (format and streams).</summary>
    public string Info { get; set; }

    public List<MediaInfoFileItemSection> Sections { get; set; } = new();

    public JObject Format { get; set; }

    public List<JObject> Streams { get; set; } = new();

    /// <summary>
    /// Takes the first video stream not flagged as an attached picture, so embedded cover art is
    /// not mistaken for the video.
    /// </summary>
    public JObject VideoStream => Streams.FirstOrDefault(s => (string)s["codec_type"] == "video" && s["disposition"]?["attached_pic"]?.Value<int>() != 1);

    public JObject AudioStream => Streams.FirstOrDefault(s => (string)s["codec_type"] == "audio");

    public TimeSpan? GetDuration()
    {
        // Each ?? moves on only when the earlier key is missing. A present value that fails to
        // parse gives null rather than trying the next stream.
        var seconds = Format?["duration"]?.Value<string>() ?? VideoStream?["duration"]?.Value<string>() ?? AudioStream?["duration"]?.Value<string>();
        // The invariant culture makes "12.5" read as 12.5 seconds in every locale.
        return double.TryParse(seconds, NumberStyles.Float, CultureInfo.InvariantCulture, out var s) ? TimeSpan.FromSeconds(s) : null;
    }

    /// <summary>
    /// A missing video stream or key gives 0 for that side; an audio-only file gives (0, 0).
    /// </summary>
    public (int, int) GetWidthHeight()
        => (VideoStream?["width"]?.Value<int>() ?? 0, VideoStream?["height"]?.Value<int>() ?? 0);

    /// <summary>Builds the item from ffprobe's -show_format -show_streams JSON.</summary>
    public static MediaInfoFileItem FromFFprobeJson(string path, string json)
    {
        var root = JObject.Parse(json);
        var item = new MediaInfoFileItem
        {
            Path = path,
            Info = root.ToString(),
            Format = root["format"] as JObject,
            Streams = (root["streams"] as JArray)?.OfType<JObject>().ToList() ?? new()
        };
        if (item.Format != null)
        {
            item.Sections.Add(MediaInfoFileItemSection.From("Format", item.Format));
        }
        foreach (var stream in item.Streams)
        {
            // Section names combine the stream's index and type, for example "Stream #1 (audio)".
            item.Sections.Add(MediaInfoFileItemSection.From($"Stream #{stream["index"]} ({stream["codec_type"]})", stream));
        }
        return item;
    }
}

/// <summary>One part of the info: its plain properties, its tags and its disposition flags.</summary>
public class MediaInfoFileItemSection
{
    public string Name { get; set; }

    public List<KeyValuePair<string, string>> Properties { get; set; } = new();

    public List<KeyValuePair<string, string>> Tags { get; set; } = new();

    public List<KeyValuePair<string, string>> Disposition { get; set; } = new();

    /// <summary>
    /// Sorts each top-level property. Nested objects go to Tags or Disposition by name, and any
    /// other object is dropped. Arrays are dropped, and every remaining value becomes a plain
    /// property in its string form.
    /// </summary>
    public static MediaInfoFileItemSection From(string name, JObject node)
    {
        var section = new MediaInfoFileItemSection { Name = name };
        foreach (var p in node.Properties())
        {
            if (p.Value is JObject o)
            {
                var target = p.Name == "tags" ? section.Tags : p.Name == "disposition" ? section.Disposition : null;
                if (target == null) continue;
                foreach (var x in o.Properties())
                {
                    // Flags equal to 0 are left out, so only flags that are on get listed; every
                    // disposition value must convert to int.
                    if (p.Name == "disposition" && x.Value.Value<int>() == 0) continue;
                    target.Add(new(x.Name, x.Value.ToString()));
                }
            }
            else if (p.Value is not JArray)
            {
                section.Properties.Add(new(p.Name, p.Value.ToString()));
            }
        }
        return section;
    }
}
