/*
 * Code-behind for a page that forwards user actions to a view model taken from the IOC container,
 * alongside a theme-color view model. Both get a callback returning the page's XamlRoot, and only
 * in the Uno 5 build does the theme model get fixed dark and light RGB colors and a brush callback
 * that repaints the page background. On load the theme model is loaded first, then the page model,
 * and only after both finish does the page model receive the chat-scrolling callback. File drops,
 * Enter presses, taps and button clicks are turned into the page model's commands or property
 * changes.
 */
using System;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.System;

namespace WhisperUI
{
    public sealed partial class AIMediaToolkitPage : Page
    {
        public AIMediaToolkitPageViewModel VM { get; }
        public ThemeColorViewModel ThemeColorVM { get; }

        public AIMediaToolkitPage()
        {
            VM = IOC.Container.GetInstance<AIMediaToolkitPageViewModel>();
            ThemeColorVM = IOC.Container.GetInstance<ThemeColorViewModel>();
            InitializeComponent();
            // The lambda reads XamlRoot each time it is invoked, so the view model sees the page's
            // current value rather than whatever it was during construction.
            VM.GetXamlRootCallback = () => XamlRoot;
            Loaded += HomePage_Loaded;
            if (AppGlobalSettings.IsUno5App)
            {
                ThemeColorVM.GetXamlRootCallback = () => XamlRoot;
                ThemeColorVM.DarkThemeColor = (41, 43, 48);
                ThemeColorVM.LightThemeColor = (219, 219, 219);
                ThemeColorVM.BrushCallback = c => Background = c;
                ThemeColorVM.ReloadThemeColor();
            }
        }

        private async void HomePage_Loaded(object sender, RoutedEventArgs e)
        {
            await ThemeColorVM.LoadAsync();
            await VM.LoadAsync();
            // Assigned only after both loads finish, so the callback is still unset while
            // LoadAsync runs.
            VM.ScrollToBottomCallback = ScrollChatToBottom;
        }

        private void Grid_DragOver(object sender, DragEventArgs e)
        {
            // Every drag is accepted as a link; filtering of what was dropped happens in
            // Grid_Drop.
            e.AcceptedOperation = DataPackageOperation.Link;
        }

        private async void Grid_Drop(object sender, DragEventArgs e)
        {
            if (e.DataView.Contains(StandardDataFormats.StorageItems))
            {
                var items = await e.DataView.GetStorageItemsAsync();
                if (items.Count > 0 && items.Any(c => c.IsOfType(StorageItemTypes.File)))
                {
                    // Only the first file is used and folders are skipped, so dropping a folder
                    // together with two files picks the first file.
                    var file = items.FirstOrDefault(c => c.IsOfType(StorageItemTypes.File)) as StorageFile;
                    if (file != null && GlobalApp.IsAvailable(file))
                    {
                        VM.PickFileCommand?.Execute(file);
                    }
                }
            }
        }

        private void InputTextBox_KeyDown(object sender, KeyRoutedEventArgs e)
        {
            if (e.Key == VirtualKey.Enter && !string.IsNullOrWhiteSpace(VM.UserPrompt))
            {
                VM.GenerateCommandCommand?.Execute(null);
                // Marking Enter handled stops further processing of it; with a blank prompt the
                // key is left unhandled.
                e.Handled = true;
            }
        }

        private void DropZone_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            // Tapping opens the picker, with a null parameter, only while no media file is loaded.
            if (!VM.HasMediaFile)
            {
                VM.PickFileCommand?.Execute(null);
            }
        }

        private void SuggestionChip_Click(object sender, RoutedEventArgs e)
        {
            // Each chip carries its prompt text in Tag; a chip whose Tag is not a string does
            // nothing.
            if (sender is Button button && button.Tag is string prompt)
            {
                VM.UserPrompt = prompt;
                InputTextBox.Focus(FocusState.Programmatic);
            }
        }

        private void ExecuteButton_Click(object sender, RoutedEventArgs e)
        {
            VM.ExecuteCommandCommand?.Execute(null);
        }

        private void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(VM.GeneratedCommand))
            {
                var package = new DataPackage();
                package.SetText(VM.GeneratedCommand);
                Clipboard.SetContent(package);
            }
        }

        private void ScrollChatToBottom()
        {
            // The guard keeps Count - 1 from indexing an empty list; with 5 items it scrolls to
            // index 4.
            if (ChatListView.Items.Count > 0)
            {
                ChatListView.ScrollIntoView(ChatListView.Items[ChatListView.Items.Count - 1]);
            }
        }
    }
}
