/*
 * Exposes the application's persisted settings and package identity as static properties that any
 * part of the program can read or write. Most properties go through a SettingsAccessor resolved
 * from the IOC container. They store plain text with ToString on write and convert it back to
 * bool, int, uint, double or float on read. Others use Preferences, UrlService, SettingService or
 * CompressedStorage instead. A large group of Is...App flags checks substrings of
 * AppInfo.PackageFamilyName, and many defaults branch on those flags, so one key can have
 * different defaults in different packages. Several text settings treat an empty value or the word
 * Automatic as "no explicit choice" and return null. Values are not cached in this class, so every
 * read goes back to its store and sees the latest write.
 */
namespace WhisperUI;
using Windows.UI.Popups;
public static partial class AppGlobalSettings
{
    /// <summary>
    /// Set on the first read of CurrentSettingsAccessor and reused after that. Properties further
    /// down call IOC.Container.GetInstance directly, do not use this field, and get whatever
    /// instance the container registration hands out.
    /// </summary>
    private static SettingsAccessor? _settingsAccessor;
    /// <summary>
    /// Static change notification shared by every setting. The sender is not consistent:
    /// RaisePropertyChanged and the translator language setters pass null, while TTSVolume and the
    /// notepad, float-window and image-generation setters pass the settings accessor. Handlers
    /// should rely only on PropertyName. Most setters raise nothing at all.
    /// </summary>
    public static event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// Raises PropertyChanged once per supplied name, in argument order, always with a null sender.
    /// An empty array raises nothing. This lets code announce changes made through setters that do
    /// not notify; for example, passing nameof(AutoSync) and nameof(Email) fires two separate
    /// events.
    /// </summary>
    public static void RaisePropertyChanged(params string[] names)
    {
        foreach (var item in names) PropertyChanged?.Invoke(null, new PropertyChangedEventArgs(item));
    }


    /// <summary>
    /// Lazily resolves the SettingsAccessor from the container on first use and keeps it in
    /// _settingsAccessor, so nearly every property below shares one instance. No code in this class
    /// clears the field, so a container registration replaced after the first read is not picked up
    /// here.
    /// </summary>
    public static SettingsAccessor CurrentSettingsAccessor
    {
        get
        {
            // The null check and the assignment are not synchronised, so concurrent first reads
            // can each resolve an instance; the last assignment is the one kept.
            if (_settingsAccessor == null) _settingsAccessor = IOC.Container.GetInstance<SettingsAccessor>();
            return _settingsAccessor!;
        }
    }

    /// <summary>
    /// The storage key is the property name produced by nameof, as in most properties here, so
    /// renaming a property changes its key and saved values under the old name are no longer read.
    /// </summary>
    public static int NewProjectNumber
    {
        // Returns 1 when nothing is stored. int.Parse throws FormatException for text that is not
        // a whole number, such as an empty string or 2.5, so this getter depends on the stored
        // text being written by this setter.
        get => int.Parse(CurrentSettingsAccessor.GetValue(nameof(NewProjectNumber), 1.ToString()));
        set => CurrentSettingsAccessor.SetValue(nameof(NewProjectNumber), value.ToString());

    }

    /// <summary>
    /// Chooses a model file in two steps. An explicit ModelFilePathForLLM wins when it is non-empty
    /// and the file exists. Otherwise LlamaModelsFolder is joined with WhisperModelName, and that
    /// path is returned only if the file is on disk. Null means neither candidate exists.
    /// </summary>
    public static string? GetLlamaModelPath
    {
        get
        {
            if (ModelFilePathForLLM.IsNotEmptyItems() && File.Exists(ModelFilePathForLLM)) return ModelFilePathForLLM;
            else if (LlamaModelsFolder.IsNotEmptyItems() && WhisperModelName.IsNotEmptyItems())
            {
                // For example, a models folder ending in models and a WhisperModelName of
                // ggml-small.bin give a path ending in models\ggml-small.bin. Evaluating
                // LlamaModelsFolder in the condition above may already have created that folder.
                var modelPath = Path.Combine(LlamaModelsFolder!, WhisperModelName);
                if (File.Exists(modelPath)) return modelPath;
            }
            return null;
        }
    }
    /// <summary>
    /// Returns the user's save location when UseSaveLocation is on (its default is true) and
    /// SaveLocationPath names a directory that currently exists. Otherwise it falls back to a
    /// models subfolder of the app's local cache folder, so the result is never null.
    /// </summary>
    public static string LlamaModelsFolder
    {
        get
        {
            if (UseSaveLocation && SaveLocationPath.IsNotEmptyItems() && Directory.Exists(SaveLocationPath)) return SaveLocationPath;
            var modelsFolder = Path.Combine(ApplicationData.Current.LocalCacheFolder.Path, "models");
            // Creates the fallback folder on demand so callers can write into the returned path
            // right away. Any exception from Directory.CreateDirectory passes straight out of this
            // getter.
            if (!Directory.Exists(modelsFolder)) Directory.CreateDirectory(modelsFolder);
            return modelsFolder;
        }
    }
    /// <summary>
    /// Returns 100 when unset, and int.Parse throws on non-integer text. The setter writes first
    /// and then raises PropertyChanged with the accessor as sender, so a handler that reads
    /// TTSVolume sees the new value.
    /// </summary>
    public static int TTSVolume
    {
        get => int.Parse(CurrentSettingsAccessor.GetValue(nameof(TTSVolume), 100.ToString()));
        set
        {
            CurrentSettingsAccessor.SetValue(nameof(TTSVolume), value.ToString());
            PropertyChanged?.Invoke(CurrentSettingsAccessor, new PropertyChangedEventArgs(nameof(TTSVolume)));
        }

    }

    public static double PhotoMakerStyleRatio
    {
        // An empty stored value becomes 10 before conversion, and a null from AsDouble is also
        // turned into 10 by the ?? operator. So for the cases handled here the result is always a
        // number, and a stored 2.5 is returned as 2.5.
        get => (CurrentSettingsAccessor.GetValue(nameof(PhotoMakerStyleRatio)).IfEmptyUse("10").AsDouble()) ?? 10;
        set => CurrentSettingsAccessor.SetValue(nameof(PhotoMakerStyleRatio), value.ToString());

    }

    /// <summary>
    /// Boolean settings are written with bool.ToString, which produces True or False. They are read
    /// back with GetBool, which receives the default shown here (false) for when nothing has been
    /// stored.
    /// </summary>
    public static bool PhotoMakerIsAsian
    {
        get => CurrentSettingsAccessor.GetBool(nameof(PhotoMakerIsAsian), false);
        set => CurrentSettingsAccessor.SetValue(nameof(PhotoMakerIsAsian), value.ToString());

    }
    public static string PhotoMakerGenderSelection
    {
        // The fallback girl is used whenever the stored text is empty, which includes the case
        // where the setter was given an empty string.
        get => CurrentSettingsAccessor.GetValue(nameof(PhotoMakerGenderSelection)).IfEmptyUse("girl");
        set => CurrentSettingsAccessor.SetValue(nameof(PhotoMakerGenderSelection), value);
    }



    /// <summary>
    /// No default is passed to GetValue here, so what a missing key returns depends entirely on the
    /// accessor. The setter forwards null or empty values unchanged.
    /// </summary>
    public static string? UserID
    {
        get => CurrentSettingsAccessor.GetValue(nameof(UserID));
        set => CurrentSettingsAccessor.SetValue(nameof(UserID), value);
    }

    public static string? ProfileIcon
    {
        get => CurrentSettingsAccessor.GetValue(nameof(ProfileIcon));
        set => CurrentSettingsAccessor.SetValue(nameof(ProfileIcon), value);
    }


    public static bool ShakeEnabled
    {
        get => CurrentSettingsAccessor.GetBool(nameof(ShakeEnabled), false);
        set => CurrentSettingsAccessor.SetValue(nameof(ShakeEnabled), value.ToString());
    }


    public static bool SpeakNatural
    {
        get => CurrentSettingsAccessor.GetBool(nameof(SpeakNatural), false);
        set => CurrentSettingsAccessor.SetValue(nameof(SpeakNatural), value.ToString());
    }

    public static bool ShowWordRoot
    {
        get => CurrentSettingsAccessor.GetBool(nameof(ShowWordRoot), false);
        set => CurrentSettingsAccessor.SetValue(nameof(ShowWordRoot), value.ToString());
    }

    public static bool ShowOneExamples
    {
        get => CurrentSettingsAccessor.GetBool(nameof(ShowOneExamples), false);
        set => CurrentSettingsAccessor.SetValue(nameof(ShowOneExamples), value.ToString());
    }

    public static bool ShakeLevelStrong
    {
        get => CurrentSettingsAccessor.GetBool(nameof(ShakeLevelStrong), false);
        set => CurrentSettingsAccessor.SetValue(nameof(ShakeLevelStrong), value.ToString());
    }

    public static bool ShowAntonyms
    {
        get => CurrentSettingsAccessor.GetBool(nameof(ShowAntonyms), false);
        set => CurrentSettingsAccessor.SetValue(nameof(ShowAntonyms), value.ToString());
    }

    public static bool AudoPlayAudio
    {
        get => CurrentSettingsAccessor.GetBool(nameof(AudoPlayAudio), false);
        set => CurrentSettingsAccessor.SetValue(nameof(AudoPlayAudio), value.ToString());
    }

    /// <summary>
    /// Defaults to true, unlike most neighbouring display flags, so a profile that has never saved
    /// this key shows examples.
    /// </summary>
    public static bool ShowExamples
    {
        get => CurrentSettingsAccessor.GetBool(nameof(ShowExamples), true);
        set => CurrentSettingsAccessor.SetValue(nameof(ShowExamples), value.ToString());
    }

    /// <summary>
    /// Also defaults to true when nothing is stored.
    /// </summary>
    public static bool AutoSkip
    {
        get => CurrentSettingsAccessor.GetBool(nameof(AutoSkip), true);
        set => CurrentSettingsAccessor.SetValue(nameof(AutoSkip), value.ToString());
    }

    public static int LastLevelIndex
    {
        // Parses with int.Parse and a default of 0. Stored text that is not an integer throws
        // instead of falling back.
        get => int.Parse(CurrentSettingsAccessor.GetValue(nameof(LastLevelIndex), "0"));
        set => CurrentSettingsAccessor.SetValue(nameof(LastLevelIndex), value.ToString());
    }

    public static int Level
    {
        // Returns -1 when nothing is stored, which lies outside the range of non-negative index
        // values; any stored integer, including 0, is returned as is.
        get => int.Parse(CurrentSettingsAccessor.GetValue(nameof(Level), "-1"));
        set => CurrentSettingsAccessor.SetValue(nameof(Level), value.ToString());
    }

    public static string? Password
    {
        get => CurrentSettingsAccessor.GetValue(nameof(Password));
        set => CurrentSettingsAccessor.SetValue(nameof(Password), value);
    }

    /// <summary>
    /// Defaults to true, so an unset profile reviews everything.
    /// </summary>
    public static bool ReviewAll
    {
        get => CurrentSettingsAccessor.GetBool(nameof(ReviewAll), true);
        set => CurrentSettingsAccessor.SetValue(nameof(ReviewAll), value.ToString());
    }

    public static bool AutoSync
    {
        get => CurrentSettingsAccessor.GetBool(nameof(AutoSync), false);
        set => CurrentSettingsAccessor.SetValue(nameof(AutoSync), value.ToString());
    }

    public static string? Email
    {
        get => CurrentSettingsAccessor.GetValue(nameof(Email));
        set => CurrentSettingsAccessor.SetValue(nameof(Email), value);
    }


    public static string? LastIndexOrBookId
    {
        get => CurrentSettingsAccessor.GetValue(nameof(LastIndexOrBookId));
        set => CurrentSettingsAccessor.SetValue(nameof(LastIndexOrBookId), value);
    }

    public static string? AISSSHHost
    {
        get => CurrentSettingsAccessor.GetValue(nameof(AISSSHHost));
        set => CurrentSettingsAccessor.SetValue(nameof(AISSSHHost), value);
    }

    /// <summary>
    /// Defaults to 22 when unset. int.Parse throws on any stored text that is not an integer,
    /// including an empty string written through a path other than this setter.
    /// </summary>
    public static int AISSSHPort
    {
        get => int.Parse(CurrentSettingsAccessor.GetValue(nameof(AISSSHPort), "22"));
        set => CurrentSettingsAccessor.SetValue(nameof(AISSSHPort), value.ToString());
    }

    public static string? AISSSHUsername
    {
        get => CurrentSettingsAccessor.GetValue(nameof(AISSSHUsername));
        set => CurrentSettingsAccessor.SetValue(nameof(AISSSHUsername), value);
    }

    public static string? AISSSHPassword
    {
        get => CurrentSettingsAccessor.GetValue(nameof(AISSSHPassword));
        set => CurrentSettingsAccessor.SetValue(nameof(AISSSHPassword), value);
    }

    /// <summary>
    /// Kept in its own CompressedStorage slot under the key IDS, not in the settings accessor, and
    /// a new CompressedStorage object is built on every get and set. A missing value reads as an
    /// empty string, and assigning null stores an empty string, so callers never receive null.
    /// </summary>
    public static string ID
    {
        get => new CompressedStorage(CompressedStorage.Storage.ID).TryGet<string>("IDS") ?? string.Empty;
        set => new CompressedStorage(CompressedStorage.Storage.ID).TrySet<string>("IDS", value ?? string.Empty);
    }

    public static int ProfileID
    {
        // An empty stored value is replaced with 0 before int.Parse runs, so a blank entry gives 0
        // rather than an exception. Non-numeric text still throws.
        get => int.Parse(CurrentSettingsAccessor.GetValue(nameof(ProfileID)).IfEmptyUse("0"));
        set => CurrentSettingsAccessor.SetValue(nameof(ProfileID), value.ToString());
    }

    public static bool TTSForceCPU
    {
        get => CurrentSettingsAccessor.GetBool(nameof(TTSForceCPU), false);
        set => CurrentSettingsAccessor.SetValue(nameof(TTSForceCPU), value.ToString());
    }

    public static double TTSVoiceSpeed
    {
        // Defaults to 1.0. The ?. and ?? operators turn a null from GetValue or from AsDouble into
        // 1.0, so for example a stored 1.25 gives 1.25 and an unusable value gives 1.0.
        get => CurrentSettingsAccessor.GetValue(nameof(TTSVoiceSpeed), "1.0")?.AsDouble() ?? 1.0;
        set => CurrentSettingsAccessor.SetValue(nameof(TTSVoiceSpeed), value.ToString());
    }

    /// <summary>
    /// Read-only here, and parsed with int.TryParse instead of int.Parse. Missing or non-integer
    /// text such as 1.5 therefore yields 0 rather than throwing.
    /// </summary>
    public static int TTSCumulativeDelay
    {
        get
        {
            if (int.TryParse(CurrentSettingsAccessor.GetValue(nameof(TTSCumulativeDelay), "0"), out int cumulativeTimeout))
            {
                return cumulativeTimeout;
            }
            return 0;
        }
    }

    public static string TTSVoiceSpokenLanguage
    {
        // Falls back to en whenever the stored text is empty.
        get => CurrentSettingsAccessor.GetValue(nameof(TTSVoiceSpokenLanguage)).IfEmptyUse("en");
        set => CurrentSettingsAccessor.SetValue(nameof(TTSVoiceSpokenLanguage), value);
    }

    public static bool TTSOverrideModel
    {
        get => CurrentSettingsAccessor.GetBool(nameof(TTSOverrideModel), false);
        set => CurrentSettingsAccessor.SetValue(nameof(TTSOverrideModel), value.ToString());
    }

    /// <summary>
    /// Reading and writing are not symmetric. The getter returns TTSVoiceOverrideModelName whenever
    /// TTSOverrideModel is true and that name is non-empty, while the setter always writes the base
    /// key. Setting a new model name therefore has no visible effect until the override is turned
    /// off or cleared. With no override and no stored value, the built-in model path is returned.
    /// </summary>
    public static string TTSVoiceModelName
    {
        get
        {
            if (TTSOverrideModel && TTSVoiceOverrideModelName.IsNotEmptyItems()) return TTSVoiceOverrideModelName;
            return CurrentSettingsAccessor.GetValue(nameof(TTSVoiceModelName)).IfEmptyUse("tts_models/multilingual/multi-dataset/xtts_v2");
        }
        set => CurrentSettingsAccessor.SetValue(nameof(TTSVoiceModelName), value);
    }

    public static string? TTSVoiceOverrideModelName
    {
        get => CurrentSettingsAccessor.GetValue(nameof(TTSVoiceOverrideModelName));
        set => CurrentSettingsAccessor.SetValue(nameof(TTSVoiceOverrideModelName), value);
    }

    public static string? TTSAccessToken
    {
        get => CurrentSettingsAccessor.GetValue(nameof(TTSAccessToken));
        set => CurrentSettingsAccessor.SetValue(nameof(TTSAccessToken), value);
    }
    public static string? TTSVoiceEmotion
    {
        get => CurrentSettingsAccessor.GetValue(nameof(TTSVoiceEmotion));
        set => CurrentSettingsAccessor.SetValue(nameof(TTSVoiceEmotion), value);
    }

    public static string? TTSVoiceCloningFilePath
    {
        get => CurrentSettingsAccessor.GetValue(nameof(TTSVoiceCloningFilePath));
        set => CurrentSettingsAccessor.SetValue(nameof(TTSVoiceCloningFilePath), value);
    }

    public static string? TTSFastTTSItem
    {
        // When nothing is stored, returns the voice identifier passed as the default to GetValue.
        get => CurrentSettingsAccessor.GetValue(nameof(TTSFastTTSItem), "en_GB-alan-medium");
        set => CurrentSettingsAccessor.SetValue(nameof(TTSFastTTSItem), value);
    }

    /// <summary>
    /// Has no setter, so its value comes only from code that writes the same key through the
    /// accessor directly. The same holds for TextBreakdownString.
    /// </summary>
    public static string? TextBreakdownMethod
    {
        get => CurrentSettingsAccessor.GetValue(nameof(TextBreakdownMethod));
    }

    public static string? TextBreakdownString
    {
        get => CurrentSettingsAccessor.GetValue(nameof(TextBreakdownString));
    }

    public static string? TTSFastTTSItemSpeakerFilePath
    {
        get => CurrentSettingsAccessor.GetValue(nameof(TTSFastTTSItemSpeakerFilePath));
        set => CurrentSettingsAccessor.SetValue(nameof(TTSFastTTSItemSpeakerFilePath), value);
    }

    public static bool NotepadWordWrap
    {
        get => CurrentSettingsAccessor.GetBool(nameof(NotepadWordWrap), false);
        // Writes the value first and then raises PropertyChanged with the accessor as sender, so
        // handlers that read NotepadWordWrap during the event see the new value.
        // NotepadAutoLanguage below follows the same order.
        set
        {
            CurrentSettingsAccessor.SetValue(nameof(NotepadWordWrap), value.ToString());
            PropertyChanged?.Invoke(CurrentSettingsAccessor, new PropertyChangedEventArgs(nameof(NotepadWordWrap)));
        }
    }

    public static bool NotepadAutoLanguage
    {
        get => CurrentSettingsAccessor.GetBool(nameof(NotepadAutoLanguage), false);
        set
        {
            CurrentSettingsAccessor.SetValue(nameof(NotepadAutoLanguage), value.ToString());
            PropertyChanged?.Invoke(CurrentSettingsAccessor, new PropertyChangedEventArgs(nameof(NotepadAutoLanguage)));
        }
    }

    public static bool TTSAskedChangedFolder
    {
        get => CurrentSettingsAccessor.GetBool(nameof(TTSAskedChangedFolder), false);
        set => CurrentSettingsAccessor.SetValue(nameof(TTSAskedChangedFolder), value.ToString());
    }

    public static string? WhisperSourceLanguage
    {
        get => CurrentSettingsAccessor.GetValue(nameof(WhisperSourceLanguage));
        set => CurrentSettingsAccessor.SetValue(nameof(WhisperSourceLanguage), value);
    }

    public static string? WhisperSourceMaxLen
    {
        get => CurrentSettingsAccessor.GetValue(nameof(WhisperSourceMaxLen));
        set => CurrentSettingsAccessor.SetValue(nameof(WhisperSourceMaxLen), value);
    }

    public static string? LanguageIso6392
    {
        // Returns eng when the key is absent.
        get => CurrentSettingsAccessor.GetValue(nameof(LanguageIso6392), "eng");
        set => CurrentSettingsAccessor.SetValue(nameof(LanguageIso6392), value);
    }

    /// <summary>
    /// Both the WhisperUI branch and the final return yield Acrylic, so only the voice assistant
    /// package gets a different default, SoundSinusWave.
    /// </summary>
    private static string? DefaultSystemBackdrops
    {
        get
        {
            if (IsVoiceAssistantApp) return "SoundSinusWave";
            else if (IsWhisperUIApp) return "Acrylic";
            return "Acrylic";
        }
    }

    /// <summary>
    /// A stored value wins. An empty one is replaced by DefaultSystemBackdrops, which is worked out
    /// again from the package flags on every read.
    /// </summary>
    public static string? SystemBackdrops => CurrentSettingsAccessor.GetValue(nameof(SystemBackdrops)).IfEmptyUse(DefaultSystemBackdrops);

    /// <summary>
    /// Uses the Automatic convention shared by many properties below. An empty stored value is
    /// treated as Automatic, and Automatic in any letter case returns null, meaning no explicit
    /// choice was stored. Any other text, such as mp4, is returned unchanged and not validated
    /// here.
    /// </summary>
    public static string? YtDlpPreferFormat
    {
        get
        {
            // Reads the PreferFormat key, which HeicStudioPreferFormat also reads. The two
            // properties differ only in what Automatic becomes: null here, png there.
            var val = CurrentSettingsAccessor.GetValue("PreferFormat").IfEmptyUse("Automatic");
            if (val.IsEqualToInsensitive("Automatic")) return null;
            return val;
        }
    }

    /// <summary>
    /// Never returns null: an empty value or Automatic resolves to jpg, and anything else stored
    /// under ImageFormat is returned as written.
    /// </summary>
    public static string ImageConversionStudioPreferFormat
    {
        get
        {
            var val = CurrentSettingsAccessor.GetValue("ImageFormat").IfEmptyUse("Automatic");
            if (val.IsEqualToInsensitive("Automatic")) return "jpg";
            return val;
        }
    }
    public static string HeicStudioPreferFormat
    {
        get
        {
            var val = CurrentSettingsAccessor.GetValue("PreferFormat").IfEmptyUse("Automatic");
            if (val.IsEqualToInsensitive("Automatic")) return "png";
            return val;
        }
    }

    /// <summary>
    /// Same Automatic convention as above. The resolution stays text, so the caller interprets
    /// values such as 1080 or 720.
    /// </summary>
    public static string? YtDlpPreferResolution
    {
        get
        {
            var val = CurrentSettingsAccessor.GetValue("PreferResolution").IfEmptyUse("Automatic");
            if (val.IsEqualToInsensitive("Automatic")) return null;
            return val;
        }
    }

    /// <summary>
    /// Returns the stored text unparsed, for example 44100, or null for Automatic or empty.
    /// AudioBitRate below behaves the same way.
    /// </summary>
    public static string? AudioSamplingRate
    {
        get
        {
            var val = CurrentSettingsAccessor.GetValue("AudioSamplingRate").IfEmptyUse("Automatic");
            if (val.IsEqualToInsensitive("Automatic")) return null;
            return val;
        }
    }

    public static string? AudioBitRate
    {
        get
        {
            var val = CurrentSettingsAccessor.GetValue("AudioBitRate").IfEmptyUse("Automatic");
            if (val.IsEqualToInsensitive("Automatic")) return null;
            return val;
        }
    }

    /// <summary>
    /// The podcast download settings are stored under keys shaped like command-line flags, such as
    /// --episode-template and --offset. This property and the other text-valued ones in the group
    /// return the stored text as is, possibly null.
    /// </summary>
    public static string? PodcastDlEpisodeTemplate
    {
        get
        {
            return CurrentSettingsAccessor.GetValue("--episode-template");
        }
    }
    public static int PodcastDlOffset
    {
        get
        {
            // Converts through AsDouble and then casts to int, which truncates toward zero: a
            // stored 2.9 gives 2 and -1.5 gives -1. A null from GetValue or AsDouble gives 0.
            return (int)(CurrentSettingsAccessor.GetValue("--offset")?.AsDouble() ?? 0);
        }
    }
    public static int PodcastDlLimit
    {
        get
        {
            return (int)(CurrentSettingsAccessor.GetValue("--limit")?.AsDouble() ?? 0);
        }
    }

    public static int PodcastDlThreads
    {
        get
        {
            // Same conversion as PodcastDlOffset but with a fallback of 1 thread, so a missing key
            // never produces zero threads here.
            return (int)(CurrentSettingsAccessor.GetValue("--threads")?.AsDouble() ?? 1);
        }
    }
    public static int PodcastDlAttempts
    {
        get
        {
            // Falls back to 3 attempts when the key is missing or AsDouble yields null. A stored 0
            // is returned as 0.
            return (int)(CurrentSettingsAccessor.GetValue("--attempts")?.AsDouble() ?? 3);
        }
    }

    public static string? PodcastDlAfter
    {
        get
        {
            return CurrentSettingsAccessor.GetValue("--after");
        }
    }

    public static string? PodcastDlBefore
    {
        get
        {
            return CurrentSettingsAccessor.GetValue("--before");
        }
    }
    public static bool PodcastDlReverse
    {
        get
        {
            // Boolean flag stored under the literal --reverse key; it defaults to false, as does
            // --override below.
            return CurrentSettingsAccessor.GetBool("--reverse", false);
        }
    }

    public static string? PodcastDlArchive
    {
        get
        {
            return CurrentSettingsAccessor.GetValue("--archive");
        }
    }

    public static bool PodcastDlOverride
    {
        get
        {
            return CurrentSettingsAccessor.GetBool("--override", false);
        }
    }

    public static string? PodcastDlEpisodeRegex
    {
        get
        {
            return CurrentSettingsAccessor.GetValue("--episode-regex");
        }
    }

    public static string? PodcastDlEpisodeSourceOrder
    {
        get
        {
            return CurrentSettingsAccessor.GetValue("--episode-source-order");
        }
    }
    public static string? YtDlpPreferCodec
    {
        get
        {
            var val = CurrentSettingsAccessor.GetValue("PreferCodec").IfEmptyUse("Automatic");
            if (val.IsEqualToInsensitive("Automatic")) return null;
            return val;
        }
    }

    public static string? YtDlpPreferHeight
    {
        get
        {
            var val = CurrentSettingsAccessor.GetValue("PreferHeight").IfEmptyUse("Automatic");
            if (val.IsEqualToInsensitive("Automatic")) return null;
            return val;
        }
    }

    public static string? TranscodeVideoFrameRate
    {
        get
        {
            var val = CurrentSettingsAccessor.GetValue("VideoFrameRate").IfEmptyUse("Automatic");
            if (val.IsEqualToInsensitive("Automatic")) return null;
            return val;
        }
    }

    public static string? TranscodeExtraSplitter
    {
        get
        {
            var val = CurrentSettingsAccessor.GetValue("TranscodeExtraSplitter").IfEmptyUse("Automatic");
            if (val.IsEqualToInsensitive("Automatic")) return null;
            return val;
        }
    }

    public static string? TranscodeExtra
    {
        get
        {
            var val = CurrentSettingsAccessor.GetValue("TranscodeExtra").IfEmptyUse("Automatic");
            if (val.IsEqualToInsensitive("Automatic")) return null;
            return val;
        }
    }

    public static string TranscodeVideoFormat
    {
        get
        {
            // Never null. An empty value gives mp4 for the video-upscaler package identities and
            // mkv for every other package.
            return CurrentSettingsAccessor.GetValue("VideoFormat").IfEmptyUse(IsAIVideoUpscalerApp ? "mp4" : "mkv");
        }
    }
    public static string TranscodeVideoEncoder
    {
        get
        {
            // The fallback encoder is chosen in priority order. libx264 is used for the video
            // upscaler. h264_videotoolbox is used when IsSkiaMacOSApp, which is a constant false
            // in this class. libx265 is used when the OS is Linux. hevc_nvenc is used otherwise. A
            // stored value overrides all of these.
            return CurrentSettingsAccessor.GetValue("VideoEncoder").IfEmptyUse(IsAIVideoUpscalerApp ? "libx264" : IsSkiaMacOSApp ? "h264_videotoolbox" : OperatingSystem.IsLinux() ? "libx265" : "hevc_nvenc");
        }
    }

    public static string? TranscodeAudioEncoder
    {
        get
        {
            // Unlike its neighbours, an empty value falls back to copy rather than Automatic. Null
            // is therefore returned only when Automatic was stored explicitly.
            var val = CurrentSettingsAccessor.GetValue("AudioEncoder").IfEmptyUse("copy");
            if (val.IsEqualToInsensitive("Automatic")) return null;
            return val;
        }
    }

    public static string? TranscodePreset
    {
        get
        {
            // Same Automatic convention; an explicit preset name is returned as stored.
            var val = CurrentSettingsAccessor.GetValue("TranscodePreset").IfEmptyUse("Automatic");
            if (val.IsEqualToInsensitive("Automatic")) return null;
            return val;
        }
    }

    public static string? YtDlpPostProcessingAudioFormat
    {
        get
        {
            var val = CurrentSettingsAccessor.GetValue("AudioFormat").IfEmptyUse("Automatic");
            // Automatic resolves to mp3 for packages where IsYtDlpMusicApp or IsAacStudioApp
            // holds, and to null for every other package. Explicit formats are passed through
            // unchanged.
            if (val.IsEqualToInsensitive("Automatic"))
            {
                if (IsYtDlpMusicApp) return "mp3";
                else if (IsAacStudioApp) return "mp3";
                return null;
            }
            return val;
        }
    }

    public static string? YtDlpPostProcessingAudioTrack
    {
        get
        {
            // Returns the stored track text, or null for Automatic or empty.
            var val = CurrentSettingsAccessor.GetValue("AudioTrack").IfEmptyUse("Automatic");
            if (val.IsEqualToInsensitive("Automatic")) return null;
            return val;
        }
    }
    public static bool YtDlpWriteSubs
    {
        get => CurrentSettingsAccessor.GetBool(nameof(YtDlpWriteSubs), false);
        set => CurrentSettingsAccessor.SetValue(nameof(YtDlpWriteSubs), value.ToString());
    }

    public static bool YtDlpWriteAutoSubs
    {
        get => CurrentSettingsAccessor.GetBool(nameof(YtDlpWriteAutoSubs), false);
        set => CurrentSettingsAccessor.SetValue(nameof(YtDlpWriteAutoSubs), value.ToString());
    }
    public static string? YtDlpSubLangs
    {
        get
        {
            // Apart from the Automatic rule, accepts a special value handled just below. Any other
            // text, such as en,fr, is returned as a literal language list.
            var val = CurrentSettingsAccessor.GetValue("YtDlpSubLangs").IfEmptyUse("Automatic");
            if (val.IsEqualToInsensitive("Automatic")) return null;
            // The exact lowercase text mine, compared with ==, asks for the current UI culture's
            // two-letter language name; a UI culture of de-DE yields de. An exception while
            // reading the culture is written to Debug output, and then null is returned.
            if (val == "mine")
            {
                try
                {
                    var lang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                    if (lang.IsNotEmptyItems()) return lang;
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex);
                }
                return null;
            }
            return val;
        }
    }

    public static string? YtDlpSubFormat
    {
        get
        {
            var val = CurrentSettingsAccessor.GetValue("YtDlpSubFormat").IfEmptyUse("Automatic");
            if (val.IsEqualToInsensitive("Automatic")) return null;
            return val;
        }
    }
    public static string? YtDlpConvertSubs
    {
        get
        {
            var val = CurrentSettingsAccessor.GetValue("YtDlpConvertSubs").IfEmptyUse("Automatic");
            if (val.IsEqualToInsensitive("Automatic")) return null;
            return val;
        }
    }
    public static bool ConvertToMono
    {
        get => CurrentSettingsAccessor.GetBool(nameof(ConvertToMono), false);
    }

    public static bool WindowAlwaysOnTop
    {
        // When the key is missing, the default is IsInstantMicToTextApp, evaluated on every read.
        // Only that package starts with the window pinned on top.
        get => CurrentSettingsAccessor.GetBool(nameof(WindowAlwaysOnTop), IsInstantMicToTextApp);
        set => CurrentSettingsAccessor.SetValue(nameof(WindowAlwaysOnTop), value.ToString());
    }

    public static bool LaunchLlamaServer
    {
        // Defaults to true, so the server is started unless a false value has been stored.
        get => CurrentSettingsAccessor.GetBool(nameof(LaunchLlamaServer), true);
        set => CurrentSettingsAccessor.SetValue(nameof(LaunchLlamaServer), value.ToString());
    }

    public static string? LlamaModelFilePath
    {
        // Returns an empty string rather than null when unset, as do the other Llama path and
        // argument settings below. Callers can test for emptiness without a null check.
        get => CurrentSettingsAccessor.GetValue(nameof(LlamaModelFilePath), "");
        set => CurrentSettingsAccessor.SetValue(nameof(LlamaModelFilePath), value);
    }

    public static string? LlamaVisionFilePath
    {
        get => CurrentSettingsAccessor.GetValue(nameof(LlamaVisionFilePath), "");
        set => CurrentSettingsAccessor.SetValue(nameof(LlamaVisionFilePath), value);
    }

    public static string? LlamaServerExePath
    {
        get => CurrentSettingsAccessor.GetValue(nameof(LlamaServerExePath), "");
        set => CurrentSettingsAccessor.SetValue(nameof(LlamaServerExePath), value);
    }

    public static bool LlamaVisionEnabled
    {
        get => CurrentSettingsAccessor.GetBool(nameof(LlamaVisionEnabled), true);
        set => CurrentSettingsAccessor.SetValue(nameof(LlamaVisionEnabled), value.ToString());
    }

    public static string? LlamaContextSize
    {
        // Context size and GPU layer count are kept as raw text, not parsed here, so an empty
        // string stands for "not specified".
        get => CurrentSettingsAccessor.GetValue(nameof(LlamaContextSize), "");
        set => CurrentSettingsAccessor.SetValue(nameof(LlamaContextSize), value);
    }

    public static string? LlamaGpuLayers
    {
        get => CurrentSettingsAccessor.GetValue(nameof(LlamaGpuLayers), "");
        set => CurrentSettingsAccessor.SetValue(nameof(LlamaGpuLayers), value);
    }

    public static string? LlamaExtraArgs
    {
        get => CurrentSettingsAccessor.GetValue(nameof(LlamaExtraArgs), "");
        set => CurrentSettingsAccessor.SetValue(nameof(LlamaExtraArgs), value);
    }

    public static bool LlamaDebugMode
    {
        get => CurrentSettingsAccessor.GetBool(nameof(LlamaDebugMode), false);
        set => CurrentSettingsAccessor.SetValue(nameof(LlamaDebugMode), value.ToString());
    }

    public static string LlamaRuntime
    {
        // Defaults to cpu-x64 when nothing is stored; the value is not checked against the
        // available runtimes here.
        get => CurrentSettingsAccessor.GetValue(nameof(LlamaRuntime), "cpu-x64");
        set => CurrentSettingsAccessor.SetValue(nameof(LlamaRuntime), value);
    }

    public static bool LlamaMtpEnabled
    {
        get => CurrentSettingsAccessor.GetBool(nameof(LlamaMtpEnabled), false);
        set => CurrentSettingsAccessor.SetValue(nameof(LlamaMtpEnabled), value.ToString());
    }

    /// <summary>
    /// These Sx settings use literal keys that match their property names. They default to local,
    /// false and empty strings respectively.
    /// </summary>
    public static string SxProvider
    {
        get => CurrentSettingsAccessor.GetValue("SxProvider", "local");
        set => CurrentSettingsAccessor.SetValue("SxProvider", value);
    }

    public static bool SxFirstRunComplete
    {
        get => CurrentSettingsAccessor.GetBool("SxFirstRunComplete", false);
        set => CurrentSettingsAccessor.SetValue("SxFirstRunComplete", value.ToString());
    }

    public static string SxOpenAIBaseUrl
    {
        get => CurrentSettingsAccessor.GetValue("SxOpenAIBaseUrl", "");
        set => CurrentSettingsAccessor.SetValue("SxOpenAIBaseUrl", value);
    }

    public static string SxOpenAIApiKey
    {
        get => CurrentSettingsAccessor.GetValue("SxOpenAIApiKey", "");
        set => CurrentSettingsAccessor.SetValue("SxOpenAIApiKey", value);
    }

    public static bool AutheticationEnabled
    {
        get => CurrentSettingsAccessor.GetBool(nameof(AutheticationEnabled), false);
        set => CurrentSettingsAccessor.SetValue(nameof(AutheticationEnabled), value.ToString());
    }

    /// <summary>
    /// Defaults to true, unlike the authentication flag above it.
    /// </summary>
    public static bool PROBABILITYLIMITEnabled
    {
        get => CurrentSettingsAccessor.GetBool(nameof(PROBABILITYLIMITEnabled), true);
        set => CurrentSettingsAccessor.SetValue(nameof(PROBABILITYLIMITEnabled), value.ToString());
    }

    /// <summary>
    /// Stored under the shorter key KeepOriginalText, not the property name, and defaults to true.
    /// The translator settings that follow also use short literal keys.
    /// </summary>
    public static bool TranslatorKeepOriginalText
    {
        get => CurrentSettingsAccessor.GetBool("KeepOriginalText", true);
        set => CurrentSettingsAccessor.SetValue("KeepOriginalText", value.ToString());
    }

    public static bool TranslatorTranslateTextAtFirstLine
    {
        get => CurrentSettingsAccessor.GetBool("TranslateTextAtFirstLine", false);
        set => CurrentSettingsAccessor.SetValue("TranslateTextAtFirstLine", value.ToString());
    }


    public static bool TranslatorLLMUseGPU
    {
        get => CurrentSettingsAccessor.GetBool(nameof(TranslatorLLMUseGPU), false);
        set => CurrentSettingsAccessor.SetValue(nameof(TranslatorLLMUseGPU), value.ToString());
    }

    public static bool WhisperAlwaysUseCPU
    {
        get => CurrentSettingsAccessor.GetBool(nameof(WhisperAlwaysUseCPU), false);
        set => CurrentSettingsAccessor.SetValue(nameof(WhisperAlwaysUseCPU), value.ToString());
    }

    public static bool WhisperSpeedUp
    {
        get => CurrentSettingsAccessor.GetBool(nameof(WhisperSpeedUp), false);
        set => CurrentSettingsAccessor.SetValue(nameof(WhisperSpeedUp), value.ToString());
    }

    public static bool RenderAsMarkdown
    {
        // The default is the inverse of IsUno5App, read at access time. Setting IsUno5App later
        // therefore changes the default for profiles that never saved this key.
        get => CurrentSettingsAccessor.GetBool(nameof(RenderAsMarkdown), !IsUno5App);
        set => CurrentSettingsAccessor.SetValue(nameof(RenderAsMarkdown), value.ToString());
    }

    public static bool TranslatorLLMAlwaysUseCPU
    {
        get => CurrentSettingsAccessor.GetBool(nameof(TranslatorLLMAlwaysUseCPU), false);
        set => CurrentSettingsAccessor.SetValue(nameof(TranslatorLLMAlwaysUseCPU), value.ToString());
    }

    public static string TranslatorActiveTranslator
    {
        // Returns GROQ when unset. Calling ToString on a string value in the setter returns the
        // same text, and throws if the value is null.
        get => CurrentSettingsAccessor.GetValue("ActiveTranslator", "GROQ");
        set => CurrentSettingsAccessor.SetValue("ActiveTranslator", value.ToString());
    }


    [AISettings]
    public static string? PowershellScriptEnabled
    {
        get => CurrentSettingsAccessor.GetValue(nameof(PowershellScriptEnabled), "");
        set => CurrentSettingsAccessor.SetValue(nameof(PowershellScriptEnabled), value);
    }

    [AISettings]
    public static string? AssistantName
    {
        get => CurrentSettingsAccessor.GetValue(nameof(AssistantName), "");
        set => CurrentSettingsAccessor.SetValue(nameof(AssistantName), value);
    }

    [AISettings]
    public static string? AssistantVoiceGender
    {
        get => CurrentSettingsAccessor.GetValue(nameof(AssistantVoiceGender), "");
        set => CurrentSettingsAccessor.SetValue(nameof(AssistantVoiceGender), value);
    }

    public static string ActiveLLM
    {
        // Defaults to Auto. The three speech selectors below share that default and store whatever
        // text they are given.
        get => CurrentSettingsAccessor.GetValue("ActiveLLM", "Auto");
        set => CurrentSettingsAccessor.SetValue("ActiveLLM", value.ToString());
    }
    public static string ActiveSpeech
    {
        get => CurrentSettingsAccessor.GetValue("ActiveSpeech", "Auto");
        set => CurrentSettingsAccessor.SetValue("ActiveSpeech", value);
    }

    public static string ActiveSpeechListener
    {
        get => CurrentSettingsAccessor.GetValue("ActiveSpeechListener", "Auto");
        set => CurrentSettingsAccessor.SetValue("ActiveSpeechListener", value);
    }

    public static string ActiveSpeechToText
    {
        get => CurrentSettingsAccessor.GetValue("ActiveSpeechToText", "Auto");
        set => CurrentSettingsAccessor.SetValue("ActiveSpeechToText", value.ToString());
    }

    public static string TranslatorTranslateStartTime
    {
        // Start and end both default to 00:00:00. The text is returned unvalidated, so parsing and
        // checking the range are left to the consumer.
        get => CurrentSettingsAccessor.GetValue("TranslateStartTime", "00:00:00");
        set => CurrentSettingsAccessor.SetValue("TranslateStartTime", value.ToString());
    }

    public static string TranslatorTranslateEndTime
    {
        get => CurrentSettingsAccessor.GetValue("TranslateEndTime", "00:00:00");
        set => CurrentSettingsAccessor.SetValue("TranslateEndTime", value.ToString());
    }

    public static string LastUseTTSPythonPort
    {
        get => CurrentSettingsAccessor.GetValue(nameof(LastUseTTSPythonPort), "");
        set => CurrentSettingsAccessor.SetValue(nameof(LastUseTTSPythonPort), value);
    }


    /// <summary>
    /// Stored under TargetLanguage with default zh-Hant. The setter raises PropertyChanged with a
    /// null sender and the property name, not the storage key, as the changed name.
    /// </summary>
    public static string TranslatorTargetLanguage
    {
        get => CurrentSettingsAccessor.GetValue("TargetLanguage", "zh-Hant");
        set
        {
            CurrentSettingsAccessor.SetValue("TargetLanguage", value.ToString());
            PropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(TranslatorTargetLanguage)));
        }
    }

    public static string TranslatorSourceLanguage
    {
        // Defaults to en-US and notifies in the same way as the target language.
        get => CurrentSettingsAccessor.GetValue("SourceLanguage", "en-US");
        set
        {
            CurrentSettingsAccessor.SetValue("SourceLanguage", value.ToString());
            PropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(TranslatorSourceLanguage)));
        }
    }

    public static string TranslatorTargetLanguageOverride
    {
        // Defaults to an empty string, which leaves the override unset. The setter notifies with a
        // null sender.
        get => CurrentSettingsAccessor.GetValue("TargetLanguageOverride", "");
        set
        {
            CurrentSettingsAccessor.SetValue("TargetLanguageOverride", value.ToString());
            PropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(TranslatorTargetLanguageOverride)));
        }
    }

    public static string RegionCodeAlpha2
    {
        // Returns US when unset.
        get => CurrentSettingsAccessor.GetValue(nameof(RegionCodeAlpha2), "US");
        set => CurrentSettingsAccessor.SetValue(nameof(RegionCodeAlpha2), value.ToString());
    }

    /// <summary>
    /// These authentication values have no setters here; they only read keys written elsewhere
    /// through the accessor.
    /// </summary>
    public static string? AutheticationUserName => CurrentSettingsAccessor.GetValue(nameof(AutheticationUserName));
    public static string? AutheticationPassword => CurrentSettingsAccessor.GetValue(nameof(AutheticationPassword));
    public static string? AutheticationHost => CurrentSettingsAccessor.GetValue(nameof(AutheticationHost));
    /// <summary>
    /// AsDouble followed by a cast to int? truncates, so a stored 2222.9 gives 2222. A null from
    /// GetValue or AsDouble gives 22.
    /// </summary>
    public static int AutheticationPort => (int?)CurrentSettingsAccessor.GetValue(nameof(AutheticationPort))?.AsDouble() ?? 22;

    /// <summary>
    /// Delegates to the accessor's own ResetAll. This method does not touch the values kept in
    /// Preferences, SettingService, UrlService or CompressedStorage.
    /// </summary>
    public static void ResetAll()
    {
        CurrentSettingsAccessor.ResetAll();
    }

    public static string WhisperModelName
    {
        // An empty stored name is replaced by defaultWhisperModelName, which is computed again on
        // every read from the package flags.
        get => CurrentSettingsAccessor.GetValue(nameof(WhisperModelName)).IfEmptyUse(defaultWhisperModelName);
        set => CurrentSettingsAccessor.SetValue(nameof(WhisperModelName), value);
    }

    /// <summary>
    /// IsChatVideoApp also makes IsChatPDFApp, and therefore UseLlamaCppServer, true. The first
    /// check is what gives that package the tiny model. Other llama server packages get
    /// ggml-small.bin, and all remaining packages get ggml-tiny.bin.
    /// </summary>
    private static string defaultWhisperModelName
    {
        get
        {
            if (IsChatVideoApp) return "ggml-tiny.bin";
            if (!UseLlamaCppServer) return "ggml-tiny.bin";
            return "ggml-small.bin";
        }
    }

    public static string WhisperSubtitleFormat
    {
        // Falls back to srt whenever the stored text is empty.
        get => CurrentSettingsAccessor.GetValue(nameof(WhisperSubtitleFormat)).IfEmptyUse("srt");
        set => CurrentSettingsAccessor.SetValue(nameof(WhisperSubtitleFormat), value);
    }

    public static string? LicenseExpirationDate
    {
        // IsLicenseActive reads this value with long.TryParse and DateTime.FromBinary, so it is
        // expected to be the decimal text of a DateTime.ToBinary value.
        get => CurrentSettingsAccessor.GetValue(nameof(LicenseExpirationDate));
        set => CurrentSettingsAccessor.SetValue(nameof(LicenseExpirationDate), value);
    }
    public static string? ModelFilePathForLLM
    {
        get => CurrentSettingsAccessor.GetValue(nameof(ModelFilePathForLLM));
        set => CurrentSettingsAccessor.SetValue(nameof(ModelFilePathForLLM), value);
    }

    public static bool UseSaveLocation
    {
        // Defaults to true. LlamaModelsFolder checks it before preferring SaveLocationPath.
        get => CurrentSettingsAccessor.GetBool(nameof(UseSaveLocation), true);
        set => CurrentSettingsAccessor.SetValue(nameof(UseSaveLocation), value.ToString());
    }

    public static bool SaveSubtitleToVideoFolder
    {
        get => CurrentSettingsAccessor.GetBool(nameof(SaveSubtitleToVideoFolder), false);
        set => CurrentSettingsAccessor.SetValue(nameof(SaveSubtitleToVideoFolder), value.ToString());
    }

    public static int ConversationStyleProfileID
    {
        // Defaults to profile 1 for the Phi3Mini and LLAMA2 packages and to profile 0 elsewhere.
        // int.Parse throws on non-integer stored text.
        get => int.Parse(CurrentSettingsAccessor.GetValue(nameof(ConversationStyleProfileID), (IsPhi3MiniApp || IsLLAMA2App) ? 1.ToString() : 0.ToString()));
        set => CurrentSettingsAccessor.SetValue(nameof(ConversationStyleProfileID), value.ToString());
    }

    public static int FasterWhisperProfileID
    {
        get => int.Parse(CurrentSettingsAccessor.GetValue(nameof(FasterWhisperProfileID), 0.ToString()));
        set => CurrentSettingsAccessor.SetValue(nameof(FasterWhisperProfileID), value.ToString());
    }

    public static bool UseChatGPT
    {
        get => CurrentSettingsAccessor.GetBool(nameof(UseChatGPT), false);
        set => CurrentSettingsAccessor.SetValue(nameof(UseChatGPT), value.ToString());
    }

    public static bool XChatGPTChatLLMModelParamsEnabled
    {
        get => CurrentSettingsAccessor.GetBool(nameof(XChatGPTChatLLMModelParamsEnabled), false);
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTChatLLMModelParamsEnabled), value.ToString());
    }
    public static uint? XChatGPTChatLLMModelParamsContextSize
    {
        // A stored 0 is the marker for "not set" and is mapped to null; for example, 4096 gives
        // 4096, while 0 or no value gives null. uint.Parse throws on negative or non-numeric text,
        // such as -1 or an empty string.
        get => uint.Parse(CurrentSettingsAccessor.GetValue(nameof(XChatGPTChatLLMModelParamsContextSize), 0.ToString())) is uint num && num != 0 ? num : null;
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTChatLLMModelParamsContextSize), value?.ToString());
    }

    public static int XChatGPTChatLLMModelParamsMainGpu
    {
        get => int.Parse(CurrentSettingsAccessor.GetValue(nameof(XChatGPTChatLLMModelParamsMainGpu), 0.ToString()));
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTChatLLMModelParamsMainGpu), value.ToString());
    }
    public static int XChatGPTChatLLMModelParamsGpuLayerCount
    {
        // Defaults to 20 layers for this parameter set, while the separate GpuLayerCount below
        // defaults to 0.
        get => int.Parse(CurrentSettingsAccessor.GetValue(nameof(XChatGPTChatLLMModelParamsGpuLayerCount), 20.ToString()));
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTChatLLMModelParamsGpuLayerCount), value.ToString());
    }


    public static int GpuLayerCount
    {
        get => int.Parse(CurrentSettingsAccessor.GetValue(nameof(GpuLayerCount), 0.ToString()));
        set => CurrentSettingsAccessor.SetValue(nameof(GpuLayerCount), value.ToString());
    }


    public static int ButtonSize
    {
        // Button size and the column and row counts default to 120, 8 and 4, and all are parsed
        // with int.Parse.
        get => int.Parse(CurrentSettingsAccessor.GetValue(nameof(ButtonSize), 120.ToString()));
        set => CurrentSettingsAccessor.SetValue(nameof(ButtonSize), value.ToString());
    }


    public static int ColumnsCount
    {
        get => int.Parse(CurrentSettingsAccessor.GetValue(nameof(ColumnsCount), 8.ToString()));
        set => CurrentSettingsAccessor.SetValue(nameof(ColumnsCount), value.ToString());
    }
    public static int RowsCount
    {
        get => int.Parse(CurrentSettingsAccessor.GetValue(nameof(RowsCount), 4.ToString()));
        set => CurrentSettingsAccessor.SetValue(nameof(RowsCount), value.ToString());
    }
    public static uint Threads
    {
        // Stored as unsigned text; 0 is the default and is returned as 0, not mapped to null the
        // way the X-prefixed thread settings are.
        get => uint.Parse(CurrentSettingsAccessor.GetValue(nameof(Threads), 0.ToString()));
        set => CurrentSettingsAccessor.SetValue(nameof(Threads), value.ToString());
    }

    public static uint ContextSize
    {
        get => uint.Parse(CurrentSettingsAccessor.GetValue(nameof(ContextSize), 0.ToString()));
        set => CurrentSettingsAccessor.SetValue(nameof(ContextSize), value.ToString());
    }
    public static uint WindowWidth
    {
        get => uint.Parse(CurrentSettingsAccessor.GetValue(nameof(WindowWidth), 0.ToString()));
        set => CurrentSettingsAccessor.SetValue(nameof(WindowWidth), value.ToString());
    }

    /// <summary>
    /// Starts at 720 by 480, raises the height to 900 for the subtitle downloader, faster TTS and
    /// voice maker packages, then lets any stored WindowWidth or WindowHeight above 0 replace each
    /// dimension on its own.
    /// </summary>
    public static Windows.Foundation.Size PreferWindowSize
    {
        get
        {
            var width = 720.0;
            var height = 480.0;
            if (IsSubtitleDownloaderApp || IsFasterTTSApp || IsVoiceMakerApp)
            {
                height = 900.0;
            }
            // For example, a stored width of 1280 and a height of 0 give 1280 by 480, or 1280 by
            // 900 in the packages with the taller default.
            if (WindowWidth > 0) width = WindowWidth;
            if (WindowHeight > 0) height = WindowHeight;

            return new Windows.Foundation.Size(width, height);
        }
    }

    public static uint WindowHeight
    {
        get => uint.Parse(CurrentSettingsAccessor.GetValue(nameof(WindowHeight), 0.ToString()));
        set => CurrentSettingsAccessor.SetValue(nameof(WindowHeight), value.ToString());
    }

    public static int MainGpu
    {
        get => int.Parse(CurrentSettingsAccessor.GetValue(nameof(MainGpu), 0.ToString()));
        set => CurrentSettingsAccessor.SetValue(nameof(MainGpu), value.ToString());
    }

    public static uint XChatGPTChatLLMModelParamsSeed
    {
        // Defaults to uint.MaxValue, 4294967295, when no seed has been stored.
        get => uint.Parse(CurrentSettingsAccessor.GetValue(nameof(XChatGPTChatLLMModelParamsSeed), uint.MaxValue.ToString()));
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTChatLLMModelParamsSeed), value.ToString());
    }

    public static bool XChatGPTChatLLMModelParamsUseFp16Memory
    {
        // Defaults to true, as does the memory-map flag below, so both are on for a new profile.
        get => CurrentSettingsAccessor.GetBool(nameof(XChatGPTChatLLMModelParamsUseFp16Memory), true);
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTChatLLMModelParamsUseFp16Memory), value.ToString());
    }

    public static bool XChatGPTChatLLMModelParamsUseMemorymap
    {
        get => CurrentSettingsAccessor.GetBool(nameof(XChatGPTChatLLMModelParamsUseMemorymap), true);
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTChatLLMModelParamsUseMemorymap), value.ToString());
    }

    /// <summary>
    /// Decodes SubtitleCustomFontColorHex, which is expected to be a # followed by eight hex digits
    /// in alpha, red, green, blue order. For example, #FF112233 gives alpha 255, red 17, green 34
    /// and blue 51.
    /// </summary>
    public static Windows.UI.Color SubtitleCustomFontColor
    {
        get
        {
            var hex = SubtitleCustomFontColorHex;
            // Substring(1, 2) skips the leading #. A string shorter than nine characters makes
            // Substring throw ArgumentOutOfRangeException, and non-hex characters make byte.Parse
            // throw FormatException.
            var alpha = byte.Parse(hex.Substring(1, 2), System.Globalization.NumberStyles.HexNumber);
            var red = byte.Parse(hex.Substring(3, 2), System.Globalization.NumberStyles.HexNumber);
            var green = byte.Parse(hex.Substring(5, 2), System.Globalization.NumberStyles.HexNumber);
            var blue = byte.Parse(hex.Substring(7, 2), System.Globalization.NumberStyles.HexNumber);
            return Windows.UI.Color.FromArgb(alpha, red, green, blue);
        }
        // Stores Color.ToString(), which for Windows.UI.Color is # followed by the ARGB hex
        // digits, the same layout the getter parses.
        set => SubtitleCustomFontColorHex = value.ToString();
    }
    public static string SubtitleCustomFontColorHex
    {
        // Kept in Preferences rather than the settings accessor, with
        // DefaultValue.SubtitleCustomFontColor returned when unset.
        get => Preferences.Get(nameof(SubtitleCustomFontColorHex), DefaultValue.SubtitleCustomFontColor);
        set => Preferences.Set(nameof(SubtitleCustomFontColorHex), value);
    }

    /// <summary>
    /// Drops the alpha pair and reverses the colour order to blue, green, red; #FF112233 becomes
    /// 332211. It needs at least nine characters, like the getter above.
    /// </summary>
    public static string SubtitleCustomFontColorForFFMPEG
    {
        get
        {
            var hex = SubtitleCustomFontColorHex;
            var red = hex[3..5];
            var green = hex[5..7];
            return hex[7..9] + green + red;
        }

    }

    /// <summary>
    /// This property and the similar ones below resolve SettingsAccessor from the container on
    /// every read instead of using the cached CurrentSettingsAccessor.
    /// </summary>
    public static bool UseNotHomePageCache => IOC.Container.GetInstance<SettingsAccessor>().GetBool("UseNotHomePageCache", false);

    public static bool ShowDeviceCode => IOC.Container.GetInstance<SettingsAccessor>().GetBool("ShowDeviceCode", false);

    public static bool UseWebBrowserPlayer => IOC.Container.GetInstance<SettingsAccessor>().GetBool("UseWebBrowserPlayer", false);

    public static bool UseSystemDecoder
    {
        get => IOC.Container.GetInstance<SettingsAccessor>().GetBool("UseSystemDecoder", false);
    }

    public static bool UseSystemDecoderForTrailer
    {
        get => IOC.Container.GetInstance<SettingsAccessor>().GetBool(nameof(UseSystemDecoderForTrailer), false);
    }

    /// <summary>
    /// The SMF_ values come from UrlService.Get with literal defaults, not from local settings, and
    /// none of them has a setter here.
    /// </summary>
    public static string SMF_BackgroundTransfer_AppendFileName
    {
        get => UrlService.Get("SMF_BackgroundTransfer_AppendFileName", "image1.png");
    }

    public static bool SMF_BufferedStream
    {
        // Convert.ToBoolean accepts true or false in any letter case, with surrounding white
        // space, and throws FormatException for other text such as 1 or yes.
        get => Convert.ToBoolean(UrlService.Get("SMF_BufferedStream", "false"));
    }
    public static bool SMF_HardwareDecoding
    {
        // Just mirrors UseHardwareDecoding, which is stored in Preferences, instead of reading a
        // UrlService value like its neighbours.
        get => UseHardwareDecoding;
    }



    public static bool SMF_BackgroundTransfer_DownloadUrl
    {
        get => Convert.ToBoolean(UrlService.Get("SMF_BackgroundTransfer_DownloadUrl", "false"));
    }
    public static bool SMF_BackgroundPlayback
    {
        get => Convert.ToBoolean(UrlService.Get("SMF_BackgroundPlayback", "false"));
    }

    public static bool SMF_BackgroundTransfer_DownloadUrlEncode
    {
        get => Convert.ToBoolean(UrlService.Get("SMF_BackgroundTransfer_DownloadUrlEncode", "false"));
    }

    public static bool SMF_BackgroundTransfer_IsAppendFileNameEnabled
    {
        get => Convert.ToBoolean(UrlService.Get("SMF_BackgroundTransfer_IsAppendFileNameEnabled", "false"));
    }

    public static bool SMF_BackgroundTransfer_Move
    {
        // Defaults to true, as do the two session-configuration flags below. The other SMF_
        // booleans default to false.
        get => Convert.ToBoolean(UrlService.Get("SMF_BackgroundTransfer_Move", "true"));
    }

    public static bool SMF_DefaultSessionConfigurationMainQueue
    {
        get => Convert.ToBoolean(UrlService.Get("SMF_DefaultSessionConfigurationMainQueue", "true"));
    }

    public static bool SMF_DefaultSessionConfiguration
    {
        get => Convert.ToBoolean(UrlService.Get("SMF_DefaultSessionConfiguration", "true"));
    }

    public static bool UseHardwareDecoding
    {
        // The Preferences-backed settings below store typed values directly, without converting to
        // text. Each getter's second argument is its default.
        get => Preferences.Get(nameof(UseHardwareDecoding), true);
        set => Preferences.Set(nameof(UseHardwareDecoding), value);
    }

    public static bool UsePIP
    {
        get => Preferences.Get(nameof(UsePIP), true);
        set => Preferences.Set(nameof(UsePIP), value);
    }

    public static bool ExcludeOnedrive
    {
        get => Preferences.Get(nameof(ExcludeOnedrive), false);
        set => Preferences.Set(nameof(ExcludeOnedrive), value);
    }

    public static bool SubtitleOnVideo
    {
        get => Preferences.Get(nameof(SubtitleOnVideo), false);
        set => Preferences.Set(nameof(SubtitleOnVideo), value);
    }
    public static bool PreviewerEnabled
    {
        get => Preferences.Get(nameof(PreviewerEnabled), false);
        set => Preferences.Set(nameof(PreviewerEnabled), value);
    }
    public static bool OfficialPlayer
    {
        get => Preferences.Get(nameof(OfficialPlayer), false);
        set => Preferences.Set(nameof(OfficialPlayer), value);
    }

    public static bool PreferOfficialPlayer
    {
        get => Preferences.Get(nameof(PreferOfficialPlayer), true);
        set => Preferences.Set(nameof(PreferOfficialPlayer), value);
    }


    public static string DeviceCode
    {
        get => Preferences.Get(nameof(DeviceCode), string.Empty);
        set => Preferences.Set(nameof(DeviceCode), value);
    }

    public static bool AllowRemoteControl
    {
        get => Preferences.Get(nameof(AllowRemoteControl), false);
        set => Preferences.Set(nameof(AllowRemoteControl), value);
    }

    public static bool IsFirstTime
    {
        get => Preferences.Get(nameof(IsFirstTime), true);
        set => Preferences.Set(nameof(IsFirstTime), value);
    }

    public static bool UseCustomFontColor
    {
        get => Preferences.Get(nameof(UseCustomFontColor), false);
        set => Preferences.Set(nameof(UseCustomFontColor), value);
    }

    public static bool ShowSubtitleTimeRange
    {
        get => Preferences.Get(nameof(ShowSubtitleTimeRange), false);
        set => Preferences.Set(nameof(ShowSubtitleTimeRange), value);
    }

    public static double SeconderySubtitlePosition
    {
        // Preferences value with default 30.0. It is also the last fallback for
        // SecondarySubtitlePosition, which first reads a key with the same name through the
        // settings accessor.
        get => Preferences.Get(nameof(SeconderySubtitlePosition), 30.0);
        set => Preferences.Set(nameof(SeconderySubtitlePosition), value);
    }

    public static double SutitleOpacity
    {
        // Defaults to 0.95 opacity for subtitle text, while the background opacity below defaults
        // to 0.4.
        get => Preferences.Get(nameof(SutitleOpacity), 0.95);
        set => Preferences.Set(nameof(SutitleOpacity), value);
    }

    public static int SubtitleStyleIndex
    {
        // Defaults to style index 2 when nothing is stored in Preferences.
        get => Preferences.Get(nameof(SubtitleStyleIndex), 2);
        set => Preferences.Set(nameof(SubtitleStyleIndex), value);
    }

    public static bool AdjustImageSubtitleSize
    {
        get => Preferences.Get(nameof(AdjustImageSubtitleSize), false);
        set => Preferences.Set(nameof(AdjustImageSubtitleSize), value);
    }

    public static bool TryExtractTextFromImageSubtitleAndRender
    {
        get => Preferences.Get(nameof(TryExtractTextFromImageSubtitleAndRender), false);
        set => Preferences.Set(nameof(TryExtractTextFromImageSubtitleAndRender), value);
    }

    public static double SutitleBackgroundOpacity
    {
        get => Preferences.Get(nameof(SutitleBackgroundOpacity), 0.4);
        set => Preferences.Set(nameof(SutitleBackgroundOpacity), value);
    }

    public static string CurrentDevice
    {
        get => Preferences.Get(nameof(CurrentDevice), string.Empty);
        set => Preferences.Set(nameof(CurrentDevice), value);
    }

    public static bool CastToDevice
    {
        get => Preferences.Get(nameof(CastToDevice), false);
        set => Preferences.Set(nameof(CastToDevice), value);
    }

    /// <summary>
    /// Defaults to an empty string, meaning no theme colour is stored.
    /// </summary>
    public static string ThemeColor => IOC.Container.GetInstance<SettingsAccessor>().GetValue("ThemeColor", "");

    public static bool ContinuePlaybackEnable => IOC.Container.GetInstance<SettingsAccessor>().GetBool("ContinuePlaybackEnable", true);

    /// <summary>
    /// The storage keys carry a ContinuePlayback prefix that the property names drop, so code
    /// searching for EnableCountingDown or AutomaticPlayNext as keys finds nothing.
    /// </summary>
    public static bool EnableCountingDown => IOC.Container.GetInstance<SettingsAccessor>().GetBool("ContinuePlaybackEnableCountingDown", true);
    public static bool AutomaticPlayNext => IOC.Container.GetInstance<SettingsAccessor>().GetBool("ContinuePlaybackAutomaticPlayNext", true);

    /// <summary>
    /// Defaults to Automatic. The three boolean helpers below compare this text with ==, which is
    /// ordinal and case-sensitive, so a stored value like fixed makes all three false.
    /// </summary>
    public static string ContinuePlaybackPresentType => IOC.Container.GetInstance<SettingsAccessor>().GetValue("ContinuePlaybackPresentType", "Automatic");

    public static bool ContinuePlaybackPresentTypeAutomatic => ContinuePlaybackPresentType == "Automatic";

    public static bool ContinuePlaybackPresentTypeFixed => ContinuePlaybackPresentType == "Fixed";

    public static bool ContinuePlaybackPresentTypePercentage => ContinuePlaybackPresentType == "Percentage";

    public static double ContinuePlaybackPercentage
    {
        // Defaults to 98 percent. A null from AsDouble also gives 98.
        get => IOC.Container.GetInstance<SettingsAccessor>().GetValue("ContinuePlaybackPercentage", "98").AsDouble() ?? 98;

    }

    public static double ContinuePlaybackFixedMinutes
    {
        // Defaults to 3 minutes, with the same null fallback.
        get => IOC.Container.GetInstance<SettingsAccessor>().GetValue("ContinuePlaybackFixedMinutes", "3").AsDouble() ?? 3;

    }

    public static bool UseProxy
    {
        get => IOC.Container.GetInstance<SettingsAccessor>().GetBool("UseProxy", false);

    }

    public static bool PreferLevel30Playback
    {
        get => IOC.Container.GetInstance<SettingsAccessor>().GetBool("PreferLevel30Playback", false);

    }
    public static bool PlaybackAutoHideMenu
    {
        get => IOC.Container.GetInstance<SettingsAccessor>().GetBool("PlaybackAutoHideMenu", false);

    }
    public static string? SubtitleBackground
    {
        // Defaults to Dark when no value is stored.
        get => IOC.Container.GetInstance<SettingsAccessor>().GetValue("SubtitleBackground", "Dark");

    }

    private static string? SubtitleBackgroundOpacityStr
    {
        get => IOC.Container.GetInstance<SettingsAccessor>().GetValue("SubtitleBackgroundOpacity", "60");

    }

    private static string? SubtitleOpacityStr
    {
        get => IOC.Container.GetInstance<SettingsAccessor>().GetValue("SubtitleOpacity", "90");

    }

    private static string? PrimarySubtitleFontSizeStr
    {
        get => IOC.Container.GetInstance<SettingsAccessor>().GetValue("PrimarySubtitleFontSize", "30");
    }

    public static double PrimarySubtitleFontSize
    {
        get
        {
            var str = PrimarySubtitleFontSizeStr;
            if (str is not null && str.ToDoubleInvariantCulture() is double doubleValue) return doubleValue;

            return 30.0;
        }

    }

    private static string? PrimarySubtitlePositionStr
    {
        get => IOC.Container.GetInstance<SettingsAccessor>().GetValue("PrimarySubtitlePosition", "30");

    }

    /// <summary>
    /// Same pattern as the font size: a stored text position of 30 when unset, and 30.0 when the
    /// text cannot be converted.
    /// </summary>
    public static double PrimarySubtitlePosition
    {
        get
        {
            var str = PrimarySubtitlePositionStr;
            if (str is not null && str.ToDoubleInvariantCulture() is double doubleValue) return doubleValue;

            return 30.0;
        }

    }

    private static string? SecondarySubtitlePositionStr
    {
        // Reads SeconderySubtitlePosition, spelled as written, from the settings accessor with
        // default 30.
        get => IOC.Container.GetInstance<SettingsAccessor>().GetValue("SeconderySubtitlePosition", "30");

    }

    /// <summary>
    /// Uses a two-level fallback. First the accessor's text is converted; if that fails, the
    /// Preferences-backed SeconderySubtitlePosition is returned, which itself defaults to 30.0.
    /// </summary>
    public static double SecondarySubtitlePosition
    {
        get
        {
            var str = SecondarySubtitlePositionStr;
            if (str is not null && str.ToDoubleInvariantCulture() is double doubleValue) return doubleValue;

            return SeconderySubtitlePosition;
        }

    }

    public static bool XChatGPTChatLLMModelParamsUseMemoryLock
    {
        get => CurrentSettingsAccessor.GetBool(nameof(XChatGPTChatLLMModelParamsUseMemoryLock), false);
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTChatLLMModelParamsUseMemoryLock), value.ToString());
    }

    public static bool XChatGPTChatLLMModelParamsPerplexity
    {
        get => CurrentSettingsAccessor.GetBool(nameof(XChatGPTChatLLMModelParamsPerplexity), false);
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTChatLLMModelParamsPerplexity), value.ToString());
    }

    public static uint? XChatGPTChatLLMModelParamsThreads
    {
        // Same zero-means-null rule as the context size: a stored 8 gives 8, and 0 or an unset key
        // gives null. BatchThreads below works identically.
        get => uint.Parse(CurrentSettingsAccessor.GetValue(nameof(XChatGPTChatLLMModelParamsThreads), 0.ToString())) is uint num && num != 0 ? num : null;
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTChatLLMModelParamsThreads), value?.ToString());
    }

    public static uint? XChatGPTChatLLMModelParamsBatchThreads
    {
        get => uint.Parse(CurrentSettingsAccessor.GetValue(nameof(XChatGPTChatLLMModelParamsBatchThreads), 0.ToString())) is uint num && num != 0 ? num : null;
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTChatLLMModelParamsBatchThreads), value?.ToString());
    }

    public static uint XChatGPTChatLLMModelParamsBatchSize
    {
        // Defaults to 512 and, unlike the thread counts, keeps 0 as 0 instead of mapping it to
        // null.
        get => uint.Parse(CurrentSettingsAccessor.GetValue(nameof(XChatGPTChatLLMModelParamsBatchSize), 512.ToString()));
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTChatLLMModelParamsBatchSize), value.ToString());
    }

    public static bool XChatGPTChatLLMModelParamsEmbeddingMode
    {
        get => CurrentSettingsAccessor.GetBool(nameof(XChatGPTChatLLMModelParamsEmbeddingMode), false);
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTChatLLMModelParamsEmbeddingMode), value.ToString());
    }

    public static bool XChatGPTHotkeyEnabled
    {
        // The default is worked out on every read. It is true only in the voice assistant package,
        // with no debugger attached and IsUno5App false, so attaching a debugger flips the default
        // for profiles that never stored this key.
        get => CurrentSettingsAccessor.GetBool(nameof(XChatGPTHotkeyEnabled), IsVoiceAssistantApp && !Debugger.IsAttached && !IsUno5App);
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTHotkeyEnabled), value.ToString());
    }
    public static bool AIVoiceTypingHotkeyEnabled
    {
        get => CurrentSettingsAccessor.GetBool(nameof(AIVoiceTypingHotkeyEnabled), false);
        set => CurrentSettingsAccessor.SetValue(nameof(AIVoiceTypingHotkeyEnabled), value.ToString());
    }
    public static int AIVoiceTypingHotkeyKey
    {
        // Defaults to key code 65, with Ctrl and Alt on and Shift off, as the three modifier
        // settings below show.
        get => int.Parse(CurrentSettingsAccessor.GetValue(nameof(AIVoiceTypingHotkeyKey), "65"));
        set => CurrentSettingsAccessor.SetValue(nameof(AIVoiceTypingHotkeyKey), value.ToString());
    }
    public static bool AIVoiceTypingHotkeyCtrl
    {
        get => CurrentSettingsAccessor.GetBool(nameof(AIVoiceTypingHotkeyCtrl), true);
        set => CurrentSettingsAccessor.SetValue(nameof(AIVoiceTypingHotkeyCtrl), value.ToString());
    }

    public static bool AIVoiceTypingHotkeyShift
    {
        get => CurrentSettingsAccessor.GetBool(nameof(AIVoiceTypingHotkeyShift), false);
        set => CurrentSettingsAccessor.SetValue(nameof(AIVoiceTypingHotkeyShift), value.ToString());
    }

    public static bool AIVoiceTypingHotkeyAlt
    {
        get => CurrentSettingsAccessor.GetBool(nameof(AIVoiceTypingHotkeyAlt), true);
        set => CurrentSettingsAccessor.SetValue(nameof(AIVoiceTypingHotkeyAlt), value.ToString());
    }

    public static bool AIVoiceTypingAutoTypeEnabled
    {
        get => CurrentSettingsAccessor.GetBool(nameof(AIVoiceTypingAutoTypeEnabled), false);
        set => CurrentSettingsAccessor.SetValue(nameof(AIVoiceTypingAutoTypeEnabled), value.ToString());
    }

    public static bool XChatGPTUserSpeechEnabled
    {
        get => CurrentSettingsAccessor.GetBool(nameof(XChatGPTUserSpeechEnabled), false);
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTUserSpeechEnabled), value.ToString());
    }

    public static bool XChatGPTForceOutputLanguage
    {
        get => CurrentSettingsAccessor.GetBool(nameof(XChatGPTForceOutputLanguage), false);
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTForceOutputLanguage), value.ToString());
    }

    public static bool XChatGPTUserSpeechStartBeepEnabled
    {
        // Both the start and end beeps default to on.
        get => CurrentSettingsAccessor.GetBool(nameof(XChatGPTUserSpeechStartBeepEnabled), true);
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTUserSpeechStartBeepEnabled), value.ToString());
    }

    public static bool XChatGPTUserSpeechEndBeepEnabled
    {
        get => CurrentSettingsAccessor.GetBool(nameof(XChatGPTUserSpeechEndBeepEnabled), true);
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTUserSpeechEndBeepEnabled), value.ToString());
    }

    public static bool XChatGPTUseGPU
    {
        get => CurrentSettingsAccessor.GetBool(nameof(XChatGPTUseGPU), false);
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTUseGPU), value.ToString());
    }

    public static bool StableDiffusionUseGPU
    {
        get => CurrentSettingsAccessor.GetBool(nameof(StableDiffusionUseGPU), false);
        set => CurrentSettingsAccessor.SetValue(nameof(StableDiffusionUseGPU), value.ToString());
    }

    public static bool SMF_EmailToLive
    {
        get => CurrentSettingsAccessor.GetBool(nameof(SMF_EmailToLive), true);
    }

    public static bool SMF_MovieDetailPage_FrameBlur
    {
        get => CurrentSettingsAccessor.GetBool(nameof(SMF_MovieDetailPage_FrameBlur), false);
    }
    public static bool ShareAnalytics
    {
        get => CurrentSettingsAccessor.GetBool(nameof(ShareAnalytics), true);
        set => CurrentSettingsAccessor.SetValue(nameof(ShareAnalytics), value.ToString());
    }
    public static bool XChatGPTChatLLMModelParamsMulMatQ
    {
        get => CurrentSettingsAccessor.GetBool(nameof(XChatGPTChatLLMModelParamsMulMatQ), false);
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTChatLLMModelParamsMulMatQ), value.ToString());
    }

    public static bool XChatGPTChatLLMModelParamsVocabOnly
    {
        get => CurrentSettingsAccessor.GetBool(nameof(XChatGPTChatLLMModelParamsVocabOnly), false);
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTChatLLMModelParamsVocabOnly), value.ToString());
    }


    public static bool UseStatelessExecutor
    {
        // Defaults to true for the translator, subtitle translator and WhisperUI packages and to
        // false elsewhere, checked on each read.
        get => CurrentSettingsAccessor.GetBool(nameof(UseStatelessExecutor), IsTranslatorGPTApp || IsSubtitleTranslatorApp || IsWhisperUIApp);
        set => CurrentSettingsAccessor.SetValue(nameof(UseStatelessExecutor), value.ToString());
    }

    public static string NativeLibrary
    {
        get => CurrentSettingsAccessor.GetValue(nameof(NativeLibrary), string.Empty);
        set => CurrentSettingsAccessor.SetValue(nameof(NativeLibrary), value);
    }

    public static string CustomLargeLanguageModel
    {
        get => CurrentSettingsAccessor.GetValue(nameof(CustomLargeLanguageModel), string.Empty);
        set => CurrentSettingsAccessor.SetValue(nameof(CustomLargeLanguageModel), value);
    }

    public static bool CustomLargeLanguageModelEnabled
    {
        get => CurrentSettingsAccessor.GetBool(nameof(CustomLargeLanguageModelEnabled), false);
        set => CurrentSettingsAccessor.SetValue(nameof(CustomLargeLanguageModelEnabled), value.ToString());
    }

    public static string CustomLargeLanguageModelTemplate
    {
        // Defaults to the template name Llama3 when unset.
        get => CurrentSettingsAccessor.GetValue(nameof(CustomLargeLanguageModelTemplate), "Llama3");
        set => CurrentSettingsAccessor.SetValue(nameof(CustomLargeLanguageModelTemplate), value);
    }
    public static string FasterWhisperModelName
    {
        get => CurrentSettingsAccessor.GetValue(nameof(FasterWhisperModelName), string.Empty);
        set => CurrentSettingsAccessor.SetValue(nameof(FasterWhisperModelName), value);
    }

    public static string FasterWhisperAdditionalArgs
    {
        get => CurrentSettingsAccessor.GetValue(nameof(FasterWhisperAdditionalArgs), string.Empty);
        set => CurrentSettingsAccessor.SetValue(nameof(FasterWhisperAdditionalArgs), value);
    }

    public static string XChatGPTChatLLMInferenceParams
    {
        get => CurrentSettingsAccessor.GetValue(nameof(XChatGPTChatLLMInferenceParams), string.Empty);
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTChatLLMInferenceParams), value);
    }

    /// <summary>
    /// The getter goes through TheTemperature, so the value read may differ from the one last
    /// written.
    /// </summary>
    public static float XChatGPTChatLLMInferenceParamsTemperature
    {
        get => TheTemperature; set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTChatLLMInferenceParamsTemperature), value.ToString());
    }

    /// <summary>
    /// For the translator, subtitle translator and WhisperUI packages the stored value is ignored
    /// and 0 is returned. Elsewhere the stored text, defaulting to 0.7, is converted with AsDouble
    /// and narrowed to float, with 0.7f if the conversion yields null.
    /// </summary>
    private static float TheTemperature
    {
        get
        {
            if (IsTranslatorGPTApp || IsSubtitleTranslatorApp || IsWhisperUIApp)
            {
                return 0;
            }
            return (float?)CurrentSettingsAccessor.GetValue(nameof(XChatGPTChatLLMInferenceParamsTemperature), "0.7")?.AsDouble() ?? 0.7f;
        }
    }

    public static float XChatGPTChatLLMInferenceParamsTopP
    {
        // Top-p defaults to 0.4 and repeat penalty to 1.18. Both are converted through AsDouble
        // and narrowed to float, and a null result falls back to the same constants.
        get => (float?)CurrentSettingsAccessor.GetValue(nameof(XChatGPTChatLLMInferenceParamsTopP), "0.4")?.AsDouble() ?? 0.4f;
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTChatLLMInferenceParamsTopP), value.ToString());
    }

    public static float XChatGPTChatLLMInferenceParamsRepeatPenalty
    {
        get => (float?)CurrentSettingsAccessor.GetValue(nameof(XChatGPTChatLLMInferenceParamsRepeatPenalty), "1.18")?.AsDouble() ?? 1.18f;
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTChatLLMInferenceParamsRepeatPenalty), value.ToString());
    }

    public static int XChatGPTChatLLMInferenceParamsTopK
    {
        // Integer parameters are converted through AsDouble and then cast, which truncates: a
        // stored 40.9 gives 40. Top-k defaults to 40, max tokens to 4096 and the repeat window to
        // 64.
        get => (int?)CurrentSettingsAccessor.GetValue(nameof(XChatGPTChatLLMInferenceParamsTopK), "40")?.AsDouble() ?? 40;
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTChatLLMInferenceParamsTopK), value.ToString());
    }

    public static int XChatGPTChatLLMInferenceParamsMaxTokens
    {
        get => (int?)CurrentSettingsAccessor.GetValue(nameof(XChatGPTChatLLMInferenceParamsMaxTokens), "4096")?.AsDouble() ?? 4096;
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTChatLLMInferenceParamsMaxTokens), value.ToString());
    }

    public static int XChatGPTChatLLMInferenceParamsRepeatLastTokensCount
    {
        get => (int?)CurrentSettingsAccessor.GetValue(nameof(XChatGPTChatLLMInferenceParamsRepeatLastTokensCount), "64")?.AsDouble() ?? 64;
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTChatLLMInferenceParamsRepeatLastTokensCount), value.ToString());
    }
    public static string XChatGPTChatLLMInferenceParamsPromptTemplate2
    {
        get => CurrentSettingsAccessor.GetValue(nameof(XChatGPTChatLLMInferenceParamsPromptTemplate2), "");
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTChatLLMInferenceParamsPromptTemplate2), value.ToString());
    }

    public static string AzureOpenAIEndpoint
    {
        get => CurrentSettingsAccessor.GetValue(nameof(AzureOpenAIEndpoint), "");
    }
    public static string AzureOpenAIDeploymentName
    {
        get => CurrentSettingsAccessor.GetValue(nameof(AzureOpenAIDeploymentName), "");
    }

    public static string AzureOpenAIKey
    {
        get => CurrentSettingsAccessor.GetValue(nameof(AzureOpenAIKey), "");
    }

    public static bool EnableGroqCloud
    {
        get => CurrentSettingsAccessor.GetBool(nameof(EnableGroqCloud), false);
    }

    public static string GroqCloudEndpoint
    {
        get => CurrentSettingsAccessor.GetValue(nameof(GroqCloudEndpoint), "");
    }

    public static string GroqCloudModelName
    {
        get => CurrentSettingsAccessor.GetValue(nameof(GroqCloudModelName), "");
    }

    public static string GroqCloudAPIKey
    {
        get => CurrentSettingsAccessor.GetValue(nameof(GroqCloudAPIKey), "");
    }
    public static string XChatGPTChatLLMInferenceParamsAntiPrompts2
    {
        // The stop sequences are kept as one comma-separated string. Splitting into individual
        // prompts is left to the consumer, and the trim list below follows the same format.
        get => CurrentSettingsAccessor.GetValue(nameof(XChatGPTChatLLMInferenceParamsAntiPrompts2), "User:,user:,assistant:");
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTChatLLMInferenceParamsAntiPrompts2), value.ToString());
    }

    public static string XChatGPTChatLLMInferenceParamsAntiPromptsTrim2
    {
        get => CurrentSettingsAccessor.GetValue(nameof(XChatGPTChatLLMInferenceParamsAntiPromptsTrim2), "User:,Bob:,Bob :");
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTChatLLMInferenceParamsAntiPromptsTrim2), value.ToString());
    }
    public static string PhotoMakerSamplingMethod
    {
        // Defaults to euler for the PhotoMaker package, and for IsSD3ModelApp, and to euler_a for
        // every other package.
        get => CurrentSettingsAccessor.GetValue(nameof(PhotoMakerSamplingMethod), (IsPhotoMakerAIApp || IsSD3ModelApp) ? "euler" : "euler_a");
        set => CurrentSettingsAccessor.SetValue(nameof(PhotoMakerSamplingMethod), value.ToString());
    }
    public static bool StableDiffusionUpscale2
    {
        get => CurrentSettingsAccessor.GetBool(nameof(StableDiffusionUpscale2), false);
        set => CurrentSettingsAccessor.SetValue(nameof(StableDiffusionUpscale2), value.ToString());
    }

    public static bool StableDiffusionEnableLora
    {
        get => CurrentSettingsAccessor.GetBool(nameof(StableDiffusionEnableLora), false);
        set => CurrentSettingsAccessor.SetValue(nameof(StableDiffusionEnableLora), value.ToString());
    }

    public static bool StableDiffusionVaeOnCPU
    {
        get => CurrentSettingsAccessor.GetBool(nameof(StableDiffusionVaeOnCPU), false);
        set => CurrentSettingsAccessor.SetValue(nameof(StableDiffusionVaeOnCPU), value.ToString());
    }

    public static string ImagineItImageGenerationMode
    {
        // Defaults to Local. The setter notifies with the accessor as sender.
        get => CurrentSettingsAccessor.GetValue(nameof(ImagineItImageGenerationMode)).IfEmptyUse("Local");
        set
        {
            CurrentSettingsAccessor.SetValue(nameof(ImagineItImageGenerationMode), value);
            PropertyChanged?.Invoke(CurrentSettingsAccessor, new PropertyChangedEventArgs(nameof(ImagineItImageGenerationMode)));
        }
    }

    /// <summary>
    /// True only when the mode text is exactly Cloud, compared ordinally, so a stored cloud counts
    /// as local generation.
    /// </summary>
    public static bool ImagineItUseCloudGeneration => ImagineItImageGenerationMode == "Cloud";

    /// <summary>
    /// Returns 4.5 when IsSD3ModelApp holds. Otherwise it parses 5 for the PhotoMaker package or 1
    /// for other packages, and if that parse yields null the same numbers are used directly.
    /// </summary>
    public static double StableDiffusionCFGScaleDefault
    {
        get
        {
            if (IsSD3ModelApp) return 4.5;
            return (IsPhotoMakerAIApp ? "5" : 1.ToString()).AsDouble() ?? (IsPhotoMakerAIApp ? 5 : 1);
        }
    }

    public static double StableDiffusionCFGScale
    {
        // An empty stored value is replaced with 5 for the PhotoMaker package or with the text of
        // StableDiffusionCFGScaleDefault otherwise. If AsDouble still yields null, the same
        // numbers apply.
        get => (CurrentSettingsAccessor.GetValue(nameof(StableDiffusionCFGScale)).IfEmptyUse(IsPhotoMakerAIApp ? "5" : StableDiffusionCFGScaleDefault.ToString()).AsDouble()) ?? (IsPhotoMakerAIApp ? 5 : StableDiffusionCFGScaleDefault);
        set => CurrentSettingsAccessor.SetValue(nameof(StableDiffusionCFGScale), value.ToString());
    }

    public static bool IXREVIKDisplayFileName
    {
        get => IOC.Container.GetInstance<SettingsAccessor>().GetBool(nameof(IXREVIKDisplayFileName), false);
    }

    /// <summary>
    /// These three path settings return GetValue without a default, so an unset key yields whatever
    /// the accessor returns for a missing value.
    /// </summary>
    public static string StableDiffusionLoRADir
    {
        get => CurrentSettingsAccessor.GetValue(nameof(StableDiffusionLoRADir));
    }

    public static string StableDiffusionOverrideModelPath
    {
        get => CurrentSettingsAccessor.GetValue(nameof(StableDiffusionOverrideModelPath));
    }

    public static string TempPathOverride
    {
        get => CurrentSettingsAccessor.GetValue(nameof(TempPathOverride));
    }
    public static string VideoMakerSeed
    {
        // The video maker settings below keep numbers as text with fixed fallbacks: seed 0, device
        // cuda:0 and 50 sample steps.
        get => CurrentSettingsAccessor.GetValue(nameof(VideoMakerSeed)).IfEmptyUse("0");
    }
    public static string VideoMakerDevice
    {
        get => CurrentSettingsAccessor.GetValue(nameof(VideoMakerDevice)).IfEmptyUse("cuda:0");
    }
    public static double VideoMakerGuidanceScale
    {
        // The stored value is ten times the actual scale. An empty value gives 100, which becomes
        // 10.0, and a stored 75 becomes 7.5.
        get => ((CurrentSettingsAccessor.GetValue(nameof(VideoMakerGuidanceScale)).IfEmptyUse("100").AsDouble()) ?? 100) / 10;
    }
    public static string VideoMakerSampleSteps
    {
        get => CurrentSettingsAccessor.GetValue(nameof(VideoMakerSampleSteps)).IfEmptyUse("50");
    }
    public static bool VideoMakerForceImages
    {
        // Forcing images defaults to true, and seed randomisation defaults to false.
        get => CurrentSettingsAccessor.GetBool(nameof(VideoMakerForceImages), true);
    }
    public static bool VideoMakerRandomizeSeed
    {
        get => CurrentSettingsAccessor.GetBool(nameof(VideoMakerRandomizeSeed), false);
    }


    public static string FaceFusionFaceDebuggerItems
    {
        // The FaceFusion settings are stored under short literal keys without the FaceFusion
        // prefix. Most return text with a fixed fallback when empty. Placeholders such as None and
        // 0 are returned as text, not converted.
        get => CurrentSettingsAccessor.GetValue("FaceDebuggerItems").IfEmptyUse("face-landmark-5/68,face-mask");
    }

    public static string FaceFusionFrameEnhancerModel
    {
        get => CurrentSettingsAccessor.GetValue("FrameEnhancerModel").IfEmptyUse("span_kendata_x4");
    }

    public static string FaceFusionFrameEnhancerBlend
    {
        get => CurrentSettingsAccessor.GetValue("FrameEnhancerBlend").IfEmptyUse("80");
    }

    public static string FaceFusionFaceEnhancerModel
    {
        get => CurrentSettingsAccessor.GetValue("FaceEnhancerModel").IfEmptyUse("gfpgan_1.4");
    }
    public static string FaceFusionFaceSwapperModel
    {
        get => CurrentSettingsAccessor.GetValue("FaceSwapperModel").IfEmptyUse("uniface_256");
    }

    public static string FaceFusionFrameColorizerModel
    {
        get => CurrentSettingsAccessor.GetValue("FrameColorizerModel").IfEmptyUse("ddcolor");
    }
    public static string FaceFusionFrameColorizerBlend
    {
        get => CurrentSettingsAccessor.GetValue("FrameColorizerBlend").IfEmptyUse("100");
    }

    public static string FaceFusionFrameProcessors
    {
        // An empty value is replaced by GetDefaultFrameProcessorForApp, which is evaluated again
        // on every read.
        get => CurrentSettingsAccessor.GetValue("FrameProcessors").IfEmptyUse(GetDefaultFrameProcessorForApp());
    }

    /// <summary>
    /// Checks the packages in order. The enhancer gets both face and frame enhancement, and the
    /// colorizers get frame_colorizer. The face-changer packages and any package not matched get
    /// face_swapper, so the explicit face-swap branch and the final return give the same result.
    /// </summary>
    private static string GetDefaultFrameProcessorForApp()
    {
        if (IsAIPhotoVideoEnhancerApp)
            return "face_enhancer,frame_enhancer";
        if (IsAIPhotoVideoFaceChangerApp || IsFaceSwapStudioApp || IsAIFaceStudioApp)
            return "face_swapper";
        if (IsPhotoVideoColorizerApp)
            return "frame_colorizer";
        return "face_swapper";
    }

    public static string FaceFusionFaceSelectorMode
    {
        get => CurrentSettingsAccessor.GetValue("FaceSelectorMode").IfEmptyUse("reference");
    }
    public static string FaceFusionReferenceFacePosition
    {
        get => CurrentSettingsAccessor.GetValue("ReferenceFacePosition").IfEmptyUse("0");
    }
    public static double FaceFusionReferenceFaceDistance
    {
        // Stored as a whole percentage and returned as a fraction: an empty value gives 60, which
        // becomes 0.6, and a stored 35 becomes 0.35.
        get => ((CurrentSettingsAccessor.GetValue("ReferenceFaceDistance").IfEmptyUse("60").AsDouble()) ?? 60) / 100.0;
    }
    public static string FaceFusionFaceEnhancerBlend
    {
        get => CurrentSettingsAccessor.GetValue("FaceEnhancerBlend").IfEmptyUse("80");
    }
    public static string FaceFusionReferenceFrameNumber
    {
        get => CurrentSettingsAccessor.GetValue("ReferenceFrameNumber").IfEmptyUse("0");
    }
    public static string FaceFusionFaceAnalyserOrder
    {
        get => CurrentSettingsAccessor.GetValue("FaceAnalyserOrder").IfEmptyUse("left-right");
    }

    public static string FaceFusionFaceAnalyserAge
    {
        get => CurrentSettingsAccessor.GetValue("FaceAnalyserAge").IfEmptyUse("None");
    }
    public static string FaceFusionFaceAnalyserGender
    {
        get => CurrentSettingsAccessor.GetValue("FaceAnalyserGender").IfEmptyUse("None");
    }
    public static string FaceFusionFaceDetectorModel
    {
        get => CurrentSettingsAccessor.GetValue("FaceDetectorModel").IfEmptyUse("yoloface");
    }


    public static string FaceFusionFaceDetectorSize
    {
        get => CurrentSettingsAccessor.GetValue("FaceDetectorSize").IfEmptyUse("640x640");
    }
    public static double FaceFusionFaceDetectorScore
    {
        // Same percentage-to-fraction rule, with default 50 becoming 0.5.
        get => ((CurrentSettingsAccessor.GetValue("FaceDetectorScore").IfEmptyUse("50").AsDouble()) ?? 50) / 100.0;
    }

    /// <summary>
    /// The text none, in any letter case, and an empty value both return null, meaning no lip
    /// syncer. Any other model name is returned unchanged.
    /// </summary>
    public static string? FaceFusionLipSyncerModel
    {
        get
        {
            var val = CurrentSettingsAccessor.GetValue("LipSyncerModel").IfEmptyUse("none");
            if (val.IsEqualToInsensitive("none")) return null;
            return val;
        }
    }

    public static string FaceFusionFaceMaskTypes
    {
        get => CurrentSettingsAccessor.GetValue("FaceMaskTypes").IfEmptyUse("box");
    }
    public static double FaceFusionFaceMaskBlur
    {
        // Also a percentage turned into a fraction, with default 30 becoming 0.3.
        get => ((CurrentSettingsAccessor.GetValue("FaceMaskBlur").IfEmptyUse("30").AsDouble()) ?? 30) / 100.0;
    }

    public static string FaceFusionFaceMaskPadding
    {
        // Padding is four space-separated numbers kept as a single string, defaulting to 0 0 0 0.
        get => CurrentSettingsAccessor.GetValue("FaceMaskPadding").IfEmptyUse("0 0 0 0");
    }

    public static string FaceFusionFaceMaskRegions
    {
        get => CurrentSettingsAccessor.GetValue("FaceMaskRegions").IfEmptyUse("None");
    }


    public static string FaceFusionTrimFrameStart
    {
        get => CurrentSettingsAccessor.GetValue("TrimFrameStart").IfEmptyUse("None");
    }
    public static string FaceFusionTrimFrameEnd
    {
        get => CurrentSettingsAccessor.GetValue("TrimFrameEnd").IfEmptyUse("None");
    }
    public static string FaceFusionTempFrameFormat
    {
        get => CurrentSettingsAccessor.GetValue("TempFrameFormat").IfEmptyUse("jpg");
    }

    public static bool FaceFusionKeepTemp
    {
        get => CurrentSettingsAccessor.GetBool("KeepTemp", false);
    }


    public static string FaceFusionOutputImageQuality
    {
        // Defaults to 100 for the image conversion studio package and to 80 for all others, read
        // from the same OutputImageQuality key.
        get => IsImageConversionStudioApp ? CurrentSettingsAccessor.GetValue("OutputImageQuality").IfEmptyUse("100") : CurrentSettingsAccessor.GetValue("OutputImageQuality").IfEmptyUse("80");
    }

    public static string FaceFusionOutputImageResolution
    {
        get => CurrentSettingsAccessor.GetValue("OutputImageResolution").IfEmptyUse("None");
    }



    public static string FaceFusionOutputVideoEncoder
    {
        // The output video settings default to libx264, veryfast and quality 80. Resolution and
        // frame rate default to None.
        get => CurrentSettingsAccessor.GetValue("OutputVideoEncoder").IfEmptyUse("libx264");
    }
    public static string FaceFusionOutputVideoPreset
    {
        get => CurrentSettingsAccessor.GetValue("OutputVideoPreset").IfEmptyUse("veryfast");
    }
    public static string FaceFusionOutputVideoQuality
    {
        get => CurrentSettingsAccessor.GetValue("OutputVideoQuality").IfEmptyUse("80");
    }
    public static string FaceFusionOutputVideoResolution
    {
        get => CurrentSettingsAccessor.GetValue("OutputVideoResolution").IfEmptyUse("None");
    }
    public static string FaceFusionOutputVideoFps
    {
        get => CurrentSettingsAccessor.GetValue("OutputVideoFps").IfEmptyUse("None");
    }

    public static bool FaceFusionSkipAudio
    {
        get => CurrentSettingsAccessor.GetBool("SkipAudio", false);
    }

    public static string FaceFusionExecutionProviders
    {
        // Defaults to cpu with one execution thread and one queue. All three stay as text.
        get => CurrentSettingsAccessor.GetValue("ExecutionProviders").IfEmptyUse("cpu");
    }
    public static string FaceFusionExecutionThreadCount
    {
        get => CurrentSettingsAccessor.GetValue("ExecutionThreadCount").IfEmptyUse("1");
    }
    public static string FaceFusionExecutionQueueCount
    {
        get => CurrentSettingsAccessor.GetValue("ExecutionQueueCount").IfEmptyUse("1");
    }
    public static string FaceFusionVideoMemoryStrategy
    {
        // Defaults to strict. The system memory limit below defaults to 0.
        get => CurrentSettingsAccessor.GetValue("VideoMemoryStrategy").IfEmptyUse("strict");
    }

    public static string FaceFusionSystemMemoryLimit
    {
        get => CurrentSettingsAccessor.GetValue("SystemMemoryLimit").IfEmptyUse("0");
    }
    public static double ImageUpscleFactor
    {
        // Defaults to a factor of 4, with the same null fallback after AsDouble.
        get => (CurrentSettingsAccessor.GetValue(nameof(ImageUpscleFactor)).IfEmptyUse("4").AsDouble()) ?? 4;
        set => CurrentSettingsAccessor.SetValue(nameof(ImageUpscleFactor), value.ToString());
    }

    public static double StableDiffusionSteps
    {
        // Defaults to 4 steps when empty or when AsDouble yields null.
        get => (CurrentSettingsAccessor.GetValue(nameof(StableDiffusionSteps)).IfEmptyUse("4").AsDouble()) ?? 4;
        set => CurrentSettingsAccessor.SetValue(nameof(StableDiffusionSteps), value.ToString());
    }

    public static double StableDiffusionWidth
    {
        // Width and height both default to 1024 for the PhotoMaker package and to 512 elsewhere,
        // as text before conversion and as numbers for the null fallback.
        get => (CurrentSettingsAccessor.GetValue(nameof(StableDiffusionWidth)).IfEmptyUse((IsPhotoMakerAIApp) ? "1024" : "512").AsDouble()) ?? (IsPhotoMakerAIApp ? 1024 : 512);
        set => CurrentSettingsAccessor.SetValue(nameof(StableDiffusionWidth), value.ToString());
    }

    public static double StableDiffusionHeight
    {
        get => (CurrentSettingsAccessor.GetValue(nameof(StableDiffusionHeight)).IfEmptyUse((IsPhotoMakerAIApp) ? "1024" : "512").AsDouble()) ?? (IsPhotoMakerAIApp ? 1024 : 512);
        set => CurrentSettingsAccessor.SetValue(nameof(StableDiffusionHeight), value.ToString());
    }


    public static bool XChatGPTChatLLMShowPromptCards
    {
        // Defaults to IsChatGPTApp, so only that package shows prompt cards unless a value is
        // stored.
        get => CurrentSettingsAccessor.GetBool(nameof(XChatGPTChatLLMShowPromptCards), IsChatGPTApp);
    }


    /// <summary>
    /// Reads the lowercase key enablettamode, which differs from the property name.
    /// </summary>
    public static bool EnableTTAMode => CurrentSettingsAccessor.GetBool("enablettamode", false);

    /// <summary>
    /// An empty stored model name is replaced by realesr-animevideov3.
    /// </summary>
    public static string ImageUpScaleModel => CurrentSettingsAccessor.GetValue("UpScaleModel").IfEmptyUse("realesr-animevideov3");

    public static bool ImageUpscaleDouble
    {
        get => CurrentSettingsAccessor.GetBool(nameof(ImageUpscaleDouble), false);
        set => CurrentSettingsAccessor.SetValue(nameof(ImageUpscaleDouble), value.ToString());
    }

    public static string? VideoUpScaleTo
    {
        get
        {
            // Unlike the other Automatic settings, an empty value defaults to 1920:1080. Null is
            // returned only when Automatic was stored explicitly.
            var val = CurrentSettingsAccessor.GetValue("UpScaleTo").IfEmptyUse("1920:1080");
            if (val.IsEqualToInsensitive("Automatic")) return null;
            return val;
        }
    }

    public static string? VideoResolution
    {
        get
        {
            var val = CurrentSettingsAccessor.GetValue("VideoResolution").IfEmptyUse("Automatic");
            if (val.IsEqualToInsensitive("Automatic")) return null;
            return val;
        }
    }
    /// <summary>
    /// Defaults to ignoreratio when nothing is stored.
    /// </summary>
    public static string VideoUpScaleToMode => CurrentSettingsAccessor.GetValue("UpScaleToMode").IfEmptyUse("ignoreratio");

    public static int XChatGPTChatLLMStopSeconds
    {
        // The getter multiplies the stored number by 10 while the setter stores the value
        // unscaled. A stored 1 therefore reads as 10, and a stored 2 as 20.
        get => int.Parse(CurrentSettingsAccessor.GetValue(nameof(XChatGPTChatLLMStopSeconds), "1")) * 10;
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTChatLLMStopSeconds), value.ToString());

    }

    public static int XChatGPTChatLLMTimeoutSeconds
    {
        // Defaults to 600 seconds when IsChatPDFApp holds, which includes the chat video package,
        // and to 120 otherwise.
        get => int.Parse(CurrentSettingsAccessor.GetValue(nameof(XChatGPTChatLLMTimeoutSeconds), IsChatPDFApp ? "600" : "120"));
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTChatLLMTimeoutSeconds), value.ToString());

    }

    public static int StableDiffusionTimeoutSeconds
    {
        // The default is seven days expressed in seconds, 7 × 24 × 60 × 60 = 604800.
        get => int.Parse(CurrentSettingsAccessor.GetValue(nameof(StableDiffusionTimeoutSeconds), (7 * 24 * 60 * 60).ToString()));
        set => CurrentSettingsAccessor.SetValue(nameof(StableDiffusionTimeoutSeconds), value.ToString());

    }

    public static int XChatGPTChatLLMStopSecondsLong
    {
        // Also scaled by 10 on read, with a default of 3 giving 30.
        get => int.Parse(CurrentSettingsAccessor.GetValue(nameof(XChatGPTChatLLMStopSecondsLong), "3")) * 10;
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTChatLLMStopSecondsLong), value.ToString());

    }

    public static bool XChatGPTChatLLMShowLogoControl
    {
        get => CurrentSettingsAccessor.GetBool(nameof(XChatGPTChatLLMShowLogoControl), true);
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTChatLLMShowLogoControl), value.ToString());

    }

    public static bool XChatGPTSpeechEnabled
    {
        // Speech defaults to on only in the voice assistant package.
        get => CurrentSettingsAccessor.GetBool(nameof(XChatGPTSpeechEnabled), IsVoiceAssistantApp);
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTSpeechEnabled), value.ToString());

    }

    public static bool XChatGPTTextSelectionEnabled
    {
        // Text selection defaults to on for the voice assistant package or when IsIOSApp holds,
        // which is a constant false in this class.
        get => CurrentSettingsAccessor.GetBool(nameof(XChatGPTTextSelectionEnabled), IsVoiceAssistantApp || IsIOSApp);
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTTextSelectionEnabled), value.ToString());

    }

    public static bool XChatGPTTextStreamingEnabled
    {
        get => CurrentSettingsAccessor.GetBool(nameof(XChatGPTTextStreamingEnabled), false);
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTTextStreamingEnabled), value.ToString());

    }

    public static bool XChatGPTTextStreamingDisabled
    {
        // Stored under its own key, separate from XChatGPTTextStreamingEnabled, so both flags can
        // be true at once. This one defaults to true for the faster speech studio package.
        get => CurrentSettingsAccessor.GetBool(nameof(XChatGPTTextStreamingDisabled), IsFasterSpeechStudioApp);
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTTextStreamingDisabled), value.ToString());

    }

    public static bool XChatGPTListenEnabled
    {
        // Listening defaults to on everywhere except the subtitle translator and WhisperUI
        // packages.
        get => CurrentSettingsAccessor.GetBool(nameof(XChatGPTListenEnabled), !IsSubtitleTranslatorApp && !IsWhisperUIApp);
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTListenEnabled), value.ToString());

    }

    public static string XChatGPTSystemMessage
    {
        get => CurrentSettingsAccessor.GetValue(nameof(XChatGPTSystemMessage), "");
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTSystemMessage), value);
    }
    public static bool XChatGPTChatLLMShowPreviewLabelControl
    {
        // Defaults to IsChatGPTApp, as ShowPromptCards does, while the conversation style control
        // below defaults to true.
        get => CurrentSettingsAccessor.GetBool(nameof(XChatGPTChatLLMShowPreviewLabelControl), IsChatGPTApp);
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTChatLLMShowPreviewLabelControl), value.ToString());

    }

    public static bool XChatGPTChatLLMShowConversationStyleControl
    {
        get => CurrentSettingsAccessor.GetBool(nameof(XChatGPTChatLLMShowConversationStyleControl), true);
        set => CurrentSettingsAccessor.SetValue(nameof(XChatGPTChatLLMShowConversationStyleControl), value.ToString());

    }

    public static bool UseChatLLM
    {
        get => CurrentSettingsAccessor.GetBool(nameof(UseChatLLM), false);
        set => CurrentSettingsAccessor.SetValue(nameof(UseChatLLM), value.ToString());
    }

    /// <summary>
    /// Returns true only when the stored expiry parses as a long, decodes through
    /// DateTime.FromBinary, and lies after the current UTC time. A missing, empty or non-numeric
    /// value, or a past date, gives false.
    /// </summary>
    public static bool IsLicenseActive
    {
        get
        {
            var expiryDate = LicenseExpirationDate;
            if (expiryDate is not null && expiryDate.IsNotEmptyItems() && long.TryParse(expiryDate, out var expiryDateBinary))
            {
                var actualDate = DateTime.FromBinary(expiryDateBinary);
                var timeNow = DateTime.UtcNow;
                if (actualDate > timeNow) return true;
            }
            return false;
        }
    }

    public static string? UserIDTracker
    {
        // Kept in SettingService rather than the settings accessor, with null as the default.
        get => SettingService.Get<string?>(nameof(UserIDTracker), null);
        set => SettingService.Set<string?>(nameof(UserIDTracker), value);
    }
    public static string? InstalledID
    {
        get => CurrentSettingsAccessor.GetValue(nameof(InstalledID));
        set => CurrentSettingsAccessor.SetValue(nameof(InstalledID), value);
    }
    public static bool IsUserRated
    {
        get => CurrentSettingsAccessor.GetBool(nameof(IsUserRated), false);
        set => CurrentSettingsAccessor.SetValue(nameof(IsUserRated), value.ToString());
    }
    public static string? SaveLocationPath
    {
        get => CurrentSettingsAccessor.GetValue(nameof(SaveLocationPath));
        set => CurrentSettingsAccessor.SetValue(nameof(SaveLocationPath), value);
    }
    public static string? ffmpeg_segment_time_file
    {
        // Segment time for file processing defaults to 00:01:00, while ffmpeg_segment_time further
        // down defaults to the plain number 6. The two keys hold different formats.
        get => CurrentSettingsAccessor.GetValue(nameof(ffmpeg_segment_time_file)).IfEmptyUse("00:01:00");
        set => CurrentSettingsAccessor.SetValue(nameof(ffmpeg_segment_time_file), value);
    }

    public static bool UseFloatWindow
    {
        // Defaults to on for the downloader and instant mic-to-text packages.
        get => CurrentSettingsAccessor.GetBool(nameof(UseFloatWindow), IsDownloaderApp || IsInstantMicToTextApp);
        set => CurrentSettingsAccessor.SetValue(nameof(UseFloatWindow), value.ToString());
    }
    /// <summary>
    /// Defaults to mp3 when no encoder is stored.
    /// </summary>
    public static string? LiveTranscriptAudioEncoder => CurrentSettingsAccessor.GetValue(nameof(LiveTranscriptAudioEncoder)).IfEmptyUse("mp3");

    public static string? WhisperTask
    {
        get => CurrentSettingsAccessor.GetValue("WhisperTask");
    }

    public static bool WhisperTaskTranslate
    {
        // True only when WhisperTask is exactly translate, compared ordinally.
        get => CurrentSettingsAccessor.GetValue("WhisperTask") == "translate";
        // Writing false stores an empty string, so WhisperTask then returns that empty text rather
        // than a task name.
        set => CurrentSettingsAccessor.SetValue("WhisperTask", value ? "translate" : string.Empty);
    }
    public static bool FloatWindowIsTransparent
    {
        get => CurrentSettingsAccessor.GetBool(nameof(FloatWindowIsTransparent), false);
        // The three float-window setters write first and then raise PropertyChanged with the
        // accessor as sender, so handlers read the new value. Always-on-top defaults to true, and
        // the other two default to false.
        set
        {
            CurrentSettingsAccessor.SetValue(nameof(FloatWindowIsTransparent), value.ToString());
            PropertyChanged?.Invoke(CurrentSettingsAccessor, new PropertyChangedEventArgs(nameof(FloatWindowIsTransparent)));
        }
    }
    public static bool FloatWindowAlwaysOnTop
    {
        get => CurrentSettingsAccessor.GetBool(nameof(FloatWindowAlwaysOnTop), true);
        set
        {
            CurrentSettingsAccessor.SetValue(nameof(FloatWindowAlwaysOnTop), value.ToString());
            PropertyChanged?.Invoke(CurrentSettingsAccessor, new PropertyChangedEventArgs(nameof(FloatWindowAlwaysOnTop)));
        }
    }
    public static bool FloatWindowIsResize
    {
        get => CurrentSettingsAccessor.GetBool(nameof(FloatWindowIsResize), false);
        set
        {
            CurrentSettingsAccessor.SetValue(nameof(FloatWindowIsResize), value.ToString());
            PropertyChanged?.Invoke(CurrentSettingsAccessor, new PropertyChangedEventArgs(nameof(FloatWindowIsResize)));
        }
    }

    public static bool WhisperUploadBytes
    {
        get => CurrentSettingsAccessor.GetBool("WhisperUploadBytes", false);
    }

    public static bool HttpStartServer
    {
        get => CurrentSettingsAccessor.GetBool(nameof(HttpStartServer), false);
    }
    public static bool IgnoreCache
    {
        // Always true while a debugger is attached, whatever is stored, and GetBool is skipped in
        // that case.
        get => Debugger.IsAttached || CurrentSettingsAccessor.GetBool(nameof(IgnoreCache), false);
    }
    public static bool IgnoreTrimCacheCache
    {
        // Defaults to true, unlike IgnoreCache.
        get => CurrentSettingsAccessor.GetBool(nameof(IgnoreTrimCacheCache), true);
    }
    public static bool HttpStartServerAnyIP
    {
        get => CurrentSettingsAccessor.GetBool(nameof(HttpStartServerAnyIP), false);
    }
    public static string HttpStartServerCustomPort
    {
        // Returns the literal Auto when unset. A port number is returned only as text.
        get => CurrentSettingsAccessor.GetValue(nameof(HttpStartServerCustomPort), "Auto");
    }

    public static bool WhisperDebug
    {
        get => CurrentSettingsAccessor.GetBool(nameof(WhisperDebug), false);
    }
    private static string ParallelThreadCountString
    {
        // Reads the key ParallelThreadCount, named after the public property, with a default of 2.
        get => CurrentSettingsAccessor.GetValue(nameof(ParallelThreadCount), "2");
    }
    public static int ParallelThreadCount
    {
        // An empty value is replaced with 2. If AsInt still yields null the result is
        // default(int), which is 0, not 2.
        get => ParallelThreadCountString.IfEmptyUse("2").AsInt() ?? default;
    }
    /// <summary>
    /// Starts from a base service name and lets each later matching flag replace it. A package
    /// matching several flags gets the last one's name, and a stored value under this key overrides
    /// all of them.
    /// </summary>
    public static string HttpStartServerServiceName
    {
        get
        {
            var name = "ixrevik_whisper";
            if (IsDownloaderApp) name = "ixrevik_aria2c";
            if (IsWhisperUIApp) name = "ixrevik_whisper";
            if (IsTTSApp) name = "ixrevik_tts";
            if (IsFasterSpeechStudioApp) name = "ixrevik_tts_studio";
            return CurrentSettingsAccessor.GetValue(nameof(HttpStartServerServiceName), name);
        }
    }

    /// <summary>
    /// True for the WhisperUI and PDF converter packages and false elsewhere. It is used only as
    /// the default for UseBackgroundImage.
    /// </summary>
    private static bool DefaultUseBackgroundImage
    {
        get
        {
            if (IsWhisperUIApp) return true;
            if (IsPDFConverterApp) return true;
            return false;
        }
    }

    public static bool UseBackgroundImage
    {
        get => CurrentSettingsAccessor.GetBool(nameof(UseBackgroundImage), DefaultUseBackgroundImage);
    }
    public static bool UseBackgroundIsRunning
    {
        // Of the background and FFmpeg switches below, the running indicator, file cutting and
        // device-loss detection default to on, while device listing and the CLI display default to
        // off.
        get => CurrentSettingsAccessor.GetBool(nameof(UseBackgroundIsRunning), true);
    }
    public static bool UseFFmpegListDevices
    {
        get => CurrentSettingsAccessor.GetBool(nameof(UseFFmpegListDevices), false);
    }
    public static bool UseFFmpegCutFiles
    {
        get => CurrentSettingsAccessor.GetBool(nameof(UseFFmpegCutFiles), true);
    }
    public static bool UseDetectDeviceLost
    {
        get => CurrentSettingsAccessor.GetBool(nameof(UseDetectDeviceLost), true);
    }
    public static bool WhisperDisplayCLI
    {
        get => CurrentSettingsAccessor.GetBool(nameof(WhisperDisplayCLI), false);
    }
    public static bool UseDarkTheme
    {
        // Defaults to a light theme for the SRTGen package and a dark theme for all others when
        // nothing is stored.
        get => IsSRTGenApp ? CurrentSettingsAccessor.GetBool(nameof(UseDarkTheme), false) : CurrentSettingsAccessor.GetBool(nameof(UseDarkTheme), true);
    }
    public static string WhisperCppMainFolder
    {
        // Falls back to the folder name whisper-bin-x64 when the stored text is empty.
        get => CurrentSettingsAccessor.GetValue(nameof(WhisperCppMainFolder)).IfEmptyUse("whisper-bin-x64");
        set => CurrentSettingsAccessor.SetValue(nameof(WhisperCppMainFolder), value);
    }
    public static string StableDiffusionCppMainFolder
    {
        // When the stored value is empty, CudaDetection.IsCudaAvailable runs on every read to pick
        // between the CUDA and AVX2 folder names.
        get => CurrentSettingsAccessor.GetValue(nameof(StableDiffusionCppMainFolder)).IfEmptyUse(CudaDetection.IsCudaAvailable() ? "sd-master-48bcce4-bin-win-cuda12-x64" : "sd-master-48bcce4-bin-win-avx2-x64");
        set => CurrentSettingsAccessor.SetValue(nameof(StableDiffusionCppMainFolder), value);
    }
    public static string ffmpeg_segment_time
    {
        get => CurrentSettingsAccessor.GetValue(nameof(ffmpeg_segment_time)).IfEmptyUse("6");
    }

    /// <summary>
    /// Holds a language name such as English or Auto. Both GetUserLanguageAriaNg and
    /// SetUserLanguage translate it into codes.
    /// </summary>
    public static string? Language => CurrentSettingsAccessor.GetValue("Language");

    /// <summary>
    /// Maps the stored language name to a code: English and Auto give en, and the two Chinese
    /// variants give zh_Hans and zh-Hant. Any other or missing name leaves the code empty, which
    /// the final IfEmptyUse turns into en.
    /// </summary>
    public static string? GetUserLanguageAriaNg()
    {
        var lang = Language;
        string displayLanguage = string.Empty;
        switch (lang)
        {
            case "English":
                displayLanguage = "en";
                break;
            case "ChineseSimplified":
                displayLanguage = "zh_Hans";
                break;
            case "ChineseTraditional":
                displayLanguage = "zh-Hant";
                break;
            case "Auto":
                displayLanguage = "en";
                break;
        }

        return displayLanguage.IfEmptyUse("en");
    }

    public static bool PlaybackShowSystemTime
    {
        get => IOC.Container.GetInstance<SettingsAccessor>().GetBool("PlaybackShowSystemTime", false);

    }

    /// <summary>
    /// Maps the stored language name to a culture code and applies it as the app's primary language
    /// override. An unrecognised or missing name leaves the code empty.
    /// </summary>
    public static void SetUserLanguage()
    {
        var lang = Language;
        string displayLanguage = string.Empty;
        switch (lang)
        {
            case "English": displayLanguage = "en-US"; break;
            case "ChineseSimplified": displayLanguage = "zh-CN"; break;
            case "ChineseTraditional": displayLanguage = "zh-Hant"; break;
            case "Arabic": displayLanguage = "ar"; break;
            case "French": displayLanguage = "fr"; break;
            case "German": displayLanguage = "de"; break;
            case "Italian": displayLanguage = "it"; break;
            case "Japanese": displayLanguage = "ja"; break;
            case "Korean": displayLanguage = "ko"; break;
            case "Portuguese": displayLanguage = "pt"; break;
            case "Russian": displayLanguage = "ru"; break;
            case "Spanish": displayLanguage = "es"; break;
            case "Turkish": displayLanguage = "tr"; break;
            case "Auto": displayLanguage = "auto"; break;

        }

        // Auto clears the override so the system language applies. An empty code from an unknown
        // name reaches the else branch and also assigns an empty string, with the same effect.
        if (displayLanguage.Equals("auto"))
        {
            Windows.Globalization.ApplicationLanguages.PrimaryLanguageOverride = string.Empty;
        }
        else
        {
            Windows.Globalization.ApplicationLanguages.PrimaryLanguageOverride = displayLanguage;
        }



    }

    public static void TryVibration()
    {
    }
    /// <summary>
    /// Under IsUno5App, the voice clone, subtitle downloader and XLSX Q&amp;A packages return
    /// false. Otherwise the result is true for the JustNotepad package or whenever IsUno5App holds.
    /// </summary>
    public static bool AdaptiveTheme
    {
        get
        {
            if (IsUno5App)
            {
                if (IsAIVoiceCloneApp) return false;
                else if (IsSubtitleDownloaderApp) return false;
                else if (IsAIXLSXQnAApp) return false;
            }

            return IsJustNotepadApp || IsUno5App;
        }
    }

    public static bool NoOfflineModels
    {
        get
        {
            // True only under IsUno5App and only for the voice assistant package, or for
            // IntelliAIChat when IsIOSApp holds, which is false in this class.
            return IsUno5App && (IsVoiceAssistantApp || (IsIntelliAIChatApp && IsIOSApp));
        }
    }

    /// <summary>
    /// The package flags from here on test AppInfo.PackageFamilyName on every read. string.Contains
    /// without a comparison argument is ordinal and case-sensitive, so only the checks that pass
    /// StringComparison.OrdinalIgnoreCase or use IsEqualToInsensitive ignore letter case. The flags
    /// are not exclusive, and one identity can satisfy several.
    /// </summary>
    public static bool IsChatGGUFApp
    {
        get => AppInfo.PackageFamilyName.Contains("ChatGGUF");
    }

    public static bool IsLLaVAApp
    {
        get => AppInfo.PackageFamilyName.Contains("PodcastsListenWatchInformsInspires");
    }

    public static bool IsVideoMakerApp
    {
        get => AppInfo.PackageFamilyName.Contains("xxxxxxxxxxxxx");
    }

    public static bool IsPDFConverterApp
    {
        get => AppInfo.PackageFamilyName.Contains("PilotPlayer");
    }

    public static bool IsJustNotepadApp
    {
        get => AppInfo.PackageFamilyName.Contains("JustNotepad");
    }

    public static bool IsFasterWhisperApp
    {
        // This flag is a superset of IsFastTranscribeApp, which in turn contains
        // IsAIFastTranscriberApp. An identity matching the narrowest name makes all three true.
        get => AppInfo.PackageFamilyName.Contains("FasterWhisper") || AppInfo.PackageFamilyName.Contains("FastTranscribe") || (AppInfo.PackageFamilyName.Contains("AIFastTranscriber"));
    }

    public static bool IsFastTranscribeApp
    {
        get => AppInfo.PackageFamilyName.Contains("FastTranscribe") || (AppInfo.PackageFamilyName.Contains("AIFastTranscriber"));
    }

    public static bool IsAIFastTranscriberApp
    {
        get => AppInfo.PackageFamilyName.Contains("AIFastTranscriber");
    }

    public static bool IsPhotoMakerAIApp
    {
        get => AppInfo.PackageFamilyName.Contains("AIPersonaForge");
    }




    public static bool IsYouTubeNextApp
    {
        get => AppInfo.PackageFamilyName.Contains("YouTubeNext");
    }

    public static bool IsDownloaderApp
    {
        get => AppInfo.PackageFamilyName.Contains("XDownloader");
    }

    public static bool IsFRPCUIApp
    {
        get => AppInfo.PackageFamilyName.Contains("FRPUI");
    }

    public static bool IsVectorsAPIApp
    {
        // Constant false, so any default depending on it takes the non-vectors branch.
        get => false;
    }

    public static bool IsChatPDFApp
    {
        // Also true for every chat video identity, which in turn affects the timeout and the
        // Whisper model default.
        get => AppInfo.PackageFamilyName.Contains("ChatPDF") || IsChatVideoApp;
    }

    public static bool IsYtDlpMusicApp
    {
        get => AppInfo.PackageFamilyName.Contains("MDownloader") || AppInfo.PackageFamilyName.Contains("AudioGrabberPro");
    }

    public static bool IsPodcastDLApp
    {
        get => AppInfo.PackageFamilyName.Contains("PDownloader");
    }

    public static bool IsTTSApp
    {
        // Matches any identity containing uppercase TTS, plus the voice creator package. A
        // lowercase tts does not match because the comparison is case-sensitive.
        get => AppInfo.PackageFamilyName.Contains("TTS") || AppInfo.PackageFamilyName.Contains("AIVoiceCreator");
    }

    public static bool IsAIVoiceCreatorApp
    {
        get => AppInfo.PackageFamilyName.Contains("AIVoiceCreator");
    }
    public static bool IsHeicStudioApp
    {
        get => AppInfo.PackageFamilyName.Contains("HeicStudio");
    }
    public static bool IsChatGPTApp
    {
        get => AppInfo.PackageFamilyName.Contains("XChatGPT");
    }

    public static bool IsTranscribeProApp
    {
        get => AppInfo.PackageFamilyName.Contains("TranscribePro");
    }

    public static bool IsLLAMA2App
    {
        get => AppInfo.PackageFamilyName.Contains("LLAMA2");
    }

    public static bool IsPhi3MiniApp
    {
        get => AppInfo.PackageFamilyName.Contains("Phi-33.8BChat");
    }

    public static bool IsAzureOpenAIChatApp
    {
        get => AppInfo.PackageFamilyName.Contains("AzureOpenAIChat");
    }

    public static bool IsCodeLlamaApp
    {
        get => AppInfo.PackageFamilyName.Contains("CodeLlama");
    }

    public static bool IsMistral7BApp
    {
        get => AppInfo.PackageFamilyName.Contains("Mistral7B");
    }

    public static bool IsGemma7BChatApp
    {
        get => AppInfo.PackageFamilyName.Contains("Gemma7BChat");
    }
    public static bool IsAIQuickTranslatorApp
    {
        get => AppInfo.PackageFamilyName.Contains("AIQuickTranslator");
    }

    public static bool IsGemmaAIChatApp
    {
        get => AppInfo.PackageFamilyName.Contains("GemmaAIChat");
    }

    public static bool IsAIMeetingNotesApp
    {
        get => AppInfo.PackageFamilyName.Contains("AIMeetingNotes");
    }
    public static bool IsAIBatchImageResizerApp
    {
        get => AppInfo.PackageFamilyName.Contains("AIBatchImageResizer");
    }

    public static bool IsAIBulkFileRenamerApp
    {
        get => AppInfo.PackageFamilyName.Contains("AIBulkFileRenamer");
    }

    public static bool IsPasswordHello2App
    {
        get => AppInfo.PackageFamilyName.Contains("PasswordHello");
    }

    public static bool IsAppGeneratorApp
    {
        get => AppInfo.PackageFamilyName.Contains("AppGenerator");
    }

    public static bool IsChatVideoApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.vidqa") ||
      AppInfo.PackageFamilyName.Contains("VidQA");
    }

    public static bool IsScorpioPlayerApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.scorpioplayervnext");
    }

    public static bool IsFaceFusionApp
    {
        // Union of the FaceFusion-based package identities. The individual flags that follow let
        // defaults such as GetDefaultFrameProcessorForApp tell them apart. Only the AIFaceStudio
        // check ignores case.
        get => AppInfo.PackageFamilyName.Contains("6496020D84A20") ||
            AppInfo.PackageFamilyName.Contains("AIFaceClone") ||
            AppInfo.PackageFamilyName.Contains("AIPhotoVideoColorizer") ||
            AppInfo.PackageFamilyName.Contains("AIBatchPhotoColorizer") ||
            AppInfo.PackageFamilyName.Contains("AIBatchPhotoFaceChanger") ||
            AppInfo.PackageFamilyName.Contains("AIPhotoVideoEnhancer") ||
            AppInfo.PackageFamilyName.Contains("AIPhotoVideoFaceChanger") ||
            AppInfo.PackageFamilyName.Contains("FaceSwapStudio") ||
            AppInfo.PackageFamilyName.Contains("AIFaceStudio", StringComparison.OrdinalIgnoreCase);
    }

    public static bool IsAIPhotoVideoEnhancerApp
    {
        get => AppInfo.PackageFamilyName.Contains("AIPhotoVideoEnhancer");
    }

    public static bool IsAIPhotoVideoFaceChangerApp
    {
        get => AppInfo.PackageFamilyName.Contains("AIPhotoVideoFaceChanger");
    }

    public static bool IsFaceSwapStudioApp
    {
        get => AppInfo.PackageFamilyName.Contains("FaceSwapStudio");
    }

    public static bool IsAIFaceStudioApp
    {
        get => AppInfo.PackageFamilyName.Contains("AIFaceStudio", StringComparison.OrdinalIgnoreCase);
    }

    public static bool IsPhotoVideoColorizerApp
    {
        // Covers both the photo-video and batch colorizers; IsBatchPhotoColorizerApp below picks
        // out the batch one alone.
        get => AppInfo.PackageFamilyName.Contains("AIPhotoVideoColorizer") ||
            AppInfo.PackageFamilyName.Contains("AIBatchPhotoColorizer");
    }

    public static bool IsBatchPhotoColorizerApp
    {
        get => AppInfo.PackageFamilyName.Contains("AIBatchPhotoColorizer");
    }

    public static bool IsBatchPhotoFaceChangerApp
    {
        get => AppInfo.PackageFamilyName.Contains("AIBatchPhotoFaceChanger");
    }

    public static bool IsAIFaceCloneApp
    {
        get => AppInfo.PackageFamilyName.Contains("AIFaceClone");
    }

    public static bool IsAacStudioApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.aac") ||
          AppInfo.PackageFamilyName.Contains("AacStudio");
    }

    public static bool IsImageConversionStudioApp
    {
        get => AppInfo.PackageFamilyName.Contains("ImageConversionStudio");
    }

    public static bool IsAIVideoUpscalerApp
    {
        // Matches the exact upscaler identity, the AIVideoUpscaler name, or the
        // AIPhotoVideoUpscaler name, so the photo-video upscaler also counts as a video upscaler.
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.upscalevideo") ||
          AppInfo.PackageFamilyName.Contains("AIVideoUpscaler") ||
          AppInfo.PackageFamilyName.Contains("AIPhotoVideoUpscaler");
    }
    /// <summary>
    /// These fields are public and mutable. When non-null they override package-name detection in
    /// IsMegaZoomApp and IsAIPhotoVideoUpscalerApp, and setting them back to null restores
    /// detection. Changes raise no notification.
    /// </summary>
    public static bool? RuntimeIsMegaZoomApp = null;
    public static bool? RuntimeIsAIPhotoVideoUpscalerApp = null;
    public static bool IsAIPhotoVideoUpscalerApp
    {
        // Returns the runtime override when one is set, even false, and otherwise checks the
        // package name.
        get => RuntimeIsAIPhotoVideoUpscalerApp ??
            AppInfo.PackageFamilyName.Contains("AIPhotoVideoUpscaler");
    }

    /// <summary>
    /// Always checks the package name and ignores RuntimeIsAIPhotoVideoUpscalerApp.
    /// </summary>
    public static bool IsAIPhotoVideoUpscalerAppForced
    {
        get => AppInfo.PackageFamilyName.Contains("AIPhotoVideoUpscaler");
    }

    public static bool IsVoiceMakerApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.voicemaker") ||
          AppInfo.PackageFamilyName.Contains("PowerX");
    }

    public static bool IsFasterSpeechStudioApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.fss") ||
          AppInfo.PackageFamilyName.Contains("ScorpioPlayerRemoteforMobile");
    }

    public static bool IsFasterTTSApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.fastertts") ||
          AppInfo.PackageFamilyName.Contains("RESTMan");
    }

    public static bool IsInstantMicToTextApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.mic") ||
          AppInfo.PackageFamilyName.Contains("34702IXREVIK.SCORPIO");
    }
    public static bool IsWhisperUIApp
    {
        // Also true for TranscribePro identities, so that package gets every WhisperUI-based
        // default as well as its own IsTranscribeProApp behaviour.
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.whisper") ||
          AppInfo.PackageFamilyName.Contains("WhisperUI") || AppInfo.PackageFamilyName.Contains("TranscribePro");
    }

    public static bool IsAIDictationProApp
    {
        get => AppInfo.PackageFamilyName.Contains("AIDictationPro", System.StringComparison.OrdinalIgnoreCase);
    }

    public static bool IsPixelPioneerApp //megazoom is included as it is the upgraded version
    {
        // Includes IsMegaZoomApp, and therefore its runtime override. Setting RuntimeIsMegaZoomApp
        // to true makes this flag true in any package.
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.upscaleimg") ||
          AppInfo.PackageFamilyName.Contains("PixelPioneer") || IsMegaZoomApp;
    }

    public static bool IsMegaZoomApp
    {
        get => RuntimeIsMegaZoomApp ?? (AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.megazoom") ||
          AppInfo.PackageFamilyName.Contains("MegaZoom"));
    }

    public static bool IsHevcStudioApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.hevc") ||
          AppInfo.PackageFamilyName.Contains("HevcStudio");
    }

    public static bool IsAIFormatConverterApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.AIFormatConverter") ||
        AppInfo.PackageFamilyName.Contains("AIFormatConverter");
    }

    public static bool IsAIOCRApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.AIOCR") ||
        AppInfo.PackageFamilyName.Contains("AIOCR");
    }

    public static bool IsAIImageQnAApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.AIImageQnA") ||
        AppInfo.PackageFamilyName.Contains("AIImageQnA");
    }

    public static bool IsAIFFmpegApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.AIFFmpeg") ||
        AppInfo.PackageFamilyName.Contains("AIFFmpeg");
    }

    public static bool IsAIMediaToolkitApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.aimediatoolkit") ||
        AppInfo.PackageFamilyName.Contains("AIMediaToolkit");
    }

    public static bool IsAIPowerShellApp
    {
        // Also true for every AITerminal identity through IsAITerminal.
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.AIPowerShell") ||
        AppInfo.PackageFamilyName.Contains("AIPowerShell") || IsAITerminal;
    }

    public static bool IsAITerminal
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.AITerminal") ||
        AppInfo.PackageFamilyName.Contains("AITerminal");
    }
    public static bool IsIxrevikCodeApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.ixrevikcode") ||
        AppInfo.PackageFamilyName.Contains("IxrevikCode", StringComparison.OrdinalIgnoreCase);
    }

    public static bool IsAISSHApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.aissh") ||
        AppInfo.PackageFamilyName.Contains("AISSH");
    }

    public static bool IsAIDesktopOrganizerApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.aidesktoporganizer") ||
        AppInfo.PackageFamilyName.Contains("AIDesktopOrganizer");
    }

    public static bool IsTSQLFormatterApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.tsqlformatter") ||
        AppInfo.PackageFamilyName.Contains("T-SQLFormatter");
    }

    public static bool IsAIAskTubeApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.AIAskTube") ||
        AppInfo.PackageFamilyName.Contains("AIAskTube");
    }

    public static bool IsAIPDFQnAApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.AIPDFQnA") ||
        AppInfo.PackageFamilyName.Contains("AIPDFQnA");
    }

    public static bool IsAIVideoCreatorApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.aivideocreator") ||
        AppInfo.PackageFamilyName.Contains("AIVideoCreator");
    }

    public static bool IsAIVideoFrameRateEnhancherApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.aivideoframerateenhancher") ||
        AppInfo.PackageFamilyName.Contains("AIVideoFrameRateEnhancher");
    }

    public static bool IsEmailExporterApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.emailexporter") ||
        AppInfo.PackageFamilyName.Contains("EmailExporter");
    }

    public static bool IsAISQLQueryBuilderApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.aisqlquerybuilder") ||
        AppInfo.PackageFamilyName.Contains("AISQLQueryBuilder");
    }

    public static bool IsAITextTranslatorApp
    {
        // Accepts two exact identities or any name containing AITextTranslator.
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("48587ixvezo.AITextTranslator") || AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.aitexttranslator") ||
        AppInfo.PackageFamilyName.Contains("AITextTranslator");
    }

    public static bool IsAIPDFGeneratorApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.aipdfgenerator") ||
        AppInfo.PackageFamilyName.Contains("AIPDFGenerator");
    }

    public static bool IsAIDOCXGeneratorApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.aidocxgenerator") ||
        AppInfo.PackageFamilyName.Contains("AIDOCXGenerator");
    }

    public static bool IsAIXLSXGeneratorApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.aixlsxgenerator") ||
        AppInfo.PackageFamilyName.Contains("AIXLSXGenerator");
    }

    public static bool IsAIPPTXGeneratorApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.aipptxgenerator") ||
        AppInfo.PackageFamilyName.Contains("AIPPTXGenerator");
    }

    public static bool IsAIDOCXQnAApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.AIDOCXQnA") ||
        AppInfo.PackageFamilyName.Contains("AIDOCXQnA");
    }

    public static bool IsAIXLSXQnAApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.AIXLSXQnA") ||
        AppInfo.PackageFamilyName.Contains("AIXLSXQnA");
    }

    public static bool IsAIVoiceTypingApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.aivoicetyping") ||
        AppInfo.PackageFamilyName.Contains("AIVoiceTyping");
    }

    public static bool IsAIPPTXQnAApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.AIPPTXQnA") ||
        AppInfo.PackageFamilyName.Contains("AIPPTXQnA");
    }

    public static bool IsAICurrencyApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.AICurrency") ||
        AppInfo.PackageFamilyName.Contains("AICurrency");
    }

    public static bool IsAICocktailsEssentialsApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.aicocktailsessentials") ||
        AppInfo.PackageFamilyName.Contains("AICocktailsEssentials");
    }

    public static bool IsUTCNowApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.UTCNow") ||
        AppInfo.PackageFamilyName.Contains("UTCNow");
    }

    public static bool IsAssistantMaxApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.AssistantMax") ||
        AppInfo.PackageFamilyName.Contains("AssistantMax");
    }

    public static bool IsSubtitleTranslatorApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.subtitletranslator") ||
          AppInfo.PackageFamilyName.Contains("SubtitleTranslator");
    }

    public static bool IsSRTGenApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.srt") ||
          AppInfo.PackageFamilyName.Contains("SRTGen");
    }

    public static bool IsIntelliAIChatApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.llamachat") ||
          AppInfo.PackageFamilyName.Contains("IntelliAIChat");
    }

    public static bool IsYtDlpApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.videodl") ||
          AppInfo.PackageFamilyName.Contains("YDownloader");
    }

    public static bool IsDebuggerTcpEnabled
    {
        get => false;
    }

    public static bool IsBatchPhotoEXIFRemoverApp
    {
        get => AppInfo.PackageFamilyName.Contains("BatchPhotoEXIFRemover", StringComparison.OrdinalIgnoreCase);
    }

    public static bool IsPrivacyPhotoCleanerApp
    {
        get => AppInfo.PackageFamilyName.Contains("PrivacyPhotoCleaner", StringComparison.OrdinalIgnoreCase);
    }

    public static bool IsAudioGrabberProApp
    {
        get => AppInfo.PackageFamilyName.Contains("AudioGrabberPro", StringComparison.OrdinalIgnoreCase);
    }

    public static bool IsScorpioMediaServerApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.sms") ||
          AppInfo.PackageFamilyName.Contains("SCORPIOMEDIASERVER2025");
    }

    public static bool IsSubtitleDownloaderApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.subtitle") ||
          AppInfo.PackageFamilyName.Contains("SDownloader");
    }

    public static bool IsMediaInfoProbeApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.mediainfo") ||
          AppInfo.PackageFamilyName.Contains("MediaInfoProbe");
    }

    public static bool IsTranslatorGPTApp
    {
        // Includes TranslatePro identities, which UseLightTheme excludes again by testing
        // IsTranslateProApp.
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.translator") ||
          AppInfo.PackageFamilyName.Contains("TranscoderUWP") || AppInfo.PackageFamilyName.Contains("TranslatePro");
    }

    public static bool IsTranslateProApp
    {
        get => AppInfo.PackageFamilyName.Contains("TranslatePro");
    }

    public static bool IsIELTSWordApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.words") ||
          AppInfo.PackageFamilyName.Contains("IELTSWord");
    }

    public static bool IsStableDiffusionApp
    {
        // Also true for ImagineIt identities, which have their own IsImagineItApp flag below.
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.sd") ||
          AppInfo.PackageFamilyName.Contains("StableDiffusionUI") || AppInfo.PackageFamilyName.Contains("ImagineIt");
    }

    public static bool IsImagineItApp
    {
        get => AppInfo.PackageFamilyName.Contains("ImagineIt");
    }

    public static bool IsSD3ModelApp
    {
        // Constant false, so the SD3 branches in the sampling and CFG scale defaults are not taken
        // in this build.
        get => false;
    }

    public static bool IsSoftDeckApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.softdeck") ||
          AppInfo.PackageFamilyName.Contains("SoftDeck");
    }

    public static bool IsConvertCaseApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.convertcase") ||
          AppInfo.PackageFamilyName.Contains("ConvertCase");
    }

    public static bool IsBase64DecodeEncodeApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.Base64DecodeEncode") ||
          AppInfo.PackageFamilyName.Contains("Base64DecodeEncode");
    }

    public static bool IsLLAMA3App
    {
        // Shares one exact identity with IsIntelliAIChatApp, so that package satisfies both flags
        // and the defaults of both.
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.llamachat") ||
          AppInfo.PackageFamilyName.Contains("BluetoothSpeaker");
    }

    public static bool IsVoiceAssistantApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.aivoicegpt") ||
          AppInfo.PackageFamilyName.Contains("AIVoiceGPT");
    }

    public static bool IsAIVoiceCloneApp
    {
        // Also true for AIVoiceReplicator identities, which IsAIVoiceReplicatorApp picks out on
        // their own.
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.aivoiceclone") ||
          AppInfo.PackageFamilyName.Contains("AIVoiceClone") || AppInfo.PackageFamilyName.Contains("AIVoiceReplicator");
    }

    public static bool IsAIVoiceReplicatorApp
    {
        get => AppInfo.PackageFamilyName.Contains("AIVoiceReplicator");
    }

    public static bool IsAITinyBananaApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.aitinybanana") ||
          AppInfo.PackageFamilyName.Contains("AITinyBanana");
    }

    public static bool IsAIPhotoGeneratorApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.aiphotogenerator") ||
          AppInfo.PackageFamilyName.Contains("AIPhotoGenerator");
    }

    public static bool IsAIPhotoOpsApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.aiphotoops") ||
          AppInfo.PackageFamilyName.Contains("AIPhotoOps");
    }

    public static bool IsDownloadStationForSynologyApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.downloadstationforsynology") ||
          AppInfo.PackageFamilyName.Contains("DownloadStationForSynology");
    }

    public static bool IsMagnetIOApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.magnetio") ||
          AppInfo.PackageFamilyName.Contains("MagnetIO");
    }

    public static bool IsSQLDatabaseExporterApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.sqldatabaseexporter") ||
          AppInfo.PackageFamilyName.Contains("SQLDatabaseExporter");
    }

    public static bool IsFastDiskAnalyzerApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.fastdiskanalyzer") ||
          AppInfo.PackageFamilyName.Contains("FastDiskAnalyzer");
    }

    public static bool IsFastDiskBenchmarkApp
    {
        get => AppInfo.PackageFamilyName.Contains("FastDiskBenchmark", StringComparison.OrdinalIgnoreCase);
    }

    public static bool IsFastVideoCutApp
    {
        get => AppInfo.PackageFamilyName.Contains("FastVideoCut", StringComparison.OrdinalIgnoreCase);
    }

    public static bool IsDRAMFileVaultApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.dramfilevault") ||
          AppInfo.PackageFamilyName.Contains("DRAMFileVault", StringComparison.OrdinalIgnoreCase);
    }

    public static bool IsPersonalMailServerApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.personalmailserver") ||
          AppInfo.PackageFamilyName.Contains("PersonalMailServer", StringComparison.OrdinalIgnoreCase);
    }

    public static bool IsPersonalDNSServerApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.personaldnsserver") ||
          AppInfo.PackageFamilyName.Contains("PersonalDNSServer", StringComparison.OrdinalIgnoreCase);
    }

    public static bool IsPersonalWebServerApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.personalwebserver") ||
          AppInfo.PackageFamilyName.Contains("PersonalWebServer", StringComparison.OrdinalIgnoreCase);
    }

    public static bool IsPersonalTunnelApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.personaltunnel") ||
          AppInfo.PackageFamilyName.Contains("PersonalTunnel", StringComparison.OrdinalIgnoreCase);
    }

    public static bool IsPersonalVpnServerApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.personalvpnserver") ||
          AppInfo.PackageFamilyName.Contains("PersonalVpnServer", StringComparison.OrdinalIgnoreCase);
    }

    public static bool IsAIAudioCleanerApp
    {
        get => AppInfo.PackageFamilyName.Contains("AIAudioCleaner");
    }

    public static bool IsAISmartBackgroundRemoveApp
    {
        get => AppInfo.PackageFamilyName.Contains("AISmartBackgroundRemove");
    }

    public static bool IsAIFaceBlendApp
    {
        get => AppInfo.PackageFamilyName.Contains("AIFaceBlend");
    }

    public static bool IsSwapShotApp
    {
        get => AppInfo.PackageFamilyName.Contains("SwapShot");
    }

    public static bool IsSpeedDownloadManagerApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.speeddownloadmanager") ||
          AppInfo.PackageFamilyName.Contains("SpeedDownloadManager");
    }

    public static bool IsDesktopOTPAuthenticatorApp
    {
        get => AppInfo.PackageFamilyName.IsEqualToInsensitive("com.dortarel.desktopotpauthenticator") ||
          AppInfo.PackageFamilyName.Contains("DesktopOTPAuthenticator");
    }

    public static string AppDebuggingVersionNumber { get => "1.63.0.0"; }

    public static string AppDebuggingIdentity
    {
        get
        {


            // Returns an identity only when a debugger is attached and IsUno5App is true; every
            // other case gives an empty string.
            if (!Debugger.IsAttached || !IsUno5App) return string.Empty;
            return "com.dortarel.AIFFmpeg";
        }
    }


    /// <summary>
    /// On iOS, returns the documents folder. Otherwise it asks GlobalApp for the folder saved in
    /// the future-access list under UseSaveLocation. If none is available, it falls back to the
    /// platform's Downloads folder.
    /// </summary>
    public static async Task<string> GetDownloadLocationAsync()
    {
        string downloadLocation = null!;
        if (IsIOSApp)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
        }
        else
        {
            // Check if the user has provided a preferred download location
            var location = await GlobalApp.GetFutureAccessListFolderAsync("UseSaveLocation");
            if (location.IsNotEmptyItems())
            {
                downloadLocation = location;
            }
        }

        // If the user hasn't configured a download location, fallback to the default
        if (downloadLocation.IsEmptyItems())
        {
            // On Windows the Downloads path comes from UserDataPaths. On other systems it is the
            // Downloads subfolder of the user profile, and that folder is not checked for
            // existence.
            var defaultDownloadFolder = OperatingSystem.IsWindows() ? UserDataPaths.GetDefault().Downloads : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
            downloadLocation = defaultDownloadFolder;
        }

        return downloadLocation;
    }

    /// <summary>
    /// Walks three directory levels up from the user profile and looks for a Downloads folder
    /// there; a profile path of /a/b/c/d gives /a/Downloads. If the profile has fewer than three
    /// ancestors, Parent is null and the resulting exception is caught. Returns false with a null
    /// path whenever the folder does not exist or anything throws.
    /// </summary>
    public static bool TryGetDownloadsFolder(out string? downloadsFolderPath)
    {
        try
        {
            // Get the path of the UserProfile folder
            var userProfilePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

            // Get the parent directory of the UserProfile folder
            var parentDirectory = new DirectoryInfo(userProfilePath).Parent.Parent.Parent.FullName;

            // Construct the path to the Downloads folder
            downloadsFolderPath = Path.Combine(parentDirectory, "Downloads");

            // Check if the Downloads folder exists
            if (Directory.Exists(downloadsFolderPath))
            {
                return true;
            }
        }
        catch (Exception ex)
        {
            // Handle any exceptions that may occur
            Console.WriteLine("An error occurred: " + ex.Message);
        }

        // If the Downloads folder is not found, return null
        downloadsFolderPath = null;
        return false;
    }

    /// <summary>
    /// Settable and false until assigned. Many defaults above read it at access time, so reads made
    /// before it is set see false.
    /// </summary>
    public static bool IsUno5App { get; set; } = false;
    /// <summary>
    /// These reflect the process architecture, not the operating system. An x64 process running
    /// under emulation on an ARM64 machine reports X64.
    /// </summary>
    public static bool IsARM64 => RuntimeInformation.ProcessArchitecture == Architecture.Arm64;
    public static bool IsX64 => RuntimeInformation.ProcessArchitecture == Architecture.X64;

    /// <summary>
    /// Fixed constants for this target. Every default that tests them resolves the same way on each
    /// run.
    /// </summary>
    public static bool IsSkiaMacOSApp => false;
    public static bool HasMicrosoftPsi => true;
    public static bool IsMACCATALYSTApp => false;

    public static bool HasAspNetCore => false;

    public static bool IsIOSApp => false;

    public static bool IsDroidApp => false;

    public static bool IsUWPApp => true;

    public static bool IsWINUI3 => true;

    public static bool IsWASMApp
    => false;

    /// <summary>
    /// True for the listed chat, translation, dictation and voice packages, evaluated on each read
    /// from the package flags.
    /// </summary>
    public static bool UseLlamaCpp
    {
        get => IsLLAMA3App || IsPhi3MiniApp || IsLLAMA2App || IsWhisperUIApp || IsAIDictationProApp || IsIntelliAIChatApp || IsChatGPTApp || IsTranslatorGPTApp || IsSubtitleTranslatorApp || IsGemma7BChatApp || IsGemmaAIChatApp || IsVoiceAssistantApp;
    }

    public static bool ClearKvCache
    {
        // True only for the translator packages, including TranslatePro through
        // IsTranslatorGPTApp.
        get => IsTranslatorGPTApp;
    }


    /// <summary>
    /// Starts at llama-3, and each later matching flag overwrites it, so the last match wins. Both
    /// Gemma packages give gemma-2, and the quick translator gives qwen.
    /// </summary>
    public static string gguf_model_name
    {
        get
        {
            var model_name = "llama-3";
            if (IsLLAMA2App) model_name = "llama2";
            if (IsPhi3MiniApp) model_name = "phi-3";
            if (IsGemma7BChatApp) model_name = "gemma-2";
            if (IsAIQuickTranslatorApp) model_name = "qwen";
            if (IsGemmaAIChatApp) model_name = "gemma-2";
            return model_name;
        }
    }

    /// <summary>
    /// A wider set than UseLlamaCpp: it adds the LLaVA, ChatGGUF, ChatPDF and Mistral packages, and
    /// chat video through IsChatPDFApp.
    /// </summary>
    public static bool UseLlamaCppServer
    {
        get
        {
            return IsLLAMA3App || IsLLaVAApp || IsVoiceAssistantApp || IsChatGGUFApp || IsIntelliAIChatApp || IsPhi3MiniApp || IsChatPDFApp
                    || IsTranslatorGPTApp || IsLLAMA2App || IsWhisperUIApp || IsChatGPTApp || IsSubtitleTranslatorApp || IsMistral7BApp || IsGemma7BChatApp || IsGemmaAIChatApp;
        }
    }

    /// <summary>
    /// Light theme for the listed model and chat packages. TranslatePro is excluded from the
    /// translator group, and FastTranscribe from the FasterWhisper group.
    /// </summary>
    public static bool UseLightTheme
    {
        get
        {
            return
                IsLLAMA2App || IsAIPhotoGeneratorApp || IsAIMediaToolkitApp || IsLLAMA3App || IsChatGGUFApp || IsIntelliAIChatApp || IsFaceSwapStudioApp || IsAIFaceStudioApp || IsPhi3MiniApp || IsLLaVAApp
                || IsChatPDFApp || IsGemma7BChatApp || IsTranscribeProApp || (IsTranslatorGPTApp && !IsTranslateProApp) || IsMistral7BApp || IsAzureOpenAIChatApp || (IsFasterWhisperApp && !IsFastTranscribeApp)
                ;
        }
    }
    /// <summary>
    /// Splits the stored comma list, drops zero-length entries and trims each code. A stored value
    /// of " USD, ,EUR" gives USD, an empty string and EUR, because the whitespace-only entry
    /// survives the split and is trimmed to empty. A null or all-whitespace value returns the
    /// built-in six-currency list.
    /// </summary>
    public static List<string> AICurrencyDisplayedCodes
    {
        get
        {
            var codes = IOC.Container.GetInstance<SettingsAccessor>().GetValue("AICurrency_DisplayedCodes", "USD,EUR,GBP,CNY,JPY,HKD");
            if (string.IsNullOrWhiteSpace(codes))
                return new List<string> { "USD", "EUR", "GBP", "CNY", "JPY", "HKD" };
            return codes.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim()).ToList();
        }
        set
        {
            var accessor = IOC.Container.GetInstance<SettingsAccessor>();
            // Assigning null stores the default list text rather than an empty value.
            var joined = value != null ? string.Join(",", value) : "USD,EUR,GBP,CNY,JPY,HKD";
            accessor.SetValue("AICurrency_DisplayedCodes", joined);
        }
    }

    /// <summary>
    /// Same parsing and null handling as the displayed codes, with a default list of eight
    /// currencies.
    /// </summary>
    public static List<string> AICurrencyFrequentlyUsed
    {
        get
        {
            var raw = IOC.Container.GetInstance<SettingsAccessor>().GetValue("AICurrency_FrequentlyUsed", "USD,CNY,EUR,HKD,MYR,SGD,AUD,GBP");
            if (string.IsNullOrWhiteSpace(raw))
                return new List<string> { "USD", "CNY", "EUR", "HKD", "MYR", "SGD", "AUD", "GBP" };
            return raw.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim()).ToList();
        }
        set
        {
            var accessor = IOC.Container.GetInstance<SettingsAccessor>();
            var joined = value != null ? string.Join(",", value) : "USD,CNY,EUR,HKD,MYR,SGD,AUD,GBP";
            accessor.SetValue("AICurrency_FrequentlyUsed", joined);
        }
    }

    public static string AICurrencyLastBase
    {
        // The last base defaults to USD and the last amount to the text 1.00. Both setters store
        // those defaults when given null.
        get => IOC.Container.GetInstance<SettingsAccessor>().GetValue("AICurrency_LastBase", "USD");
        set => IOC.Container.GetInstance<SettingsAccessor>().SetValue("AICurrency_LastBase", value ?? "USD");
    }

    public static string AICurrencyLastAmount
    {
        get => IOC.Container.GetInstance<SettingsAccessor>().GetValue("AICurrency_LastAmount", "1.00");
        set => IOC.Container.GetInstance<SettingsAccessor>().SetValue("AICurrency_LastAmount", value ?? "1.00");
    }

    public static bool UTCNowIs24HourFormat
    {
        // The clock defaults to 24-hour format and to not being pinned on top.
        get => IOC.Container.GetInstance<SettingsAccessor>().GetBool("UTCNow_Is24HourFormat", true);
        set => IOC.Container.GetInstance<SettingsAccessor>().SetValue("UTCNow_Is24HourFormat", value.ToString());
    }

    public static bool UTCNowIsPinnedToTop
    {
        get => IOC.Container.GetInstance<SettingsAccessor>().GetBool("UTCNow_IsPinnedToTop", false);
        set => IOC.Container.GetInstance<SettingsAccessor>().SetValue("UTCNow_IsPinnedToTop", value.ToString());
    }

    public static string AICurrencyLastSelected
    {
        // Defaults to an empty string, and assigning null stores an empty string.
        get => IOC.Container.GetInstance<SettingsAccessor>().GetValue("AICurrency_LastSelected", "");
        set => IOC.Container.GetInstance<SettingsAccessor>().SetValue("AICurrency_LastSelected", value ?? "");
    }

    #region DownloadStationForSynology Settings
    public static string DSFSProtocol
    {
        // Protocol defaults to http. This setter and the other text setters in the group replace
        // null with their default before storing.
        get => IOC.Container.GetInstance<SettingsAccessor>().GetValue("DownloadStationForSynology_Protocol", "http");
        set => IOC.Container.GetInstance<SettingsAccessor>().SetValue("DownloadStationForSynology_Protocol", value ?? "http");
    }

    public static string DSFSNasAddress
    {
        get => IOC.Container.GetInstance<SettingsAccessor>().GetValue("DownloadStationForSynology_NasAddress", "");
        set => IOC.Container.GetInstance<SettingsAccessor>().SetValue("DownloadStationForSynology_NasAddress", value ?? "");
    }

    public static int DSFSPort
    {
        // Defaults to port 5000, and int.Parse throws if the stored text is not an integer.
        get => int.Parse(IOC.Container.GetInstance<SettingsAccessor>().GetValue("DownloadStationForSynology_Port", "5000"));
        set => IOC.Container.GetInstance<SettingsAccessor>().SetValue("DownloadStationForSynology_Port", value.ToString());
    }

    public static string DSFSUsername
    {
        get => IOC.Container.GetInstance<SettingsAccessor>().GetValue("DownloadStationForSynology_Username", "");
        set => IOC.Container.GetInstance<SettingsAccessor>().SetValue("DownloadStationForSynology_Username", value ?? "");
    }

    public static string DSFSPassword
    {
        get => IOC.Container.GetInstance<SettingsAccessor>().GetValue("DownloadStationForSynology_Password", "");
        set => IOC.Container.GetInstance<SettingsAccessor>().SetValue("DownloadStationForSynology_Password", value ?? "");
    }
    #endregion

    #region TSQLFormatter Settings
    public static int TSQLFormatter_SpacesPerTab
    {
        // The formatter's numeric options default to 4 spaces per tab, a 120-character line width,
        // 2 lines between queries, 2 statement breaks and 1 clause break. All are parsed with
        // int.Parse.
        get => int.Parse(IOC.Container.GetInstance<SettingsAccessor>().GetValue("TSQLFormatter_SpacesPerTab", "4"));
        set => IOC.Container.GetInstance<SettingsAccessor>().SetValue("TSQLFormatter_SpacesPerTab", value.ToString());
    }

    public static int TSQLFormatter_MaxLineWidth
    {
        get => int.Parse(IOC.Container.GetInstance<SettingsAccessor>().GetValue("TSQLFormatter_MaxLineWidth", "120"));
        set => IOC.Container.GetInstance<SettingsAccessor>().SetValue("TSQLFormatter_MaxLineWidth", value.ToString());
    }

    public static int TSQLFormatter_LinesBetweenQueries
    {
        get => int.Parse(IOC.Container.GetInstance<SettingsAccessor>().GetValue("TSQLFormatter_LinesBetweenQueries", "2"));
        set => IOC.Container.GetInstance<SettingsAccessor>().SetValue("TSQLFormatter_LinesBetweenQueries", value.ToString());
    }

    public static int TSQLFormatter_StatementBreaks
    {
        get => int.Parse(IOC.Container.GetInstance<SettingsAccessor>().GetValue("TSQLFormatter_StatementBreaks", "2"));
        set => IOC.Container.GetInstance<SettingsAccessor>().SetValue("TSQLFormatter_StatementBreaks", value.ToString());
    }

    public static int TSQLFormatter_ClauseBreaks
    {
        get => int.Parse(IOC.Container.GetInstance<SettingsAccessor>().GetValue("TSQLFormatter_ClauseBreaks", "1"));
        set => IOC.Container.GetInstance<SettingsAccessor>().SetValue("TSQLFormatter_ClauseBreaks", value.ToString());
    }

    public static bool TSQLFormatter_ExpandCommaLists
    {
        // Comma lists, boolean expressions, CASE statements, BETWEEN conditions, IN lists and
        // uppercase keywords default to on. Trailing commas, spacing after commas, JOIN ON breaks,
        // colouring and keyword standardisation default to off.
        get => IOC.Container.GetInstance<SettingsAccessor>().GetBool("TSQLFormatter_ExpandCommaLists", true);
        set => IOC.Container.GetInstance<SettingsAccessor>().SetValue("TSQLFormatter_ExpandCommaLists", value.ToString());
    }

    public static bool TSQLFormatter_TrailingCommas
    {
        get => IOC.Container.GetInstance<SettingsAccessor>().GetBool("TSQLFormatter_TrailingCommas", false);
        set => IOC.Container.GetInstance<SettingsAccessor>().SetValue("TSQLFormatter_TrailingCommas", value.ToString());
    }

    public static bool TSQLFormatter_SpaceAfterComma
    {
        get => IOC.Container.GetInstance<SettingsAccessor>().GetBool("TSQLFormatter_SpaceAfterComma", false);
        set => IOC.Container.GetInstance<SettingsAccessor>().SetValue("TSQLFormatter_SpaceAfterComma", value.ToString());
    }

    public static bool TSQLFormatter_ExpandBooleanExpressions
    {
        get => IOC.Container.GetInstance<SettingsAccessor>().GetBool("TSQLFormatter_ExpandBooleanExpressions", true);
        set => IOC.Container.GetInstance<SettingsAccessor>().SetValue("TSQLFormatter_ExpandBooleanExpressions", value.ToString());
    }

    public static bool TSQLFormatter_ExpandCaseStatements
    {
        get => IOC.Container.GetInstance<SettingsAccessor>().GetBool("TSQLFormatter_ExpandCaseStatements", true);
        set => IOC.Container.GetInstance<SettingsAccessor>().SetValue("TSQLFormatter_ExpandCaseStatements", value.ToString());
    }

    public static bool TSQLFormatter_ExpandBetweenConditions
    {
        get => IOC.Container.GetInstance<SettingsAccessor>().GetBool("TSQLFormatter_ExpandBetweenConditions", true);
        set => IOC.Container.GetInstance<SettingsAccessor>().SetValue("TSQLFormatter_ExpandBetweenConditions", value.ToString());
    }

    public static bool TSQLFormatter_ExpandInLists
    {
        get => IOC.Container.GetInstance<SettingsAccessor>().GetBool("TSQLFormatter_ExpandInLists", true);
        set => IOC.Container.GetInstance<SettingsAccessor>().SetValue("TSQLFormatter_ExpandInLists", value.ToString());
    }

    public static bool TSQLFormatter_BreakJoinOnSections
    {
        get => IOC.Container.GetInstance<SettingsAccessor>().GetBool("TSQLFormatter_BreakJoinOnSections", false);
        set => IOC.Container.GetInstance<SettingsAccessor>().SetValue("TSQLFormatter_BreakJoinOnSections", value.ToString());
    }

    public static bool TSQLFormatter_UppercaseKeywords
    {
        get => IOC.Container.GetInstance<SettingsAccessor>().GetBool("TSQLFormatter_UppercaseKeywords", true);
        set => IOC.Container.GetInstance<SettingsAccessor>().SetValue("TSQLFormatter_UppercaseKeywords", value.ToString());
    }

    public static bool TSQLFormatter_EnableColoring
    {
        get => IOC.Container.GetInstance<SettingsAccessor>().GetBool("TSQLFormatter_EnableColoring", false);
        set => IOC.Container.GetInstance<SettingsAccessor>().SetValue("TSQLFormatter_EnableColoring", value.ToString());
    }

    public static bool TSQLFormatter_EnableKeywordStandardization
    {
        get => IOC.Container.GetInstance<SettingsAccessor>().GetBool("TSQLFormatter_EnableKeywordStandardization", false);
        set => IOC.Container.GetInstance<SettingsAccessor>().SetValue("TSQLFormatter_EnableKeywordStandardization", value.ToString());
    }
    #endregion
}
