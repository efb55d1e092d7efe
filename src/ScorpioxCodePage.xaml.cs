/*
 * Hosts the coding agent's chat page and connects its view model to the UI. The constructor gives
 * the view model a dispatcher queue, a scroll callback and two async handlers that show dialogs
 * and return their JSON results. Loaded starts the view model and Unloaded shuts it down. Input
 * box events pass on text changes, accept slash autocomplete with Tab and send with Enter. Profile
 * selection and the settings dialog change the active profile.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace WhisperUI;

/// <summary>
/// The coding agent's page: the conversation with its view model, whose permission and ask-user
/// requests from the engine are answered through ScorpioxCodePermissionDialog and IxrevikCodeAskUserDialog.
/// </summary>
public sealed partial class ScorpioxCodePage : Page
{
    /// <summary>
    /// Resolved from the container when the field is initialized, so it exists before the
    /// constructor wires callbacks to it.
    /// </summary>
    public ScorpioxCodePageViewModel VM = IOC.Container.GetInstance<ScorpioxCodePageViewModel>();

    public ScorpioxCodePage()
    {
        this.InitializeComponent();
        VM.SetDispatcherQueue(DispatcherQueue);
        // Scrolls only when the list has items, since Items[Count - 1] would fail on an empty
        // list.
        VM.ScrollToBottomCallback = () => { if (ChatList.Items.Count > 0) ChatList.ScrollIntoView(ChatList.Items[ChatList.Items.Count - 1]); };
        VM.ShowResumePickerCallback = () => VM.ExecuteSlashCommand("/sessions");
        VM.ShowPermissionDialogHandler = async (command, tool) =>
        {
            var dialog = new ScorpioxCodePermissionDialog(command, tool) { XamlRoot = XamlRoot };
            await dialog.ShowAsync();
            // The handler's task completes only after the dialog closes, then yields whatever
            // ResultJson the dialog holds.
            return dialog.ResultJson;
        };
        VM.ShowAskUserDialogHandler = async json =>
        {
            var dialog = new IxrevikCodeAskUserDialog(json)
            {
                XamlRoot = XamlRoot,
                PrimaryButtonText = "OK",
                CloseButtonText = "Cancel"
            };
            await dialog.ShowAsync();
            return dialog.ResultJson;
        };
        Loaded += async (s, e) => await VM.LoadAsync();
        Unloaded += (s, e) => VM.Shutdown();
    }

    void InputBox_TextChanged(object sender, TextChangedEventArgs e) => VM.OnUserInputChanged(InputBox.Text);

    void InputBox_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Tab is intercepted only while the slash menu is open. Enter always sends and is marked
        // handled so it is not processed further.
        if (e.Key == Windows.System.VirtualKey.Tab && VM.IsSlashMenuOpen) { VM.ExecuteSlashAutocomplete(); e.Handled = true; }
        else if (e.Key == Windows.System.VirtualKey.Enter) { VM.SendMessageCommand.Execute(null); e.Handled = true; }
    }

    void SlashCommand_ItemClick(object sender, ItemClickEventArgs e)
    {
        if (e.ClickedItem is SlashCommandItem item) VM.ExecuteSlashCommand(item.Name);
    }

    void Profile_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Skips re-applying a profile whose name already equals ActiveProfile.
        if (e.AddedItems.Count > 0 && e.AddedItems[0] is string name && name != VM.ActiveProfile)
            VM.SetProfileCommand.Execute(name);
    }

    async void Settings_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new ScorpioxCodeSettingsV2Dialog { XamlRoot = XamlRoot };
        // Only the primary button applies changes. The provider is saved to the profile, then the
        // native config and the active profile are refreshed in that order.
        if (await dialog.ShowAsync() == ContentDialogResult.Primary)
        {
            dialog.VM.SaveProviderToProfile();
            ScorpioxInterop.sx_config_refresh();
            VM.RefreshActiveProfile();
        }
    }
}
