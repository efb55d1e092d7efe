// Stand-in for the language-model service behind the AI FFmpeg and AI media toolkit pages: the
// request about a media file ("Input file: ..." and "Request: ..." lines of the user message,
// recognised by the pages' system message) is turned into one real ffmpeg command by rules
// (convert to a format, extract audio, trim, scale, mute, speed, rotate, volume...), answered as
// {"command": ..., "explanation": ...}. A request no rule covers gets a plain stand-in answer.
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace ServiceStandIns;

public class MediaCommandResponder : IChatResponder
{
    static readonly string[] Formats = ["mp3", "wav", "gif", "mp4", "mkv", "webm", "mov", "avi", "flac", "ogg", "m4a", "aac", "png", "jpg", "jpeg", "webp", "bmp"];
    static readonly string[] AudioFormats = ["mp3", "wav", "flac", "ogg", "m4a", "aac"];
    static readonly string[] ImageFormats = ["png", "jpg", "jpeg", "webp", "bmp"];

    public string? Answer(ChatRequest request)
    {
        if (!request.System.Contains("into one ffmpeg command")) return null;
        var user = request.LastUser;
        var input = Regex.Match(user, @"^Input file: (.+)$", RegexOptions.Multiline).Groups[1].Value.Trim();
        var ask = Regex.Match(user, @"^Request: (.+)$", RegexOptions.Multiline).Groups[1].Value.Trim();
        if (input == "" || ask == "") return "I am a stand-in of the chat service; send the input file and the request.";
        var r = ask.ToLowerInvariant();

        var before = new List<string>();
        var options = new List<string>();
        var video = new List<string>();
        var audio = new List<string>();
        var done = new List<string>();
        string? suffix = null;

        var ext = Path.GetExtension(input).TrimStart('.').ToLowerInvariant();
        var format = Formats.FirstOrDefault(f => Regex.IsMatch(r, $@"\b{f}\b"));
        if (format == null && Regex.IsMatch(r, @"\b(extract|audio track)\b.*\baudio\b|\bextract\b.*\baudio|\baudio only\b")) format = "mp3";
        if (format == null && Regex.IsMatch(r, @"\bthumbnail\b|\bsnapshot\b|\bscreenshot\b")) format = "png";
        if (format != null) done.Add($"convert to {format.ToUpperInvariant()}");

        Match m;
        if ((m = Regex.Match(r, @"from (\d[\d:.]*)\s*(?:s|sec|seconds)? to (\d[\d:.]*)")).Success && Time(m.Groups[1].Value) is { } from && Time(m.Groups[2].Value) is { } to)
        {
            before.AddRange(["-ss", from, "-to", to]);
            done.Add($"keep {from} s to {to} s");
            suffix ??= "trimmed";
        }
        else if ((m = Regex.Match(r, @"(?:trim|remove|cut|skip) the first (\d+(?:\.\d+)?) ?s")).Success)
        {
            before.AddRange(["-ss", m.Groups[1].Value]);
            done.Add($"drop the first {m.Groups[1].Value} s");
            suffix ??= "trimmed";
        }
        else if ((m = Regex.Match(r, @"first (\d+(?:\.\d+)?) ?s")).Success)
        {
            options.AddRange(["-t", m.Groups[1].Value]);
            done.Add($"keep the first {m.Groups[1].Value} s");
            suffix ??= "trimmed";
        }
        else if ((m = Regex.Match(r, @"last (\d+(?:\.\d+)?) ?s")).Success)
        {
            before.AddRange(["-sseof", "-" + m.Groups[1].Value]);
            done.Add($"keep the last {m.Groups[1].Value} s");
            suffix ??= "trimmed";
        }

        if ((m = Regex.Match(r, @"(\d+) ?[x×] ?(\d+)")).Success && !r.Contains("speed"))
        {
            video.Add($"scale={m.Groups[1].Value}:{m.Groups[2].Value}");
            done.Add($"scale to {m.Groups[1].Value}x{m.Groups[2].Value}");
            suffix ??= "scaled";
        }
        else if ((m = Regex.Match(r, @"\b(2160|1440|1080|720|480|360|240)p\b")).Success)
        {
            video.Add($"scale=-2:{m.Groups[1].Value}");
            done.Add($"scale to {m.Groups[1].Value} lines");
            suffix ??= m.Groups[1].Value + "p";
        }
        else if ((m = Regex.Match(r, @"(?:resize|scale).*?(\d+) ?%")).Success)
        {
            var f = (double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) / 100).ToString(CultureInfo.InvariantCulture);
            video.Add($"scale=trunc(iw*{f}/2)*2:trunc(ih*{f}/2)*2");
            done.Add($"scale to {m.Groups[1].Value}%");
            suffix ??= "scaled";
        }

        if ((m = Regex.Match(r, @"rotate\D*(90|180|270)?")).Success)
        {
            var degrees = m.Groups[1].Success ? m.Groups[1].Value : "90";
            video.Add(degrees switch { "180" => "transpose=1,transpose=1", "270" => "transpose=2", _ => "transpose=1" });
            done.Add($"rotate {degrees}°");
            suffix ??= "rotated";
        }
        if (Regex.IsMatch(r, @"gr[ae]y ?scale|black and white"))
        {
            video.Add("format=gray");
            done.Add("make it grayscale");
            suffix ??= "gray";
        }

        double speed = 0;
        if ((m = Regex.Match(r, @"speed up(?:.*?(\d+(?:\.\d+)?) ?x)?|(\d+(?:\.\d+)?) ?x (?:faster|speed)")).Success)
            speed = double.Parse(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Success ? m.Groups[2].Value : "2", CultureInfo.InvariantCulture);
        else if (Regex.IsMatch(r, @"slow (?:it )?down|slow motion"))
            speed = 0.5;
        if (speed > 0)
        {
            var s = speed.ToString(CultureInfo.InvariantCulture);
            video.Add($"setpts=PTS/{s}");
            audio.Add($"atempo={s}");
            done.Add($"play at {s}x speed");
            suffix ??= "speed";
        }

        var mute = Regex.IsMatch(r, @"\bmute\b|remove (?:the )?(?:audio|sound)|without (?:audio|sound)|no (?:audio|sound)");
        if (mute) { done.Add("remove the audio"); suffix ??= "muted"; }
        if (Regex.IsMatch(r, @"normali[sz]e")) { audio.Add("loudnorm"); done.Add("normalize the loudness"); suffix ??= "normalized"; }
        if (Regex.IsMatch(r, @"(?:increase|raise|boost).*volume|louder")) { audio.Add("volume=2"); done.Add("double the volume"); suffix ??= "louder"; }
        if (Regex.IsMatch(r, @"(?:decrease|lower|reduce).*volume|quieter")) { audio.Add("volume=0.5"); done.Add("halve the volume"); suffix ??= "quieter"; }
        if (Regex.IsMatch(r, @"remove silence|silence at")) { audio.Add("silenceremove=start_periods=1:start_threshold=-50dB,areverse,silenceremove=start_periods=1:start_threshold=-50dB,areverse"); done.Add("remove the silence at both ends"); suffix ??= "trimmed"; }
        if (Regex.IsMatch(r, @"\bmono\b")) { options.AddRange(["-ac", "1"]); done.Add("mix down to mono"); suffix ??= "mono"; }
        if ((m = Regex.Match(r, @"(\d{4,6}) ?hz|(\d+(?:\.\d+)?) ?khz")).Success)
        {
            var rate = m.Groups[1].Success ? m.Groups[1].Value : ((int)(double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) * 1000)).ToString();
            options.AddRange(["-ar", rate]);
            done.Add($"resample to {rate} Hz");
            suffix ??= rate;
        }
        var compress = Regex.IsMatch(r, @"compress|smaller");
        if (compress) { done.Add("compress"); suffix ??= "compressed"; }

        if (done.Count == 0)
            return $"I am a stand-in of the chat service and know no ffmpeg command for: {ask}";

        format ??= ext;
        suffix ??= format == ext ? "converted" : format;
        var dir = Path.GetDirectoryName(input) ?? "";
        var output = Path.Combine(dir, $"{Path.GetFileNameWithoutExtension(input)}_{suffix}.{format}");
        for (var n = 2; File.Exists(output); n++)
            output = Path.Combine(dir, $"{Path.GetFileNameWithoutExtension(input)}_{suffix}{n}.{format}");

        var args = new List<string>(before) { "-i", Q(input) };
        var isAudio = AudioFormats.Contains(format);
        var isImage = ImageFormats.Contains(format);
        if (format == "gif") video.InsertRange(0, ["fps=10", "scale=320:-1:flags=lanczos"]);
        if (isAudio) args.Add("-vn");
        else if (video.Count > 0) args.AddRange(["-vf", string.Join(",", video)]);
        if (isImage)
        {
            args.AddRange(["-frames:v", "1"]);
            if (compress && format is "jpg" or "jpeg") args.AddRange(["-q:v", "10"]);
            if (compress && format == "webp") args.AddRange(["-quality", "50"]);
        }
        else if (format == "gif" || mute) args.Add("-an");
        else if (audio.Count > 0) args.AddRange(["-af", string.Join(",", audio)]);
        if (!isAudio && !isImage && format != "gif")
        {
            if (format == "webm") args.AddRange(["-c:v", "libvpx-vp9", "-b:v", "0", "-crf", compress ? "40" : "32"]);
            else if (video.Count == 0 && !compress && (before.Count + options.Count > 0 || mute) && format == ext) args.AddRange(["-c:v", "copy"]);
            else args.AddRange(["-c:v", "libx264", "-preset", "veryfast", "-crf", compress ? "30" : "23", "-pix_fmt", "yuv420p"]);
            if (!mute) args.AddRange(["-c:a", format == "webm" ? "libopus" : "aac"]);
        }
        if (format == "mp3") args.AddRange(["-c:a", "libmp3lame", "-q:a", compress ? "7" : "2"]);
        if (format == "wav") args.AddRange(["-c:a", "pcm_s16le"]);
        args.AddRange(options);
        args.Add(Q(output));

        var command = "ffmpeg " + string.Join(" ", args);
        var explanation = $"This command will {string.Join(", ", done)} and write {Path.GetFileName(output)}.";
        return JsonSerializer.Serialize(new { command, explanation });
    }

    static string Q(string path) => "\"" + path + "\"";

    /// <summary>Seconds or [hh:]mm:ss[.ff] as ffmpeg takes them; null when it is neither.</summary>
    static string? Time(string text)
    {
        text = text.TrimEnd('.');
        return Regex.IsMatch(text, @"^(\d+:){0,2}\d+(\.\d+)?$") ? text : null;
    }
}
