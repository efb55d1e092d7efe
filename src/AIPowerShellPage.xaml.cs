/*
 * Code-behind for a chat page that passes user input to a view model taken from the container. The
 * constructor wires the view model's scroll callback to the dispatcher queue so the chat scroll
 * viewer jumps to its end. It also hands the view model the progress bar with a 30-second minimum
 * duration. Enter without Shift copies the text box into the view model and runs its generate
 * command. A copy button puts its Tag text on the clipboard and shows a checkmark for a short
 * time.
 */
using System;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.System;
using Windows.UI.Core;

namespace WhisperUI
{
    public sealed partial class AIPowerShellPage : Page
    {
        /// <summary>
        /// Resolved from the container while the field initializes, which happens before the
        /// constructor body and InitializeComponent run.
        /// </summary>
        public AIPowerShellPageViewModel VM = IOC.Container.GetInstance<AIPowerShellPageViewModel> ();

        public AIPowerShellPage()
        {
            this.InitializeComponent();

            VM.ScrollToBottomCallback = () =>
            {
                // TryEnqueue runs the scroll on the page's dispatcher thread, so the view model
                // may invoke the callback from a non-UI thread.
                DispatcherQueue.TryEnqueue(() =>
                {
                    // ScrollableHeight is the largest valid vertical offset, so this pins the view
                    // to the last message.
                    ChatScrollViewer.ScrollToVerticalOffset(ChatScrollViewer.ScrollableHeight);
                });
            };

            VM.RelativeProgress = generateProgressBar;
            VM.RelativeProgress.MinDuration = TimeSpan.FromSeconds(30);
        }

        private async void CopyMessageButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag is string textToCopy && !string.IsNullOrEmpty(textToCopy))
            {
                try
                {
                    var dataPackage = new Windows.ApplicationModel.DataTransfer.DataPackage();
                    dataPackage.SetText(textToCopy);
                    Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(dataPackage);

                    // Checkmark already shown; the pending click restores the original look
                    if (btn.Content is FontIcon { Glyph: "\uE73E" })
                        return;

                    // Saved so the button can be put back after the 1.5-second delay. A second
                    // click during that delay copies again but returns at the glyph check, so only
                    // the first click restores the real content.
                    var originalContent = btn.Content;
                    var originalOpacity = btn.Opacity;

                    // Express success temporarily
                    var checkIcon = new FontIcon 
                    { 
                        Glyph = "\uE73E", // Checkmark
                        FontSize = 16,
                        Foreground = new SolidColorBrush(Microsoft.UI.Colors.LimeGreen)
                    };
                    btn.Content = checkIcon;
                    btn.Opacity = 1;
                    
                    await Task.Delay(1500);
                    
                    btn.Content = originalContent;
                    btn.Opacity = originalOpacity;
                }
                catch (Exception)
                {
                    // Silent fail to avoid breaking the UI flow
                }
            }
        }

        private void UserInputBox_KeyDown(object sender, KeyRoutedEventArgs e)
        {
            // Shift+Enter is not handled here and goes on to the text box.
            if (e.Key == VirtualKey.Enter && !InputKeyboardSource.GetKeyStateForCurrentThread(VirtualKey.Shift).HasFlag(CoreVirtualKeyStates.Down))
            {
                // The text is copied into the view model before CanExecute is checked, and it
                // stays copied even when the command cannot run.
                VM.UserInput = UserInputBox.Text;
                if (VM.GenerateCommandCommand.CanExecute(null))
                {
                    VM.GenerateCommandCommand.Execute(null);
                    // Marked handled only when the command ran; otherwise Enter reaches the text
                    // box normally.
                    e.Handled = true;
                }
            }
        }
    }
}
