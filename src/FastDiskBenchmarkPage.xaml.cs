/*
 * Defines a WinUI page that gets its view model from a container and loads its XAML markup when
 * constructed.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Task = System.Threading.Tasks.Task;

namespace WhisperUI;

public sealed partial class FastDiskBenchmarkPage : Page
{
    /// <summary>
    /// Field initializers run before the constructor body, so VM is already set when
    /// InitializeComponent loads the markup.
    /// </summary>
    public FastDiskBenchmarkPageViewModel VM = IOC.Container.GetInstance<FastDiskBenchmarkPageViewModel>();

    public FastDiskBenchmarkPage()
    {
        this.InitializeComponent();
    }
}
