using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

// To learn more about WinUI, the WinUI project structure,
// and more about our project templates, see: http://aka.ms/winui-project-info.

namespace WhisperUI
{
    public sealed partial class ModelsPage : Page
    {
        public ModelsPageViewModel VM = IOC.Container.GetInstance<ModelsPageViewModel>();

        public ModelsPage()
        {
            this.InitializeComponent();
            Loaded += DictationPage_Loaded;

            VM.GetXamlRootCallback = () => this.XamlRoot;
        }

        private async void DictationPage_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
