/*
 * Two XAML views are defined here. DropdownControl shows a title, taken from a JSON string's Title
 * property or the default text, and raises TitleChanged with it; once loaded, it fetches a chevron
 * image whose file depends on the theme. EditProfilesPage builds a wrapping list of the profiles
 * passed as its navigation parameter, only on its first navigation. It asks that list for more
 * items as the user scrolls near the bottom. Its back command plays a fade-out storyboard before
 * going back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Policy;
using System.SystemEx;
using System.UI;
using bosxixi.ScorpioPlayer.Core.NewPlayback;
using bosxixi.Toolkit14;
using Humanizer;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Shapes;
using MonoTorrent;
using MoviesFinder;
using SimpleEndeavor.Library;
using WinRT.Interop;

namespace WhisperUI
{
    public sealed partial class DropdownControl : UserControl, IStatusUpdatable, ITitleUpdatable
    {
        public DropdownControl(string json=null)
        {
            this.InitializeComponent();
            this.Loaded += DropdownControl_Loaded;
            // When called from the constructor, TitleChanged has no subscribers yet, so only the
            // title text is set.
            Apply(json);
        }

        /// <summary>
        /// Unlike the other constructor, this one never calls Apply, so TitleChanged is not raised.
        /// </summary>
        public DropdownControl():base()
        {
            this.InitializeComponent();
            this.TextTitle.Text = "SCORPIO+";
            this.Loaded += DropdownControl_Loaded;
        }

        public event EventHandler<TypedEventArgs<string>>? TitleChanged;

        private void DropdownControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The image is set only if a requester is configured and it returns a BitmapImage. A
            // dark theme requests "chevron.down.png" and any other theme requests
            // "chevron.down.dark.png".
            if (ParallaxGalleryControl.Initializer.CurrentOption.BitmapImageRequester?.Invoke(XamarinExtension.IsDarkTheme() ? "chevron.down.png" : "chevron.down.dark.png") is Microsoft.UI.Xaml.Media.Imaging.BitmapImage b) {
                this.imgc.Source = b;
            }
        }

        public void Apply(string? json)
        {
            if (json != null)
            {
                // Only the Title property of the JSON object is read.
                this.TextTitle.Text= json.FromJSONObject(new { Title = "" })?.Title;
            }
            else {
                this.TextTitle.Text = "SCORPIO+";
            }

            // This is raised on every Apply, even when the text is unchanged.
            TitleChanged?.Invoke(this, new TypedEventArgs<string>() { Value = TextTitle.Text });
        }
    }

    public sealed partial class EditProfilesPage : Page, INotifyPropertyChanged, MoviesFinder.NativeNavigable, IDismissable
    {
        #region Commands
        SimpleCommand GoBackCommand;
        #endregion
        #region Life cycles
        public Action? HideSelf { get; set; }

        public EditProfilesPage()
        {
            // If the frame cannot go back, the command does nothing. Exceptions are only written
            // out, not rethrown.
            GoBackCommand = new SimpleCommand((where) =>
            {
                try
                {
                    if (Frame.CanGoBack)
                    {
                        EventHandler<object>? onCompleted = null;
                        onCompleted = (a, b) =>
                        {
                            // The handler detaches itself first, so each Begin navigates back
                            // once, and only after the fade-out finishes.
                            fadeoutsb.Completed -= onCompleted;
                            Frame.GoBack(new Microsoft.UI.Xaml.Media.Animation.EntranceNavigationTransitionInfo());
                        };
                        fadeoutsb.Completed += onCompleted;
                        fadeoutsb.Begin();
                    }
                }
                catch (Exception exc)
                {
                    XamarinExtension.WriteMessage(exc.Message);
                    XamarinExtension.WriteMessage(exc.StackTrace);
                }
            });
            this.InitializeComponent();
            scroller.ViewChanged += Scroller_ViewChanged;

            editprofiles.Text = Extension.Translate("EditprofilesText");
        }

        
        
        private void Scroller_ViewChanged(object? sender, ScrollViewerViewChangedEventArgs e)
        {
            // Loading starts once the offset passes 70% of the scrollable height. For example,
            // with a height of 1000, an offset of 701 triggers it and 700 does not. Content that
            // cannot scroll never triggers it.
            if (sender is ScrollViewer sc && sc.ScrollableHeight>0 && sc.VerticalOffset > sc.ScrollableHeight * 0.7)
            {
                // Only the first IHasMoreItems child of rootStack is asked to load more.
                rootStack.Children.OfType<IHasMoreItems>().FirstOrDefault()?.LoadMore();
            }
        }
        #endregion
        #region Bindings


        public event PropertyChangedEventHandler? PropertyChanged;

        bool isBusy;
        public bool IsBusy
        {
            get => isBusy;
            private set => this.Set(nameof(IsBusy), ref isBusy, value);
        }

        string _currentTitle;
        public string CurrentTitle
        {
            get => _currentTitle;
            private set => this.Set(nameof(CurrentTitle), ref _currentTitle, value);
        }
        string _pageTitle;
        public string PageTitle
        {
            get => _pageTitle;
            private set => this.Set(nameof(PageTitle), ref _pageTitle, value);
        }

        /// <summary>
        /// The event is raised only when the value changes. Going from null to a value, or from a
        /// value to null, raises it; null to null does not.
        /// </summary>
        void Set<T>(string propertyName, ref T field, T value) {
            if ((field == null && value != null) || (field != null && !field.Equals(value)))
            {
                field = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
        #region NativeNavigable
        /// <summary>
        /// Setting this flag keeps later navigations to the same page instance from adding a second
        /// list.
        /// </summary>
        bool inited;
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            this.RaiseOnNavigatedTo(e.Parameter);
        }

        public void RaiseOnNavigatedTo(object? e)
        {
            if (inited)
            {
                return;
            }
            // The flag is set before checking the parameter, so a first navigation without
            // profiles leaves the page empty for good.
            inited = true;

            if (e is IEnumerable<ProfileItem> profiles)
            {
                var wrap = new WrapHListControl(2, 10 , 10,160,160);

                foreach (var i in profiles)
                {
                    wrap.Items.Add(i);
                }
                // InitLoadMore is called after all profiles are added.
                wrap.InitLoadMore();
                
                wrap.Margin = new Thickness(30, 0, 30, 0);

                this.rootStack.Children.Add(wrap);
            }
        }
        #endregion
    }
}
