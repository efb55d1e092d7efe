/*
 * Translates text with the inherited chat engine. A prompt built from the chosen languages goes
 * out through DoSendAsync, and streamed agent events are folded into TranslatedText in
 * OnAgentEvent, then trimmed when the turn completes. Source indexes address AllLanguages, where 0
 * is auto-detect. Target indexes address TargetLanguages, the same list without that first entry,
 * so target index i names AllLanguages[i + 1], and Swap maps between the two schemes by language
 * code.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using bosxixi.Toolkit14;
using System;
using Windows.ApplicationModel.DataTransfer;

namespace WhisperUI
{
    public class AIQuickTranslatorViewModel : SxEngineViewModel
    {
        private string _sourceText = "";
        public string SourceText { get => _sourceText; set => Set(ref _sourceText, value); }

        private string _translatedText = "";
        public string TranslatedText { get => _translatedText; set => Set(ref _translatedText, value); }

        private int _sourceLanguageIndex = 0;
        /// <summary>
        /// Names are computed from the indexes, so each index change re-notifies its name.
        /// </summary>
        public int SourceLanguageIndex { get => _sourceLanguageIndex; set { Set(ref _sourceLanguageIndex, value); RaisePropertyChanged(nameof(SourceLanguageName)); } }

        private int _targetLanguageIndex = 1;
        /// <summary>
        /// The default target index 1 resolves to TargetLanguages[1], "Chinese (Simplified)";
        /// target index 0 is English.
        /// </summary>
        public int TargetLanguageIndex { get => _targetLanguageIndex; set { Set(ref _targetLanguageIndex, value); RaisePropertyChanged(nameof(TargetLanguageName)); } }

        /// <summary>
        /// Out-of-range indexes fall back to "Auto-Detect" and "English"; source index 0 also
        /// yields "Auto-Detect".
        /// </summary>
        public string SourceLanguageName => _sourceLanguageIndex >= 0 && _sourceLanguageIndex < AllLanguages.Length ? AllLanguages[_sourceLanguageIndex].Name : "Auto-Detect";
        public string TargetLanguageName => _targetLanguageIndex >= 0 && _targetLanguageIndex < TargetLanguages.Count ? TargetLanguages[_targetLanguageIndex].Name : "English";

        public System.Collections.ObjectModel.ObservableCollection<LanguageItem> SourceLanguages { get; } = new();
        public System.Collections.ObjectModel.ObservableCollection<LanguageItem> TargetLanguages { get; } = new();

        public class LanguageItem
        {
            public string Code { get; set; }
            public string Name { get; set; }
            /// <summary>
            /// Never null, so ToString gives empty text for an unnamed item.
            /// </summary>
            public string Display => Name ?? "";
            public override string ToString() => Display;
        }

        public SimpleCommand TranslateCommand;
        public SimpleCommand SwapCommand;
        public SimpleCommand CopyCommand;
        public SimpleCommand ClearCommand;

        public AIQuickTranslatorViewModel(INavigation navigation, ICustomEvent customEvent)
            : base(navigation, customEvent)
        {
            ForceLocalLlama = true;

            foreach (var lang in AllLanguages) SourceLanguages.Add(lang);
            // Starts at 1 so auto-detect can't be a target; this offset is why the source and
            // target indexes for the same language differ by one.
            for (int i = 1; i < AllLanguages.Length; i++) TargetLanguages.Add(AllLanguages[i]);

            InitTranslatorCommands();
        }

        private void InitTranslatorCommands()
        {
            TranslateCommand = new SimpleCommand(async _ =>
            {
                if (string.IsNullOrWhiteSpace(SourceText)) return;

                // Index 0 gives no source name, so the prompt leaves out "from" and names only the
                // target language.
                string sourceName = _sourceLanguageIndex > 0 ? AllLanguages[_sourceLanguageIndex].Name : null;
                string targetName = _targetLanguageIndex >= 0 && _targetLanguageIndex < TargetLanguages.Count
                    ? TargetLanguages[_targetLanguageIndex].Name : "English";

                string prompt;
                if (sourceName != null)
                    prompt = $"Translate the following from {sourceName} to {targetName}. Output ONLY the translation:\n\n{SourceText}";
                else
                    prompt = $"Translate the following to {targetName}. Output ONLY the translation:\n\n{SourceText}";

                // Cleared first because OnAgentEvent appends each streamed piece.
                TranslatedText = "";
                await DoSendAsync(prompt);
            });

            SwapCommand = new SimpleCommand(_ =>
            {
                var tmp = SourceText;
                SourceText = TranslatedText;
                TranslatedText = tmp;

                // Languages swap only when a concrete source is chosen; with auto-detect, the
                // texts swap but both indexes stay. Source 4 (Japanese) with target 0 (English)
                // gives target list index 3 for "ja" and AllLanguages index 1 for "en", so the
                // source becomes English and the target Japanese.
                if (_sourceLanguageIndex > 0 && _targetLanguageIndex >= 0)
                {
                    var src = AllLanguages[_sourceLanguageIndex];
                    int targetListIdx = -1;
                    for (int i = 0; i < TargetLanguages.Count; i++)
                    {
                        if (TargetLanguages[i].Code == src.Code) { targetListIdx = i; break; }
                    }
                    // Captured before either index is reassigned, so setting SourceLanguageIndex
                    // first can't change which target is mapped.
                    var tgt = TargetLanguages[_targetLanguageIndex];
                    int sourceAllIdx = -1;
                    for (int i = 0; i < AllLanguages.Length; i++)
                    {
                        if (AllLanguages[i].Code == tgt.Code) { sourceAllIdx = i; break; }
                    }
                    if (sourceAllIdx >= 0) SourceLanguageIndex = sourceAllIdx;
                    if (targetListIdx >= 0) TargetLanguageIndex = targetListIdx;
                }
            });

            CopyCommand = new SimpleCommand(_ =>
            {
                if (!string.IsNullOrEmpty(TranslatedText))
                {
                    // Clipboard failures are caught and ignored, so the text stays uncopied
                    // without notice.
                    try
                    {
                        var dataPackage = new DataPackage();
                        dataPackage.SetText(TranslatedText);
                        Clipboard.SetContent(dataPackage);
                    }
                    catch { }
                }
            });

            ClearCommand = new SimpleCommand(_ =>
            {
                SourceText = "";
                TranslatedText = "";
            });
        }

        protected override void OnAgentEvent(AgentEventDto evt)
        {
            if (evt.Type == "assistant" && !string.IsNullOrEmpty(evt.Content))
            {
                // The first streamed piece sets IsBusy once through _wasBusy and ends the thinking
                // state. Each piece is appended, so the translation builds up as it streams.
                _awaitingFirstResponse = false;
                if (!_wasBusy) { _wasBusy = true; IsBusy = true; }
                IsThinking = false;
                TranslatedText += evt.Content;
                return;
            }
            if (evt.Type == "thinking")
            {
                _awaitingFirstResponse = false;
                if (!_wasBusy) { _wasBusy = true; IsBusy = true; }
                IsThinking = true;
                // A fixed "Translating..." is shown instead of the model's thinking content.
                ThinkingText = "Translating...";
                return;
            }
            if (evt.Type == "error")
            {
                // An error replaces any partial translation.
                TranslatedText = "Error: " + evt.Content;
                return;
            }
            // Tool, shell, user and info events are swallowed so they never reach the base
            // handler. An "assistant" event with empty content matches none of the checks above
            // and goes to the base.
            if (evt.Type == "tool_use" || evt.Type == "tool_result" || evt.Type == "bash_start" ||
                evt.Type == "bash_output" || evt.Type == "bash_done" || evt.Type == "user" || evt.Type == "info") return;

            base.OnAgentEvent(evt);
        }

        protected override void OnTurnComplete()
        {
            // Only trims the streamed text, removing whitespace around the finished translation.
            if (!string.IsNullOrEmpty(TranslatedText)) TranslatedText = TranslatedText.Trim();
        }

        /// <summary>
        /// Order matters: entries are addressed by position, index 0 must stay auto-detect for the
        /// prompt and the target list, and Swap matches languages by Code.
        /// </summary>
        static readonly LanguageItem[] AllLanguages = new[]
        {
            new LanguageItem { Code = "auto", Name = "Auto-Detect" },
            new LanguageItem { Code = "en", Name = "English" },
            new LanguageItem { Code = "zh", Name = "Chinese (Simplified)" },
            new LanguageItem { Code = "zh-TW", Name = "Chinese (Traditional)" },
            new LanguageItem { Code = "ja", Name = "Japanese" },
            new LanguageItem { Code = "ko", Name = "Korean" },
            new LanguageItem { Code = "es", Name = "Spanish" },
            new LanguageItem { Code = "fr", Name = "French" },
            new LanguageItem { Code = "de", Name = "German" },
            new LanguageItem { Code = "it", Name = "Italian" },
            new LanguageItem { Code = "pt", Name = "Portuguese" },
            new LanguageItem { Code = "ru", Name = "Russian" },
            new LanguageItem { Code = "ar", Name = "Arabic" },
            new LanguageItem { Code = "hi", Name = "Hindi" },
            new LanguageItem { Code = "th", Name = "Thai" },
            new LanguageItem { Code = "vi", Name = "Vietnamese" },
            new LanguageItem { Code = "id", Name = "Indonesian" },
            new LanguageItem { Code = "ms", Name = "Malay" },
            new LanguageItem { Code = "tr", Name = "Turkish" },
            new LanguageItem { Code = "nl", Name = "Dutch" },
            new LanguageItem { Code = "pl", Name = "Polish" },
            new LanguageItem { Code = "sv", Name = "Swedish" },
            new LanguageItem { Code = "uk", Name = "Ukrainian" },
        };
    }
}
