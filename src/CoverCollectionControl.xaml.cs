/*
 * A cover tile for one CollectionItem that sizes itself and, when tapped, opens the item's
 * playlist page. The constructor fixes CWidtch and CHeight, either as given or from the window
 * width. Set raises PropertyChanged for IsBusy and Item only when the value really changes. On a
 * tap, RateLimitor may drop it under a one-second interval. On Android, UWP or iPad the tap raises
 * ViewClicked at once, and navigation waits for the shake storyboard to finish; on other platforms
 * the control navigates straight away.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Linq;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using WinRT.Interop;
using Windows.Foundation.Collections;
using Microsoft.UI;
using System.ComponentModel;
using bosxixi.Toolkit14;
using bosxixi.ScorpioPlayer.Core.NewPlayback;

namespace WhisperUI
{
    public sealed partial class CoverCollectionControl : UserControl, INotifyPropertyChanged
    {
        private bool isBusy = false;
        public bool IsBusy
        {
            get => isBusy;
            private set => Set(nameof(IsBusy), ref isBusy, value);
        }
        /// <summary>
        /// Raises the event only when the value changes. Setting null over null raises nothing, and
        /// setting null over a non-null value raises it.
        /// </summary>
        private void Set<T>(string propertyName, ref T field, T value)
        {
            if ((field == null && value != null) ||
                (field != null && !field.Equals(value)))
            {
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        private CollectionItem _item;
        public CollectionItem Item
        {
            get => _item;
            set => Set(nameof(Item), ref _item, value);
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<TypedEventArgs<object>> ViewClicked;

        public double CHeight{ get; set; }
        public double CWidtch{ get; set; }

        ICustomEvent CustomEvent = IOC.Container.GetInstance<ICustomEvent>();

        public CoverCollectionControl(CollectionItem item, double cwidth = 126, double cheight = 161,double maxItem = 2, bool forceSize = false)
        {
            if (forceSize)
            {
                CWidtch = cwidth;
                CHeight = cheight;
            }
            else
            {
                // A width other than 126 keeps the given aspect ratio but scales the tile to the
                // window. For example, a 400 window with maxItem 2 gives 0.9*400/2 = 180, which is
                // under the 186.3 cap. With cwidth 100 and cheight 160 the ratio is 0.625, so the
                // height becomes 180/0.625 = 288.
                if (cwidth != 126)
                {
                    var ratio = cwidth / cheight;
                    CWidtch = (XamarinExtension.GetWindowWidth() * 0.9) / maxItem;
                    if(CWidtch > 186.3)
                    {
                        CWidtch = 186.3;
                    }
                    CHeight = CWidtch / ratio;
                }
                else
                {
                    CWidtch = cwidth;
                    CHeight = cheight;
                }
            }

            Item = item;

            InitializeComponent();

            // SourceImage exists only after InitializeComponent, so the forced size is applied to
            // it here.
            if (forceSize)
            {
                SourceImage.Width = CWidtch;
                SourceImage.Height = CHeight;
            }
        }

        /// <summary>
        /// Item must be non-null. Its IMDbs are joined with commas to form the group value passed
        /// to the playlist page.
        /// </summary>
        void GotoItem()
        {
            var vm = IOC.Container.GetInstance<PlaylistPageViewModel>();
            vm.PlaylistType = "Source";
            vm.CurrentPlaylist = new bosxixi.Toolkit14.IDGroup()
            {
                Key = Item.Name,
                Value = string.Join(",", Item.IMDbs),
            };
            this.GotoPage(vm, null, null);
        }
        private void PosterImage_Tapped(object sender, TappedRoutedEventArgs e)
        {
            if (!RateLimitor.CanEnter(
                    "CoverCollectionControl",
                    TimeSpan.FromSeconds(1)))   // 允许的最小间隔
            {
                return;                         // 直接丢弃本次事件
            }

            if (XamarinExtension.IsDROID || XamarinExtension.IsUWP || XamarinExtension.IsiPad)
            {
                UIElement p = SourceImageBorder;
                if (p != null)
                {
                    var transform = new CompositeTransform();
                    try
                    {
                        // Any exception while targeting the transform is swallowed, and the
                        // storyboard is still begun.
                        Storyboard.SetTarget(this.shakeSBX, transform);
                        Storyboard.SetTarget(this.shakeSBY, transform);
                        p.RenderTransform = transform;
                    }
                    catch (Exception)
                    {
                    }

                    // Removing the handler before adding it keeps at most one subscription, so one
                    // completion navigates only once.
                    shakeSB.Completed -= ShakeSB_Completed;
                    shakeSB.Completed += ShakeSB_Completed;
                    shakeSB.Begin();
                }
                // ViewClicked fires right away, before the shake finishes and before navigation.
                this.ViewClicked?.Invoke(this, new TypedEventArgs<object>()
                {
                    Value = this.Item
                });

                return;
            }
            else
            {
                GotoItem();
            }

        }

        private void ShakeSB_Completed(object sender, object e)
        {
            // The handler detaches itself, so a later completion of the same storyboard does not
            // navigate again.
            shakeSB.Completed -= ShakeSB_Completed;
            GotoItem();
        }

        public void UpdateItem(object item)
        {
            // Values that are not a CollectionItem leave Item unchanged.
            if(item is CollectionItem x)
            {
                this.Item = x;
            }
        }

        public void UpdateSize(int width,int height)
        {
            // Only a height of -1 is handled; any other height leaves the size as it is. The
            // height comes from the width, for example 200/0.625 = 320.
            if(height == -1)
            {
                var ratio = 0.625;
                this.SourceImageBorder.Width = this.CWidtch = width;
                this.SourceImageBorder.Height = this.CHeight =
                                            width / ratio;
            }
        }
    }
}
