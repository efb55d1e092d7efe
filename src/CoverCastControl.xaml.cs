/*
 * Shows a tappable cast card and turns a tap into navigation. On some platforms a tap on the
 * poster first plays a shake storyboard on the image border and navigates when it completes; on
 * the rest it navigates at once. Both routes end in GotoItemAsync, which is throttled and then
 * either raises Selected, opens a person view or person playlist, or runs a search and opens the
 * results as a source playlist. IsBusy and Item notify bindings through Set.
 */
using bosxixi.Toolkit14;
using bosxixi.ScorpioPlayer.Core.IMDb;
using CommunityToolkit.Extensions;
using ComputeSharp.WinUI;
using DRAMFileVault.Contracts;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using MoviesFinder.Contracts;
using MoviesFinder.Services;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.UI.Popups;
using static ConstantValues;
using static XamarinExtension;

namespace WhisperUI
{
public sealed partial class CoverCastControl : UserControl, INotifyPropertyChanged
{
    bool isBusy;
    public bool IsBusy
    {
        get => isBusy;
        private set => Set(nameof(IsBusy), ref isBusy, value);
    }

    public IIndicator Indicator { get; set; }

    /// <summary>
    /// Raises PropertyChanged only when Equals reports a different value, so assigning the same
    /// item or busy state again leaves bindings untouched.
    /// </summary>
    void Set<T>(string propertyName, ref T field, T value)
    {
        if (!Equals(field, value))
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    MoviesFinder.ICastItem _item;
    public MoviesFinder.ICastItem Item
    {
        get => _item;
        set => Set(nameof(Item), ref _item, value);
    }

    ICustomEvent CustomEvent = IOC.Container.GetInstance<ICustomEvent>();
    /// <summary>
    /// Item is assigned before InitializeComponent, so bindings that read it while the XAML loads
    /// already find it set.
    /// </summary>
    public CoverCastControl(MoviesFinder.ICastItem item, double cwidth = 126, double cheight=161, double maxItem=2)
    {
        this.Item = item;
        this.InitializeComponent();
    }
    public static double Sec = 1;

    public bool SuppressSelection { get; set; }
    public event PropertyChangedEventHandler PropertyChanged;
    public event EventHandler<UIViewLazyerEventArgs> Selected;

    public UIElementCollection TheParent => MockMainPage.Instance.TheParent;

    public string Id
    {
        get
        {
            // Null when no item is set.
            return this.Item?.IdOrName;
        }
    }

    public UIElement CreateView => this;

    private async void PosterImage_Tapped(object sender, TappedRoutedEventArgs e)
    {

        // Only on these platforms does the tap animate first; navigation then waits for the shake
        // storyboard's Completed event.
        if (IsDROID || IsUWP || IsiPad)
        {
            if (SourceImageBorder is UIElement el)
            {
                // Each tap gives the element a new transform, which both the X and Y animations
                // target.
                CompositeTransform ct = new CompositeTransform();
                // If retargeting throws, the exception is swallowed and the storyboard still
                // begins below.
                try
                {
                    Storyboard.SetTarget(shakeSBX, ct);
                    Storyboard.SetTarget(shakeSBY, ct);
                    el.RenderTransform = ct;
                }
                catch (Exception)
                {
                }
                // Removing before adding keeps a single handler attached even after repeated taps,
                // so one completion leads to one navigation.
                shakeSB.Completed -= ShakeSB_Completed;
                shakeSB.Completed += ShakeSB_Completed;
                shakeSB.Begin();
            }
        }
        else await GotoItemAsync();
    }

    private async void ShakeSB_Completed(object sender, object e)
    {
        // The handler detaches itself, so a later run of the storyboard navigates only if a new
        // tap attaches it again.
        shakeSB.Completed -= ShakeSB_Completed;
        await this.GotoItemAsync();   
    }

    private async Task GotoItemAsync()
    {
        // The limiter key is the class name, which is the same for every instance of this control.
        if (RateLimitor.CanEnter(nameof(CoverCastControl), TimeSpan.FromSeconds(1)))
        {
            try
            {
                var Item = this.Item;
                if (Item is not null)
                {
                    // In this mode the item itself is the event sender and no navigation happens.
                    if (SuppressSelection)
                    {
                        Selected?.Invoke(Item, new UIViewLazyerEventArgs());
                        return;
                    }

                    // For example, "nm0000123" or "12345" takes the person path, while a plain
                    // name such as "Tom" falls through to the search branch.
                    if (Item.IdOrName.StartsWith("nm") || int.TryParse(Item.IdOrName, out _))
                    {
                        CurrentCast = new(this.Item.IdOrName, this.Item.Name);
                        // The playlist route runs only under a debugger or with the feature flag;
                        // otherwise the person page opens directly.
                        if (Debugger.IsAttached || extensionfeatureflag.HasFeatureFlag("UsePlaylistForPerson"))
                        {

                            var pageModel = IOC.Container.GetInstance<PersonPageViewModel>();
                            pageModel.IMDbId = this.Item.IdOrName;
                            pageModel.ForIOS = true;
                            await pageModel.LoadAsync();

                            // When the person has no items, nothing is opened.
                            if (pageModel.Items.IsNotEmptyItems())
                            {

                                var playlistModel = IOC.Container.GetInstance<PlaylistPageViewModel>();
                                playlistModel.PlaylistType = nameof(PlaylistPagePlaylistType.Source);
                                // The playlist is keyed by the display name and holds the person's
                                // items joined by commas; items a and b give "a,b".
                                playlistModel.CurrentPlaylist = new()
                                {
                                    Key = this.Item.Name,
                                    Value = string.Join(",", pageModel.Items),
                                };

                                this.GotoPage(playlistModel);
                            }
                            pageModel = default;
                        }
                        else
                        {
                            XamarinExtension.IIMDbItemTappedStatic(null, this, null, typeof(PersonPage), this.Item.IdOrName, true, true);
                        }

                    }
                    else
                    {
                        try
                        {
                            // IsBusy stays true for the whole search and is reset in finally, even
                            // when the search throws.
                            IsBusy = true;
                            var query = this.Item.IdOrName;
                            CustomEvent.TrackEvent(CustomEventNames.SearchCall, new() { { "Query", query } });
                            var res = await IMDbService.TryScorpioSearchMultipleIdAsync(query);
                            // An empty result shows a dialog instead of navigating.
                            if (res.IsEmptyItems())
                            {
                                await new MessageDialog("No Results").ShowAsync();
                            }
                            else
                            {
                                CustomEvent.TrackEvent(CustomEventNames.Searched, new()
                                    {
                                        { "Query", query },
                                        { "ItemsCount", res.Length.ToString() }
                                    });
                                var playlistModel = IOC.Container.GetInstance<PlaylistPageViewModel>();
                                playlistModel.PlaylistType = nameof(PlaylistPagePlaylistType.Source);
                                playlistModel.CurrentPlaylist = new()
                                {
                                    Key = query,
                                    Value = string.Join(",", res),
                                };

                                this.GotoPage(playlistModel);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Search failures are shown here. The outer catch therefore only sees
                            // failures from the person path or the Selected handlers.
                            await new MessageDialog(ex.Message).ShowAsync();
                        }
                        finally
                        {
                            IsBusy = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from the person path and Selected handlers are written to debug output
                // and then shown to the user.
                Debug.WriteLine(ex);
                await new MessageDialog(ex.Message).ShowAsync();
            }
        }
    }


}
}
