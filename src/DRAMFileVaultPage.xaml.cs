using Microsoft.UI.Xaml;

#if UsingBadWinVersion
#else
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Input;
using System.ComponentModel;
using Windows.Foundation;
using System.Linq;
using System.Threading.Tasks;
namespace WhisperUI;

public sealed partial class DRAMFileVaultPage : Page
{
    public DRAMFileVaultPageViewModel VM = IOC.Container.GetInstance<DRAMFileVaultPageViewModel>();

    public DRAMFileVaultPage()
    {
        InitializeComponent();
        DataContext = VM;

        // Give the ViewModel a callback to get XamlRoot
        VM.GetXamlRootCallback = () => XamlRoot;

        // Start vault when page loads
        Loaded += (s, e) =>
        {
            if (!VM.IsVaultRunning)
                VM.StartVault();
        };
    }

    private void OnDragOver(object sender, DragEventArgs e)
    {
        e.AcceptedOperation = Windows.ApplicationModel.DataTransfer.DataPackageOperation.Link;
        if (e.DragUIOverride is not null)
        {
            e.DragUIOverride.Caption = "Add to DRAM vault";
            e.DragUIOverride.IsCaptionVisible = true;
        }
    }

    private async void OnDrop(object sender, DragEventArgs e)
    {
        if (e.DataView.Contains(Windows.ApplicationModel.DataTransfer.StandardDataFormats.StorageItems))
        {
            var items = await e.DataView.GetStorageItemsAsync();
            var paths = items.OfType<Windows.Storage.StorageFile>()
                             .Select(f => f.Path)
                             .ToArray();

            await Task.Run(() =>
            {
                foreach (var path in paths)
                    VM.AddFile(path);
            });
        }
    }
}
#endif
