/*
 * Drives the detail page for one movie or series, identified by an IMDb id string received at
 * navigation. The constructor builds the commands, applies platform styling and layout, and
 * subscribes to the view model. The view model then raises property changes that this page turns
 * into UI: watchlist icon, season button, poster, title logo and, on "Completed", the Episodes,
 * Suggested, Casts and Details tabs plus the horizontal sections. The overflow menu mixes built-in
 * entries (watched toggle, download) with JSON-configured extension entries, and routes the chosen
 * label back to its action. Tab bodies implementing IHasMoreItems receive load-more requests
 * through LoadMore.
 */
using static bosxixi.Toolkit14.Extension;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using MoviesFinder;
using ParallaxGalleryControl;
using System.ComponentModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WhisperUI.Cells;
using Windows.UI.Core;
using bosxixi.ScorpioPlayer.Core.IMDb;
using bosxixi.Toolkit;
using bosxixi.Toolkit14;
using System.Diagnostics;
using System.Collections.ObjectModel;
using Microsoft.UI.Xaml;
using Windows.Graphics;
using bosxixi.ScorpioPlayer.Core;
using Windows.ApplicationModel;
using Windows.System;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using static SCORPIOXINC.Extension;
using Windows.UI.Core;
using Windows.UI;
using Microsoft.UI.Xaml.Input;
using static bosxixi.Toolkit14.Extension;
using CommunityToolkit.WinUI.UI.Animations;
using System.Windows.Input;
using Windows.Devices.Input;

namespace WhisperUI
{
    public sealed partial class MovieDetailPage : Page, INotifyPropertyChanged, IHasMoreItems, NativeNavigable, IDismissable, HasModalParent
    {
        /// <summary>
        /// View model behind the page; nearly every handler reads it, and the constructor assigns
        /// callbacks and control references into it.
        /// </summary>
        private MoviePageViewModel VM2;
        public static IUIElementPresenter UIElementPresenter
        {
            get;
            set;
        }
        private SimpleCommand MoreCommand;
        /// <summary>
        /// Static reference to the most recently constructed page, overwritten at the start of each
        /// constructor run.
        /// </summary>
        public static MovieDetailPage Instance;
        private ICustomEvent CustomEvent;
        private IIMDbIItemStore<IMovieBasic> _source;
        public static double Sec = 1d;
        public static bool AddScroller { get; set; }
        public Action HideSelf { get; set; }
        /// <summary>
        /// Children of the XAML root element; the constructor also uses this as the fallback modal
        /// host.
        /// </summary>
        public UIElementCollection TheParent => this.root.Children;
        /// <summary>
        /// Host collection passed to BuildMenu as its destroy target. The constructor assigns it
        /// only on iPad, Android and UWP; elsewhere it keeps whatever value was set externally.
        /// </summary>
        public UIElementCollection TheModalParent { get; set; }

        public MovieDetailPage()
        {
            // Set before anything else so the static reference points at this page even if a later
            // step throws.
            Instance = this;

            this.MoreCommand = new SimpleCommand((_) =>
            {
                try
                {
                    // Taps arriving while RateLimitor.CanEnter refuses this key for a one-second
                    // span are dropped, so repeated presses cannot stack several menus.
                    if (!RateLimitor.CanEnter("MovieDetailPageMoreCommand", TimeSpan.FromSeconds(1)))
                        return;
                    AppGlobalSettings.TryVibration();
                    var cmds = new Dictionary<string, SimpleCommand>();
                    List<string> vs = new List<string>();
                    // The watched state is found by matching the P4 field of each entry in
                    // Finder.Watcheds to this page's IMDb id. A match offers "unwatched",
                    // otherwise "watched". When Watcheds is null, the menu offers "watched".
                    if (GlobalApp.Finder.Watcheds?.FirstOrDefault(c =>
                    {
                        return c.P4 == this.IMDbID;
                    }) != null)
                    {
                        vs.Add(Translate("TT_Tagasunwatched"));
                    }
                    else
                    {
                        vs.Add(Translate("TT_Tagaswatched"));
                    }
                    // The download entry is shown when the CanDownload feature flag is set or a
                    // debugger is attached.
                    if (extensionfeatureflag.HasFeatureFlag("CanDownload") || Debugger.IsAttached)
                    {
                        vs.Add(Translate("TT_Download"));
                    }

                    // Menu selection handler that dispatches on the selected label text. Built-in
                    // translated labels are tested first, so an extension entry whose label equals
                    // one of them would run the built-in action instead. Only labels registered in
                    // cmds reach an extension command.
                    async void on(string a)
                    {
                        if (a == Translate("TT_Download"))
                        {
                            this.VM2.PlaybackCommand?.Execute("download");
                        }
                        else if (a == Translate("TT_Tagaswatched"))
                        {
                            // The key is null when VM2.Item is null; episode and season arguments
                            // are zero because this marks the title as a whole.
                            var d = this.VM2.Item == null ? null : GlobalApp.Finder.WatchedKeyFull(IMDbID, 0, 0);
                            // The stored value is the current local time as DateTime.ToBinary's
                            // long, written as a decimal string.
                            await GlobalApp.Finder.SetValueAsync(d, DateTime.Now.ToBinary().ToString());
                            // Re-reads the values under WatchedKey after the write.
                            await GlobalApp.Finder.GetValuesAsync(GlobalApp.Finder.WatchedKey);
                        }
                        else if (a == Translate("TT_Tagasunwatched"))
                        {
                            var d = this.VM2.Item == null ? null : GlobalApp.Finder.WatchedKeyDeleteFull(IMDbID, 0, 0);
                            await GlobalApp.Finder.DeleteAsync(d);
                            await GlobalApp.Finder.GetValuesAsync(GlobalApp.Finder.WatchedKey);
                        }
                        else if (cmds.ContainsKey(a))
                        {
                            cmds[a].Execute(IMDbID);
                        }
                    }
                    // Extension entries come from ConstantValues.ExtendMenuAdvance. Each Value is
                    // parsed as an AdvanceMenu JSON object, then only the "DetailPage" group is
                    // kept, sorted by OrderIndex ascending.
                    if (ConstantValues.ExtendMenuAdvance.IsNotEmptyItems())
                    {
                        foreach (var item in ConstantValues.ExtendMenuAdvance
                            .Select(c =>
                            {
                                return c.Value.FromJSONObject<AdvanceMenu>();
                            })
                            .ToArray()
                            .Where(c => c.Group == "DetailPage")
                            .OrderBy(c => c.OrderIndex))
                        {
                            var cmd = new SimpleCommand(async (_imdbid) =>
                            {
                                try
                                {
                                    // Without an explicit Url, a link is derived from the
                                    // lower-cased "scorpio-player-" plus Key, so Key "Foo" becomes
                                    // "scorpio-player-foo".
                                    var uri = item.Url ?? ForwarderEX.GetLink(("scorpio-player-" + item.Key).ToLowerInvariant(), "scorpioplus", "", "doc");
                                    Dictionary<string, string> setting = new Dictionary<string, string>();
                                    if (item.AttachItemInfo)
                                    {
                                        setting.Add("Language", UserLanguage.CurrentLanguage());
                                        setting.Add("IMDbId", this.IMDbID);
                                    }
                                    if (item.AttachUserInfo)
                                    {
                                        setting.Add("UserId", AppGlobalSettings.UserID);
                                        setting.Add("ProfileId", AppGlobalSettings.ProfileID.ToString());
                                    }
                                    // The payload is the settings dictionary serialized to JSON,
                                    // Base64-encoded and URL-escaped. It is appended with a
                                    // leading "&", so the target URL is expected to already carry
                                    // a query string.
                                    if (item.AttachUserInfo || item.AttachItemInfo)
                                        uri += "&payload=" + System.Uri.EscapeDataString(setting.ToJSONString().ToBase64());
                                    // Opening mode precedence: the external launcher wins over the
                                    // in-app web view, and the modal BlankPage hosting a
                                    // WebViewPage is the fallback when neither flag is set.
                                    if (item.UseLanucher)
                                        await Launcher.LaunchUriAsync(new Uri(uri));
                                    else if (item.UseWebView)
                                    {
                                        WebViewPage.Url = uri;
                                        XamarinExtension.IIMDbItemTappedStatic(null, this, null, typeof(WebViewPage));
                                    }
                                    else
                                        XamarinExtension.NavigateModal(this, typeof(BlankPage), null, "BlankPage", (frame) =>
                                        {
                                            XamarinExtension.IIMDbItemTappedStatic(null, this, null, typeof(WebViewPage));
                                        }, url:uri, enabledReaderMode:item.EnabledReaderMode);
                                }
                                catch(Exception aa)
                                {
                                    XamarinExtension.WriteMessage(aa.Message, default, bosxixi.ScorpioPlayer.Core.LogLevel.Critical);
                                    XamarinExtension.WriteMessage(aa.StackTrace, default, bosxixi.ScorpioPlayer.Core.LogLevel.Critical);
                                }
                              
                            });
                            // The label comes from the translation of "SCORPIOX_Code_" plus Key.
                            // When Translate returns the key unchanged (no translation found),
                            // DisplayName is used, or Key if DisplayName is null.
                            var key = "SCORPIOX_Code_" + item.Key;
                            if (Translate(key) == key)
                                key = item.DisplayName ?? item.Key;
                            else
                                key = Translate(key);
                            vs.Add(key);
                            // Two entries with the same label add the label to vs twice, but only
                            // the later command is kept in cmds.
                            cmds[key] = cmd;
                        }
                    }

                    var menus = vs.ToArray();
                    var func = new Func<string, string>((n) => n ?? "");

                    // The menu title reads "Title - Year", for example "Heat - 1995". Either part
                    // is blank when MovieBasic is null.
                    XamarinExtension.BuildMenu(menus, on, func, this.moreButton, this, $"{this.VM2.MovieBasic?.Title} - {this.VM2.MovieBasic?.Year}", destory: this.TheModalParent);
                }
                catch(Exception aaa)
                {
                    XamarinExtension.WriteMessage(aaa.Message, default, bosxixi.ScorpioPlayer.Core.LogLevel.Critical);
                    XamarinExtension.WriteMessage(aaa.StackTrace, default, bosxixi.ScorpioPlayer.Core.LogLevel.Critical);
                }

            });
            this.ChangeSeasonCommand = new SimpleCommand((_) =>
            {
                this.VM2.ChangeSeasonCommand?.Execute(null);
            });

            this.AddWatchlistCommand = new SimpleCommand(async (c) =>
            {
                try
                {
                    AppGlobalSettings.TryVibration();
                    await this.VM2.ToggleLiledAsync();
                    UpdateWatchListFontIcon(this.VM2.IsLiked);
                }
                catch(Exception aa)
                {
                    XamarinExtension.WriteMessage(aa.Message, default, default);
                    XamarinExtension.WriteMessage(aa.StackTrace, default, default);
                }
            });
            // The commands above are created before InitializeComponent, so they already exist
            // when the XAML bindings first read them. Named elements used below are only available
            // after this call.
            this.InitializeComponent();
            if (XamarinExtension.IsiPad || XamarinExtension.IsDROID||XamarinExtension.IsUWP)
            {
                TheModalParent = DroidRootPage.Instance?.TheParent ?? this.root.Children;
            }
            // Lets the view model open the same overflow menu as the more button, including its
            // rate limit.
            this.VM2.MoreCallback = () =>
            {
                this.MoreCommand?.Execute(null);
            };

            // Width source in order: the window width, then this page's ActualWidth when the first
            // is 0, then the root page width when ActualWidth is NaN or not positive, and finally
            // 0.
            var b = XamarinExtension.GetWindowWidth();
            if (b == 0)
            {
                b = this.ActualWidth;
                if (double.IsNaN(b) || b <= 0)
                    b = DroidRootPage.Instance?.ActualWidth ?? 0;
            }

            // Reads each adaptive visual state's MinWindowWidth from its first AdaptiveTrigger and
            // orders them from widest to narrowest threshold.
            var ss = new Dictionary<string, double>()
            {
                ["stateSmall"] = this.stateSmall.StateTriggers.OfType<Microsoft.UI.Xaml.AdaptiveTrigger>().FirstOrDefault().MinWindowWidth,
                ["stateMedium"] = this.stateMedium.StateTriggers.OfType<Microsoft.UI.Xaml.AdaptiveTrigger>().FirstOrDefault().MinWindowWidth,
                ["stateLarge"] = this.stateLarge.StateTriggers.OfType<Microsoft.UI.Xaml.AdaptiveTrigger>().FirstOrDefault().MinWindowWidth,
            }.OrderByDescending((c) =>
            {
                return c.Value;
            }).ToArray();

            // Only on M1 is the visual state forced here; elsewhere the adaptive triggers decide.
            // The first state whose threshold is strictly below the width wins. With thresholds
            // 1000, 700 and 0, a width of 800 selects the 700 state, while a width of exactly 700
            // falls through to the 0 state.
            if (XamarinExtension.IsM1)
            {
                for (int i = 0; i < ss.Length; i++)
                {
                    if (b > ss[i].Value)
                    {
                        Microsoft.UI.Xaml.VisualStateManager.GoToState(this, ss[i].Key, true);
                        break;
                    }
                }
            }

            // Both blur layers get the same blur control keyed by the current requested theme,
            // forcing an update. The returned tasks are discarded and not awaited.
            _ = XamarinExtension.AddBlurToGrid(this.blurLayer, "BlurSheetControl", this.RequestedTheme.ToString(), forceUpdate: true);
            _ = XamarinExtension.AddBlurToGrid(this.blurLayer2, "BlurSheetControl", this.RequestedTheme.ToString(), forceUpdate: true);

            // Android and UWP get a dark tab bed; other platforms make both the bed and brick
            // brushes transparent.
            if (XamarinExtension.IsDROID|| XamarinExtension.IsUWP)
            {
                this.tab.BedBrush = "#3d3d3d".ToBrush();
            }
            else
            {
                this.tab.BedBrush = new SolidColorBrush(Microsoft.UI.Colors.Transparent);
                this.tab.BrickBrush = new SolidColorBrush(Microsoft.UI.Colors.Transparent);
            }

            // On iOS with the OneModaliOS flag, the source image is pushed down 56 units.
            if (extensionfeatureflag.HasFeatureFlag("OneModaliOS") && XamarinExtension.IsIOS)
            {
                this.SourceImage.Margin = new Microsoft.UI.Xaml.Thickness(0, 56, 0, 0);
            }
            if (extensionfeatureflag.HasFeatureFlag("OneModaliOSHideMovieTitle") && XamarinExtension.IsIOS)
            {
                this.titleText.Visibility = Visibility.Collapsed;
            }

            // When AddScroller is set, the existing root is moved inside a new ScrollViewer that
            // becomes the page content. Exceptions here are swallowed so construction continues.
            if (AddScroller)
            {
                var cc = this.root;
                try
                {
                    this.Content = new ScrollViewer()
                    {
                        Content = cc
                    };
                }
                catch(Exception)
                {
                }
            }

            // Hands the play button, season button and the page itself to the view model's page
            // accessor so it can reach these controls directly.
            this.VM2.PageAccessor.CurrentMovieDetailPage.PlayButton = this.playButton;
            this.VM2.PageAccessor.CurrentMovieDetailPage.SeasonButton = this.changeSeasonButton;
            this.VM2.PageAccessor.CurrentMovieDetailPage.ThePage = this;

            this.TRAILERText.Text = Translate("TT_TRAILERText");


            this.Loaded += this.MovieDetailPage_Loaded;
            // The more button and play buttons are hidden when IsSPlayer is set.
            if (XamarinExtension.IsSPlayer)
            {
                this.moreButton.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
                this.playButtonStack.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            }
            if (XamarinExtension.IsDROID)
            {
                // On Android the three action buttons share the "CellGroupBackground" brush, if
                // the brush requester supplies one.
                var _bk = ParallaxGalleryControl.Initializer.CurrentOption.BrushRequester?.Invoke("CellGroupBackground");
                if (_bk != null)
                {
                    this.playButton.Background = _bk;
                    this.playTrailerButton.Background = _bk;
                    this.btnwatchlist.Background = _bk;
                }
            }

            // Subscriptions are made last, once every control the handlers touch exists. The
            // casting subscription is skipped when there is no CastManager.
            this.VM2.PropertyChanged += VM2_PropertyChanged;
            if (VM2.CastManager != null)
            {
                VM2.CastManager.IsCastingChanged += CastManager_IsCastingChanged;
            }
        }

        private void EpisodeGridView_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Clicks on anything other than an EpisodeItem are ignored.
            var xx = e.ClickedItem as EpisodeItem;
            if (xx != null)
            {
                this.VM2.EpisodeItemSelected(xx);
            }
        }

        private void CastManager_IsCastingChanged(object sender, EventArgs e)
        {
            // The casting event is marshalled to the UI thread before the play glyphs are changed.
            IOC.RunAtUI(()=> { ChangeCastToDevice(); });
        }

        private async void VM2_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The poster is copied into ThePoster only for series, when a current season exists.
            if (e.PropertyName == "Poster" && this.VM2.CurrentSeason != null)
            {
                this.VM2.ThePoster = this.VM2.Poster;
            }
            if (e.PropertyName == "IsLiked")
            {
                this.UpdateWatchListFontIcon(this.VM2.IsLiked);
            }
            if (e.PropertyName == "CurrentSeason")
            {
                this.changeSeasonButton.Visibility = Visibility.Visible;
            }
            // Handles "Completed" by building every tab and section. Each tab is guarded by its
            // Key, so a repeated Completed does not add duplicates. The collection section is
            // cleared and rebuilt on every Completed.
            if (e.PropertyName == "Completed")
            {
                if (this.VM2.CurrentSeason != null)
                {
                    if (!this.tab.Items.Any(c => c.Key == "EPISODES"))
                    {
                        // The Episodes tab reuses the element tagged "Reserved_Episode" pulled out
                        // of Reserved_Container.
                        this.tab.Items.Add(new ParallaxGalleryControl.TabViewItem()
                        {
                            Priority = 1,
                            Key = "EPISODES",
                            DisplayName = Translate("TT_EPISODES"),
                            BodyContent = this.Reserved_Container.PullOutByTag("Reserved_Episode"),
                        });
                    }
                }
                if (this.VM2.BelongsToCollection?.Payload is ICollectionItem ci && ci.IMDbs.IsNotEmptyItems())
                {
                    var hCellGroup = new HeaderdHListControl();
                    hCellGroup.HeaderText = ci.Name;

                    // Cell width is 160, or 200 on iOS, or 230 on an iPad that is also M1. Height
                    // is width / (2/3) + 70, so 160 gives 310, 200 gives 370 and 230 gives 415.
                    var cur = 160;
                    if (XamarinExtension.IsIOS)
                    {
                        cur = XamarinExtension.IsiPad && XamarinExtension.IsM1 ? 230 : 200;
                    }

                    hCellGroup.ItemSize = new Windows.Foundation.Size(cur, cur / 0.6666666666666666 + 70);
                    var datas = ci.IMDbs.Select((c) =>
                    {
                        return new IMDbItem()
                        {
                            IMDbId = c
                        };
                    }).ToArray();
                    // "See all" appears only when there are more than ten items; exactly ten does
                    // not show it.
                    if (datas.Length > 10)
                    {
                        hCellGroup.ShowSeeAll = true;
                    }
                    hCellGroup.Items.AddRange(datas);
                    hCellGroup.InitLoadMore();
                    this.belongsToCollectionSection.Visibility = Visibility.Visible;
                    this.belongsToCollectionSection.Children.Clear();
                    this.belongsToCollectionSection.Children.Add(hCellGroup);
                }
                // Related ids are wrapped as IMDbItem objects. The result is null when the view
                // model, ItemDetail or RelatedIMDbIds is null.
                var ss = this.VM2?.ItemDetail?.RelatedIMDbIds?.Select((c) =>
                {
                    return new IMDbItem()
                    {
                        IMDbId = c
                    };
                }).ToArray();
                if (!ss.IsEmptyItems())
                {
                    // The suggestion tab and the separate suggestSection are filled together, and
                    // both only the first time the key is missing.
                    if (!this.tab.Items.Any(c => c.Key == "SUGGESTED"))
                    {
                        this.tab.Items.Add(new ParallaxGalleryControl.TabViewItem()
                        {
                            Priority = 2,
                            Key = "SUGGESTED",
                            DisplayName = Translate("TT_SUGGESTED"),
                            BodyContent = this.GetUISuggestion(ss)
                        });
                        var hCellGroup = new HeaderdHListControl();

                        hCellGroup.HeaderText = Translate("TT_SUGGESTED");
                        var cur = 160;
                        if (XamarinExtension.IsIOS)
                        {
                            cur = XamarinExtension.IsiPad && XamarinExtension.IsM1 ? 230 : 200;
                        }
                        hCellGroup.ItemSize = new Windows.Foundation.Size(cur, cur / 0.6666666666666666 + 70);
                        if (ss.Length > 10)
                        {
                            hCellGroup.ShowSeeAll = true;
                        }
                        hCellGroup.Items.AddRange(ss);
                        hCellGroup.InitLoadMore();
                        this.suggestSection.Children.Clear();
                        this.suggestSection.Children.Add(hCellGroup);
                    }
                }
                // People are copied into CastItem objects twice: once for the Casts tab body and
                // once for the castSection list. The two views therefore hold separate instances.
                var cc = this.VM2.PeoplesItems?.ToArray();
                if (!cc.IsEmptyItems())
                {
                    if (!this.tab.Items.Any(c => c.Key == "CASTS"))
                    {
                        this.tab.Items.Add(new ParallaxGalleryControl.TabViewItem()
                        {
                            Priority = 3,
                            Key = "CASTS",
                            DisplayName = Translate("TT_CASTS"),
                            BodyContent = this.GetUICasts(cc.Select(xx => new MoviesFinder.CastItem()
                            {
                                Birthday = xx.Birthday,
                                CharacterOrRole = xx.CharacterOrRole,
                                IdOrName = xx.IdOrName,
                                Name = xx.Name,
                                Poster = xx.Poster,
                            }).ToArray()),
                        });
                        var hCellGroup = new HeaderdHListControl();

                        hCellGroup.HeaderText = Translate("TT_CASTS");
                        var cur = 160;
                        if (XamarinExtension.IsIOS)
                        {
                            cur = XamarinExtension.IsiPad && XamarinExtension.IsM1 ? 230 : 200;
                        }
                        hCellGroup.ItemSize = new Windows.Foundation.Size(cur, cur / 0.6666666666666666 + 70);
                        // Cast groups set LoadAll, unlike the collection and suggestion groups.
                        hCellGroup.LoadAll = true;
                        var datas = cc.Select(xx => new MoviesFinder.CastItem()
                        {
                            Birthday = xx.Birthday,
                            CharacterOrRole = xx.CharacterOrRole,
                            IdOrName = xx.IdOrName,
                            Name = xx.Name,
                            Poster = xx.Poster,
                        }).ToArray();
                        hCellGroup.Items.AddRange(datas);
                        hCellGroup.InitLoadMore();
                        this.castSection.Children.Clear();
                        this.castSection.Children.Add(hCellGroup);
                    }
                }
                // The Details tab is added for every title, whether movie or series.
                if (!this.tab.Items.Any(c => c.Key == "DETAILS"))
                {
                    this.tab.Items.Add(new ParallaxGalleryControl.TabViewItem()
                    {
                        Priority = 5,
                        Key = "DETAILS",
                        DisplayName = Translate("TT_DETAILS"),
                        BodyContent = this.Reserved_Container.PullOutByTag("Reserved_Spec"),
                    });
                }
                // After Apply, the tab with the lowest Priority is selected: Episodes (1) for a
                // series, otherwise Suggested (2), Casts (3) or Details (5), whichever exists.
                if (this.tab.Items.IsNotEmptyItems())
                {
                    this.tab.Apply();
                    this.tab.SelectItem(this.tab.Items.OrderBy(c => c.Priority).FirstOrDefault());
                }
            }
            if (e.PropertyName == "ItemDetail")
            {
                var item = this.VM2?.ItemDetail;
                // OriginalTitle is blanked when it is identical to a non-empty Title.
                if (item != null && item.OriginalTitle.IsNotEmptyItems() && item.Title.IsNotEmptyItems() && item.OriginalTitle == item.Title)
                {
                    item.OriginalTitle = string.Empty;
                }
                var lg = this.VM2?.ItemDetail?.LogoBase64;
                if (lg != null && lg.IsNotEmptyItems())
                {
                    // The logo arrives as Base64 text and is decoded to bytes here. It is set as
                    // an image source on the UI thread, and the logo then replaces the title text.
                    var url = System.Convert.FromBase64String(lg);
                    await GenericDispatherActionAsync(async () =>
                    {
                        var imageLogo = new Microsoft.UI.Xaml.Controls.Image();
                        XamarinExtension.SetImageSource(imageLogo, url);
                        this.titleLogoGrid.Children.Add(imageLogo);
                        this.titleLogo.Visibility = Visibility.Visible;
                        this.titleText.Visibility = Visibility.Collapsed;
                    });
                }
            }
        }

        public async Task<List<NewPlayback.TheTrack>> GetExternalSubtitlesAsync()
        {
            return null;
        }

        public bool IsCasting
        {
            get
            {
                // Casting counts as active when the Google TV session reports casting, or when
                // CastToDevice is enabled and a current device is set.
                return VM2.GoogleTV.IsCasting || (AppGlobalSettings.CastToDevice && AppGlobalSettings.CurrentDevice.IsNotEmptyItems());
            }
        }

        private void ChangeCastToDevice()
        {
            // Both the play and trailer icons switch together between the casting glyph and the
            // normal glyph.
            if (IsCasting)
            {
                this.playIcon.Glyph = "E957".TryUniCode();
                this.playTrailerIcon.Glyph = "E957".TryUniCode();
            }
            else
            {
                this.playIcon.Glyph = "E768".TryUniCode();
                this.playTrailerIcon.Glyph = "E768".TryUniCode();
            }
        }

        /// <summary>
        /// The font family is set in both branches so the glyph always renders from the symbol
        /// font.
        /// </summary>
        private void UpdateWatchListFontIcon(bool isIn)
        {
            if (isIn)
            {
                this.addWatchFontIcon.FontFamily = GlobalApp.SymbolFontFamily;
                this.addWatchFontIcon.Glyph = bosxixi.Toolkit.Extension.ToUnicode("E8FB");
            }
            else
            {
                this.addWatchFontIcon.FontFamily = GlobalApp.SymbolFontFamily;
                this.addWatchFontIcon.Glyph = bosxixi.Toolkit.Extension.ToUnicode("E710");
            }
        }

        private async void MovieDetailPage_Loaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            return;
        }

        private bool HasUserId => !string.IsNullOrEmpty(AppGlobalSettings.UserID);

        bool _poster = false;
        private void PosterImage_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Each tap flips between poster (true) and picture (false); the first tap shows the
            // poster.
            _poster = !_poster;
            ChangeImage(_poster);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public SimpleCommand AddWatchlistCommand { get; set; }

        public SimpleCommand ChangeSeasonCommand { get; set; }

        private void ChangeSeasonGrid_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            ChangeSeasonCommand.Execute(null);
        }

        private void moreButton_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            this.MoreCommand.Execute(null);
        }

        bool _inited = false;
        public string IMDbID { get; set; }
        public ObservableCollection<Crew> Casts { get; set; } = new ObservableCollection<Crew>();

        /// <summary>
        /// Resolves the image into ThePoster. In poster mode, a season PosterUrl, as a path
        /// appended to a fixed image host prefix, takes precedence. Otherwise MovieBasic's
        /// PosterUrl or PictureUrl is used, unless it is empty or "N/A". Any other case, including
        /// a null IMDbID or MovieBasic, sets ThePoster to null.
        /// </summary>
        private void ChangeImage(bool poster)
        {
            String img = null;
            if (poster && this.VM2.CurrentSeason != null && !string.IsNullOrEmpty(this.VM2.CurrentSeason.PosterUrl))
            {
                img = this.VM2.CurrentSeason.PosterUrl;
            }
            String url = null;
            if (IMDbID != null && this.VM2.MovieBasic != null)
            {
                var a = poster ? this.VM2.MovieBasic.PosterUrl : VM2.MovieBasic.PictureUrl;
                if (!string.IsNullOrEmpty(img))
                {
                    url = "https://image.tmdb.org/t/p/original" + img;
                }
                else if (!string.IsNullOrEmpty(a) && a != "N/A" && url != a)
                {
                    url = a;
                }
            }
            this.VM2.ThePoster = url;
        }

        /// <summary>
        /// Non-string arguments are ignored. A string id is stored, and the Loaded handler runs
        /// only while _inited is false.
        /// </summary>
        public void RaiseOnNavigatedTo(object e)
        {
            var x = e as string;
            if (x != null)
            {
                IMDbID = x;
                if (!_inited)
                {
                    MovieDetailPage_Loaded(this, null);
                }
            }
        }

        protected override void OnNavigatedTo(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Only string navigation parameters are forwarded; other parameter types leave IMDbID
            // unchanged.
            if (e.Parameter is string x)
            {
                RaiseOnNavigatedTo(x);
            }
        }

        /// <summary>
        /// True when the caller is off this page's dispatcher thread.
        /// </summary>
        public bool NeedDispather => !this.DispatcherQueue.HasThreadAccess;

        /// <summary>
        /// Off the UI thread the action is queued through RunAtUI. On the UI thread it runs inline,
        /// and its exceptions are swallowed. The priority argument is not consulted.
        /// </summary>
        public async Task GenericDispatherActionAsync(Action action, CoreDispatcherPriority level = CoreDispatcherPriority.Normal)
        {
            if (NeedDispather)
            {
                IOC.RunAtUI(action);
            }
            else
            {
                try
                {
                    action?.Invoke();
                }
                catch (Exception _message)
                {
                }
            }
        }

        public double DownloadProgress { get; set; }

        /// <summary>
        /// Builds a two-column wrap list padded by the bottom safe-area inset. It returns null for
        /// an empty array.
        /// </summary>
        private UIElement GetUISuggestion(IIMDbItem[] items)
        {
            if (items.IsNotEmptyItems())
            {
                var c = new WrapHListControl(2, 6, 6)
                {
                    BottomMargin = XamarinExtension.GetSafeArea().Item2,
                    HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Center
                };
                // Keeps the two columns filled: an odd count above one drops the last item, so 7
                // items show 6, while 1 or 8 items show all.
                if (items.Length % 2 == 0 || items.Length == 1)
                {
                    c.Items.AddRange(items);
                }
                else
                {
                    c.Items.AddRange(items.Take(items.Length - 1));
                }
                c.InitLoadMore();
                return c;
            }
            return null;
        }
        /// <summary>
        /// Same layout as the suggestions but with three columns. Every cast item is added, with no
        /// trimming.
        /// </summary>
        private UIElement GetUICasts(MoviesFinder.CastItem[] crews)
        {
            var c = new WrapHListControl(3, 6, 6)
            {
                BottomMargin = XamarinExtension.GetSafeArea().Item2,
                HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Center
            };
            c.Items.AddRange(crews);
            c.InitLoadMore();
            return c;
        }

        public void Item_PlayRequest(EpisodeItem sender, FrameworkElement source)
        {
            if (sender != null)
            {
                // The episode is looked up again in the current season by EpisodeIndex, so the
                // view model receives its own instance together with the tapped element.
                var item = this.VM2.CurrentSeason.Episodes.FirstOrDefault(c => c.EpisodeIndex == sender.EpisodeIndex);
                if (item != null)
                {
                    this.VM2.EpisodeItemSelected(item, source);
                }
            }
        }

        private void ExecuteLoadItemsCommand()
        {
            Casts.Clear();
        }

        public TheFile BestFile { get; set; }

        /// <summary>
        /// Forwards load-more to every tab body that implements IHasMoreItems; other bodies and
        /// null items are skipped.
        /// </summary>
        public void LoadMore()
        {
            if (this.tab.Items.IsNotEmptyItems())
            {
                foreach (var item in this.tab.Items)
                {
                    (item?.BodyContent as IHasMoreItems)?.LoadMore();
                }
            }
        }

        async Task LoadViewModelAsync()
        {
            await this.VM2.LoadAsync();
        }
    }
}
