
/*
 * Hands files dropped on this page to a view model, going by the drop caption for background
 * removal. A drag-over accepts a link, and a drop reads the dragged storage items and passes each
 * file's path to SetInputFile.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Navigation;

using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Storage.Pickers;

namespace WhisperUI;

using Windows.Graphics.Imaging;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Storage.Streams;     // IRandomAccessStream
using Windows.Storage;
using Microsoft.UI.Windowing;
using Microsoft.UI;
using System.ComponentModel;
using System.Linq;
using System.Text.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime;

public sealed partial class AISmartBackgroundRemovePage : Page {
    /// <summary>
    /// Resolved from the container once per page, as a field initializer that runs before
    /// InitializeComponent.
    /// </summary>
    public AISmartBackgroundRemovePageViewModel VM = IOC.Container.GetInstance<AISmartBackgroundRemovePageViewModel>();

    public AISmartBackgroundRemovePage() => this.InitializeComponent();

    private void DropZone_DragOver(object sender, DragEventArgs e) {
        // A link asks the source for a reference, not a copy, which fits because only each file's
        // path is used.
        e.AcceptedOperation = Windows.ApplicationModel.DataTransfer.DataPackageOperation.Link;
        e.DragUIOverride.Caption = "Drop to remove background";
    }

    private async void DropZone_Drop(object sender, DragEventArgs e) {
        // A drag with no storage items, such as plain text, ends here with no effect.
        if (!e.DataView.Contains(Windows.ApplicationModel.DataTransfer.StandardDataFormats.StorageItems)) {
            return;
        }

        IReadOnlyList<Windows.Storage.IStorageItem> items = await e.DataView.GetStorageItemsAsync();
        foreach (Windows.Storage.IStorageItem item in items) {
            // Folders are skipped; several files mean one SetInputFile call per file, in drop
            // order.
            if (item is Windows.Storage.StorageFile file) {
                this.VM.SetInputFile(file.Path);
            }
        }
    }
}
