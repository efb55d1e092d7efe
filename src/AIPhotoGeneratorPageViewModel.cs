/*
 * Extends the Tiny Banana image generation with quality, aspect ratio and style, which
 * CreateRequestData adds to each request, plus a session history and a chat-based prompt enhancer.
 * One PropertyChanged handler ties these together. Prompt and busy changes refresh the derived
 * Can* flags, and busy changes also restart the elapsed-time clock. Every new GeneratedImageSource
 * is appended to ImageHistory unless it comes from picking a history entry. The On* callbacks let
 * the view react to new images, menu toggles and busy changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WhisperUI.Services;

namespace WhisperUI;

/// <summary>
/// AI photo generator: the Tiny Banana generation (prompt, optional reference image, save, copy,
/// reset) with a quality, an aspect ratio and a style sent along, a history of the pictures made
/// in this session, and a prompt enhancer.
/// </summary>
[Singleton]
public class AIPhotoGeneratorPageViewModel : AITinyBananaPageViewModel
{
    /// <summary>
    /// The instruction the chat service gets with a prompt to enhance.
    /// </summary>
    public const string EnhancePromptInstruction =
        "You improve prompts for an image generator. Rewrite the user's prompt as one clear, specific image prompt and answer with the prompt only.";

    private readonly ICustomEvent customEvent;
    private readonly IChatbotService chatbotService;
    /// <summary>
    /// Replaced on each busy change; it ticks on a thread-pool thread.
    /// </summary>
    private System.Threading.Timer? _elapsedTimer;
    private Stopwatch? _elapsedWatch;
    /// <summary>
    /// Set only while a history entry is being shown, so the GeneratedImageSource change this
    /// causes is not added to the history again.
    /// </summary>
    private bool _showingHistoryItem;

    public Action? OnImageGenerated { get; set; }
    public Action? OnFABMenuToggled { get; set; }
    public Action? OnBusyStateChanged { get; set; }

    public SimpleCommand EnhancePromptCommand;
    public SimpleCommand SelectHistoryItemCommand;

    public ObservableCollection<ImageHistoryItem> ImageHistory { get; } = new();
    public bool HasHistory => ImageHistory.Count > 0;

    /// <summary>
    /// The two rows form one set of styles; SelectStylePreset updates IsSelected across both.
    /// </summary>
    public ObservableCollection<StylePresetItem> StylePresets { get; } = new()
    {
        new StylePresetItem { Key = "photo", DisplayName = "Photo", Glyph = "\uE722" },
        new StylePresetItem { Key = "anime", DisplayName = "Anime", Glyph = "\uE76E" },
        new StylePresetItem { Key = "watercolor", DisplayName = "Watercolor", Glyph = "\uE790" },
        new StylePresetItem { Key = "oilpainting", DisplayName = "Oil painting", Glyph = "\uE771" },
    };

    public ObservableCollection<StylePresetItem> StylePresetsRow2 { get; } = new()
    {
        new StylePresetItem { Key = "sketch", DisplayName = "Sketch", Glyph = "\uEE56" },
        new StylePresetItem { Key = "vintage", DisplayName = "Vintage", Glyph = "\uE8B9" },
        new StylePresetItem { Key = "neon", DisplayName = "Neon", Glyph = "\uE706" },
        new StylePresetItem { Key = "pixelart", DisplayName = "Pixel art", Glyph = "\uE80A" },
    };

    private string? _selectedStyleKey;
    /// <summary>
    /// The key of the selected style, or null for none.
    /// </summary>
    public string? SelectedStyleKey
    {
        get => _selectedStyleKey;
        set => Set(nameof(SelectedStyleKey), ref _selectedStyleKey, value);
    }

    private double _quality = 75;
    /// <summary>
    /// 0 to 100; the service makes larger pictures for higher values.
    /// </summary>
    public double Quality
    {
        get => _quality;
        set
        {
            Set(nameof(Quality), ref _quality, value);
            RaisePropertyChanged(nameof(QualityDisplayText));
        }
    }

    public string QualityDisplayText => $"{Quality:0}%";

    private string _aspectRatio = "1:1";
    /// <summary>
    /// "1:1", "16:9" or "9:16".
    /// </summary>
    public string AspectRatio
    {
        get => _aspectRatio;
        set
        {
            Set(nameof(AspectRatio), ref _aspectRatio, value);
            RaisePropertyChanged(nameof(IsAspectRatio1x1), nameof(IsAspectRatio16x9), nameof(IsAspectRatio9x16));
        }
    }

    public bool IsAspectRatio1x1
    {
        get => AspectRatio == "1:1";
        // Setting false is ignored, so a binding that unchecks one option doesn't clear the ratio;
        // only a true value switches it.
        set { if (value) AspectRatio = "1:1"; }
    }

    public bool IsAspectRatio16x9
    {
        get => AspectRatio == "16:9";
        set { if (value) AspectRatio = "16:9"; }
    }

    public bool IsAspectRatio9x16
    {
        get => AspectRatio == "9:16";
        set { if (value) AspectRatio = "9:16"; }
    }

    private string _elapsedTimeText = string.Empty;
    public string ElapsedTimeText
    {
        get => _elapsedTimeText;
        set => Set(nameof(ElapsedTimeText), ref _elapsedTimeText, value);
    }

    private bool _isFABMenuOpen;
    public bool IsFABMenuOpen
    {
        get => _isFABMenuOpen;
        set
        {
            // Set reports whether the value changed, so the callback fires only on a real toggle.
            if (Set(nameof(IsFABMenuOpen), ref _isFABMenuOpen, value))
                OnFABMenuToggled?.Invoke();
        }
    }

    private bool _isEnhancing;
    public bool IsEnhancing
    {
        get => _isEnhancing;
        set
        {
            Set(nameof(IsEnhancing), ref _isEnhancing, value);
            RaisePropertyChanged(nameof(CanEnhancePrompt));
        }
    }

    public bool CanGenerate => !string.IsNullOrWhiteSpace(PromptText) || IsBusy;

    public bool CanEnhancePrompt => !IsBusy && !IsEnhancing && !string.IsNullOrWhiteSpace(PromptText);

    public AIPhotoGeneratorPageViewModel(ICustomEvent customEvent, IChatbotService chatbotService) : base(customEvent)
    {
        this.customEvent = customEvent;
        this.chatbotService = chatbotService;

        ImageHistory.CollectionChanged += (_, _) => RaisePropertyChanged(nameof(HasHistory));
        // PromptText, IsBusy and GeneratedImageSource come from the base class, so their derived
        // properties and side effects are driven from this handler.
        PropertyChanged += (_, e) =>
        {
            switch (e.PropertyName)
            {
                case nameof(PromptText):
                    RaisePropertyChanged(nameof(CanGenerate), nameof(CanEnhancePrompt));
                    break;
                case nameof(IsBusy):
                    RaisePropertyChanged(nameof(CanGenerate), nameof(CanEnhancePrompt), nameof(HasGeneratedImage), nameof(ShowPlaceholder));
                    UpdateElapsedTimer();
                    OnBusyStateChanged?.Invoke();
                    break;
                case nameof(GeneratedImageSource):
                    if (GeneratedImageSource != null && !_showingHistoryItem)
                        AddToHistory();
                    break;
            }
        };

        EnhancePromptCommand = new SimpleCommand(async (_) =>
        {
            // The operation scope wraps the whole handler, the early return included.
            using (customEvent.StartOp(nameof(AIPhotoGeneratorPageViewModel) + "_" + nameof(EnhancePromptCommand)))
            {
                if (!CanEnhancePrompt)
                    return;

                IsEnhancing = true;
                try
                {
                    // The prompt is sent as the message, with the instruction as the system prompt
                    // and no attachments. A blank reply leaves the prompt as it was.
                    var enhanced = await chatbotService.SendCompletionAsync(PromptText!, EnhancePromptInstruction, null, false);
                    if (!string.IsNullOrWhiteSpace(enhanced))
                        PromptText = enhanced.Trim();
                }
                catch (Exception ex)
                {
                    customEvent.TrackError(ex);
                    StatusText = "Error: " + ex.Message;
                }
                finally
                {
                    // Reset in finally, so CanEnhancePrompt is re-evaluated even after a failure.
                    IsEnhancing = false;
                }
            }
        });

        SelectHistoryItemCommand = new SimpleCommand((parameter) =>
        {
            // History indices are assigned 0, 1, 2 and so on as items are added, so the lookup by
            // Index finds the chosen entry; other parameters are ignored.
            if (parameter is int index && ImageHistory.FirstOrDefault(h => h.Index == index) is { } item)
            {
                // The bytes are swapped in before the picture so the stored bytes match the shown
                // image. The flag is cleared in finally even if a change handler throws.
                _generatedImageBytes = item.ImageBytes;
                _showingHistoryItem = true;
                try
                {
                    GeneratedImageSource = item.Thumbnail;
                }
                finally
                {
                    _showingHistoryItem = false;
                }
                // The prompt is restored outside the guarded block, since only the image change
                // must skip the history.
                PromptText = item.Prompt;
            }
        });
    }

    /// <summary>
    /// Selects the style of the key, or clears the selection when it is the selected one.
    /// </summary>
    public void SelectStylePreset(string key)
    {
        // Choosing the selected key again deselects it: "anime" then "anime" leaves null, with no
        // preset marked.
        SelectedStyleKey = SelectedStyleKey == key ? null : key;
        foreach (var preset in StylePresets.Concat(StylePresetsRow2))
            preset.IsSelected = preset.Key == SelectedStyleKey;
    }

    /// <summary>
    /// Quality is rounded for the request: 74.6 gives 75, and 74.5 gives 74 because Math.Round
    /// rounds halves to even. Style stays null when no style is selected.
    /// </summary>
    protected override object CreateRequestData(string prompt) => new
    {
        Prompt = prompt,
        SessionId = SessionId,
        AspectRatio = AspectRatio,
        Quality = (int)Math.Round(Quality),
        Style = SelectedStyleKey
    };

    private void AddToHistory()
    {
        // Index is the count before adding, so the first image gets 0; the current prompt is
        // stored with it so selecting the entry can restore it.
        ImageHistory.Add(new ImageHistoryItem
        {
            Index = ImageHistory.Count,
            Thumbnail = GeneratedImageSource!,
            ImageBytes = _generatedImageBytes!,
            Prompt = PromptText
        });
        OnImageGenerated?.Invoke();
    }

    private void UpdateElapsedTimer()
    {
        // Every busy change disposes the old timer, but only the start of busy work creates a new
        // one. So the clock stops when work ends and restarts from 00:00 next time.
        _elapsedTimer?.Dispose();
        _elapsedTimer = null;
        if (!IsBusy)
            return;

        _elapsedWatch = Stopwatch.StartNew();
        ElapsedTimeText = "00:00";
        // The stopwatch is captured locally, so a late tick from a disposed timer still reads its
        // own watch rather than a newer one.
        var watch = _elapsedWatch;
        // The first tick comes after one second and then every second after that; ticks run off
        // the UI thread, hence RunAtUI.
        _elapsedTimer = new System.Threading.Timer(_ =>
            IOC.RunAtUI(() => ElapsedTimeText = watch.Elapsed.ToString(@"mm\:ss")),
            null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
    }
}
