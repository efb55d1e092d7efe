/*
 * Builds a page whose view model comes from a container, converts the string navigation parameter
 * to a number, passes it to the view model and loads, and mirrors list selections into the view
 * model.
 */
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Linq;

namespace TPlayer.Views;

public sealed partial class DLItemsPage : Page
{
    private DLItemsPageViewModel VM = WhisperUI.IOC.Container.GetInstance<DLItemsPageViewModel>();
    public DLItemsPage()
    {
        InitializeComponent();
        // Hands the page's DispatcherQueue to the view model before any load runs.
        VM.DispatcherQueue = DispatcherQueue;
        Loaded += HomePage_Loaded;
    }
    private async void HomePage_Loaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {

    }
    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        if (e.Parameter is string param)
        {
            // The pattern matches only a non-null double, and the cast drops the fraction, so 3.7
            // becomes 3.
            if (param.AsDouble() is double number)
            {
                VM.Number = (int)number;
                await VM.LoadAsync();
            }
        }
    }

    private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Keeps only items that are IDLItem, and yields null if the sender is not a ListView.
        VM.SelectedItems = (sender as ListView)?.SelectedItems?.OfType<WhisperUI.IDLItem>()?.ToArray();
    }
}
