/*
 * Page for the photo cleaner. It passes its XamlRoot to the view model on demand, loads the view
 * model on each navigation, and adds dropped files to the view model by path.
 */
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace WhisperUI
{
    public sealed partial class PrivacyPhotoCleanerPage : Page
    {
        public PrivacyPhotoCleanerPageViewModel VM = IOC.Container.GetInstance<PrivacyPhotoCleanerPageViewModel>();

        public PrivacyPhotoCleanerPage()
        {
            InitializeComponent();
            // A callback rather than a stored value, so the view model reads the XamlRoot at the
            // moment it needs it.
            VM.GetXamlRootCallback = () => this.XamlRoot;
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            await VM.LoadAsync();
        }

        /// <summary>
        /// Drags are accepted as links, since only the paths of the items are used.
        /// </summary>
        private void OnDragOver(object sender, DragEventArgs e) => e.AcceptedOperation = Windows.ApplicationModel.DataTransfer.DataPackageOperation.Link;

        private async void OnDrop(object sender, DragEventArgs e)
        {
            try
            {
                if (e.DataView.Contains(Windows.ApplicationModel.DataTransfer.StandardDataFormats.StorageItems))
                {
                    var items = await e.DataView.GetStorageItemsAsync();
                    // Only files are taken, and folders in the drop are skipped. Any failure while
                    // reading the drop is ignored.
                    foreach (var f in items.OfType<Windows.Storage.StorageFile>()) VM.AddPhotoPath(f.Path);
                }
            }
            catch { }
        }
    }
}
