/*
 * Turns a JSON object with a "questions" array into one block of radio buttons per question on
 * QuestionsPanel, then turns the user's choices back into JSON in ResultJson when the primary
 * button is clicked. BuildQuestions runs once from the constructor and fills _groups and
 * _otherBoxes side by side, one entry per question, so index qi in one list matches index qi in
 * the other. OnSubmit relies on that pairing and on the free-text choice always being the last
 * button of each group.
 */
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using System.Collections.Generic;
using System.Text.Json;

namespace WhisperUI
{
    public sealed partial class IxrevikCodeAskUserDialog : ContentDialog
    {
        /// <summary>
        /// One list of radio buttons per question, in question order; each inner list ends with the
        /// free-text choice.
        /// </summary>
        private readonly List<List<RadioButton>> _groups = new();
        private readonly List<TextBox> _otherBoxes = new();

        /// <summary>
        /// Keeps this cancelled value if the dialog closes any other way, because only OnSubmit
        /// overwrites it.
        /// </summary>
        public string ResultJson { get; private set; } = "{\"cancelled\":true}";

        public IxrevikCodeAskUserDialog(string questionsJson)
        {
            InitializeComponent();
            BuildQuestions(questionsJson);
            PrimaryButtonClick += OnSubmit;
        }

        private void BuildQuestions(string questionsJson)
        {
            try
            {
                // A null argument parses as an empty object and so lands in the no-questions
                // branch; malformed JSON throws and is reported by the catch below.
                using var doc = JsonDocument.Parse(questionsJson ?? "{}");
                if (!doc.RootElement.TryGetProperty("questions", out var qs) || qs.ValueKind != JsonValueKind.Array)
                {
                    QuestionsPanel.Children.Add(new TextBlock { Text = XamarinExtension.Translate(LocalizationUI.IxrevikCode_AskNoQuestions), FontSize = 13 });
                    return;
                }
                int qi = 0;
                foreach (var q in qs.EnumerateArray())
                {
                    string text = q.TryGetProperty("text", out var t) ? t.GetString() : "";
                    var block = new StackPanel { Spacing = 6 };
                    block.Children.Add(new TextBlock { Text = text ?? "", FontSize = 14, FontWeight = Microsoft.UI.Text.FontWeights.SemiBold, TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap });

                    var group = new List<RadioButton>();
                    // A distinct GroupName per question, such as sx_q0 and sx_q1, keeps each
                    // question's buttons exclusive only among themselves.
                    string groupName = "sx_q" + qi;
                    if (q.TryGetProperty("options", out var opts) && opts.ValueKind == JsonValueKind.Array)
                    {
                        bool first = true;
                        foreach (var o in opts.EnumerateArray())
                        {
                            // The first listed option starts checked, so every question with
                            // options has a default answer.
                            var rb = new RadioButton { Content = o.GetString() ?? "", GroupName = groupName, FontSize = 13, IsChecked = first };
                            first = false;
                            group.Add(rb);
                            block.Children.Add(rb);
                        }
                    }
                    // Starts checked only when no options were given, so a question with options
                    // keeps its first option selected.
                    var otherRadio = new RadioButton { Content = XamarinExtension.Translate(LocalizationUI.IxrevikCode_AskOther), GroupName = groupName, FontSize = 13, IsChecked = group.Count == 0 };
                    group.Add(otherRadio);
                    block.Children.Add(otherRadio);
                    var otherBox = new TextBox { PlaceholderText = XamarinExtension.Translate(LocalizationUI.IxrevikCode_AskTypeAnswer), FontSize = 13, Margin = new Microsoft.UI.Xaml.Thickness(28, 0, 0, 0) };
                    // Clicking into the text box selects the free-text choice, so the typed text
                    // is what gets submitted.
                    otherBox.GotFocus += (s, e) => { otherRadio.IsChecked = true; };
                    _otherBoxes.Add(otherBox);
                    block.Children.Add(otherBox);

                    _groups.Add(group);
                    QuestionsPanel.Children.Add(block);
                    qi++;
                }
            }
            catch (System.Exception ex)
            {
                // Questions built before the failure stay on screen and in _groups, since nothing
                // is cleared here.
                QuestionsPanel.Children.Add(new TextBlock { Text = "Failed to parse questions: " + ex.Message, FontSize = 12, TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap });
            }
        }

        private void OnSubmit(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            var answers = new List<string>();
            for (int qi = 0; qi < _groups.Count; qi++)
            {
                string ans = "";
                var group = _groups[qi];
                for (int ci = 0; ci < group.Count; ci++)
                {
                    // IsChecked is a nullable bool, so comparing with true treats null as
                    // unchecked.
                    if (group[ci].IsChecked == true)
                    {
                        // last entry is "Other" → use free text
                        if (ci == group.Count - 1) { ans = _otherBoxes[qi].Text ?? ""; }
                        else { ans = group[ci].Content?.ToString() ?? ""; }
                        break;
                    }
                }
                // Adds one answer per question in order, or an empty string if nothing is checked;
                // two questions answered "Yes" and free text "blue" give
                // {"cancelled":false,"answers":["Yes","blue"]}.
                answers.Add(ans);
            }
            ResultJson = JsonSerializer.Serialize(new { cancelled = false, answers = answers });
        }
    }
}
