/*
 * Code-behind for a page that lets the user pick a root folder and a listen port, storing both on
 * a view model resolved from the IOC container. The folder handler writes the chosen path to
 * RootFolder and sends any exception's message to StatusMessage. The settings dialog is built in
 * code, prefilled from ListenPort, and writes back only when the primary (Save) button closes it.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Storage.Pickers;
using System;

namespace WhisperUI;

/// <summary>
/// Personal Web Server 页面
/// </summary>
public sealed partial class PersonalWebServerPage : Page
{
    /// <summary>
    /// Resolved once, when the page instance is created; both click handlers read and write this
    /// same instance.
    /// </summary>
    public PersonalWebServerPageViewModel VM = IOC.Container.GetInstance<PersonalWebServerPageViewModel>();

    public PersonalWebServerPage()
    {
        InitializeComponent();
    }

    private async void PickFolder_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var picker = new FolderPicker
            {
                SuggestedStartLocation = PickerLocationId.DocumentsLibrary,
                FileTypeFilter = { "*" }
            };
            GlobalApp.Initialize(picker);
            Windows.Storage.StorageFolder folder = await picker.PickSingleFolderAsync();
            // PickSingleFolderAsync returns null when the user cancels, so RootFolder keeps its
            // previous value.
            if (folder != null)
            {
                VM.RootFolder = folder.Path;
            }
        }
        catch (Exception ex)
        {
            // The handler is async void, so errors are caught here and shown through StatusMessage
            // rather than left unhandled.
            VM.StatusMessage = ex.Message;
        }
    }

    private async void OpenSettingsDialog_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new ContentDialog
        {
            Title = "PersonalWebServer_Settings".Translate(),
            PrimaryButtonText = "PersonalWebServer_Save".Translate(),
            CloseButtonText = "PersonalWebServer_Cancel".Translate(),
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = this.XamlRoot
        };

        var panel = new StackPanel { Spacing = 12, MinWidth = 380 };
        var portBox = new TextBox
        {
            Header = "PersonalWebServer_ListenPort".Translate(),
            Text = VM.ListenPort,
            PlaceholderText = "8080"
        };
        panel.Children.Add(portBox);

        var hint = new TextBlock
        {
            Text = "PersonalWebServer_PortHint".Translate(),
            FontSize = 12,
            Opacity = 0.7,
            TextWrapping = TextWrapping.Wrap
        };
        panel.Children.Add(hint);

        // MaxHeight 480 with vertical Auto makes the panel scroll instead of growing the dialog;
        // horizontal scrolling is off, so the hint wraps.
        dialog.Content = new ScrollViewer
        {
            Content = panel,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            MaxHeight = 480
        };

        var result = await dialog.ShowAsync();

        if (result == ContentDialogResult.Primary)
        {
            // Blank or whitespace input falls back to "8080"; other text is trimmed and kept as a
            // string, e.g. " 9000 " becomes "9000".
            VM.ListenPort = string.IsNullOrWhiteSpace(portBox.Text) ? "8080" : portBox.Text.Trim();
        }
    }
}
