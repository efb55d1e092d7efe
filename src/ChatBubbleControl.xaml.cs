/*
 * Renders a MessageItem bound through the Message dependency property. Each new value restarts
 * Show, which aligns and colours the bubble, then either shows the fixed text or streams words
 * from the message's generator into the text block. One token source per shown message lets a new
 * message, or unloading, stop the previous stream.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace WhisperUI;

/// <summary>
/// A chat bubble: the user's messages on the right, the model's on the left. While the model
/// answers, its words are appended as they arrive.
/// </summary>
public sealed partial class ChatBubbleControl : UserControl
{
    public static readonly DependencyProperty MessageProperty =
        DependencyProperty.Register(nameof(Message), typeof(MessageItem), typeof(ChatBubbleControl),
            new PropertyMetadata(null, (d, e) => ((ChatBubbleControl)d).Show(e.NewValue as MessageItem)));

    private CancellationTokenSource _reading;

    public ChatBubbleControl()
    {
        InitializeComponent();
        Unloaded += (s, e) => _reading?.Cancel();
    }

    public MessageItem Message
    {
        get { return (MessageItem)GetValue(MessageProperty); }
        set { SetValue(MessageProperty, value); }
    }

    private async void Show(MessageItem message)
    {
        // Stops a stream still filling the text for the previous message before the block is
        // reused.
        _reading?.Cancel();
        text.Text = string.Empty;
        if (message == null)
            return;

        bubble.HorizontalAlignment = message.IsSystemMessage ? HorizontalAlignment.Left : HorizontalAlignment.Right;
        if (message.IsSystemMessage)
        {
            // System messages take the theme's card brush when that resource exists; otherwise the
            // bubble keeps its background.
            if (Application.Current.Resources.TryGetValue("CardBackgroundFillColorDefaultBrush", out var brush) && brush is Microsoft.UI.Xaml.Media.Brush b)
            {
                bubble.Background = b;
            }
        }

        if (message.MessageGenerator == null)
        {
            text.Text = message.Message ?? string.Empty;
            return;
        }

        // The local copy keeps this loop on its own token even after _reading is replaced for a
        // later message.
        var reading = _reading = new CancellationTokenSource();
        try
        {
            await foreach (var word in message.MessageGenerator.WithCancellation(reading.Token))
            {
                text.Text += word;
            }
        }
        catch (OperationCanceledException)
        {
        }
    }
}
