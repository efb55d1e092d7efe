/*
 * A capsule-shaped menu that marks one MenuItem at a time by sliding a brick element under its
 * button. Selection starts once the list has a width, then changes on a click or through
 * GoLeft/GoRight, which wrap around Items. SelectMenuItem moves the Selected flag to the new item
 * and either animates the brick from its current TranslateX to the button's offset in controlRoot,
 * or jumps straight there. SelectionChanged is raised only from sb2's Completed handler, so
 * listeners are told after an animated move and not for the unanimated repositioning done on
 * resize.
 */
using bosxixi.Toolkit14;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media.Animation;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Windows.Foundation;
// To learn more about WinUI, the WinUI project structure,
// and more about our project templates, see: http://aka.ms/winui-project-info.



namespace ParallaxGalleryControl
{
    public sealed partial class NavigationCapsule : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Replacing the whole Items collection raises PropertyChanged("Items") through
        /// RaiseItemsChanged; adding or removing entries inside the collection does not pass
        /// through this callback.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register(
    "Items", typeof(ObservableCollection<MenuItem>), typeof(NavigationCapsule), new PropertyMetadata(null, (sender, args) =>
    {
        if (sender is NavigationCapsule capsule)
        {
            capsule.RaiseItemsChanged();
        }
    }));

        public event TypedEventHandler<NavigationCapsule, MenuItem> SelectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        public void RaiseItemsChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Items"));
        }

        public ObservableCollection<MenuItem> Items
        {
            get
            {
                return (ObservableCollection<MenuItem>)GetValue(ItemsProperty);
            }

            set
            {
                SetValue(ItemsProperty, value);
            }
        }
        /// <summary>
        /// Button that holds the selection; it stays null until InitSelection or a click selects
        /// something.
        /// </summary>
        ContentControl CurrentSelected;
        public NavigationCapsule()
        {
            InitializeComponent();
            SizeChanged += NavigationCapsule_SizeChanged;
            list.SizeChanged += List_SizeChanged;
            var brush = Initializer.CurrentOption?.BrushRequester?.Invoke("NavigationCapsuleBackground");
            if (brush != null)
            {
                border1.Background = brush;
            }
            // The handler keeps only a weak reference, so the BrushChanged subscription does not
            // keep this control alive; once the control is collected, the handler does nothing.
            var weakSelf = new WeakReference<NavigationCapsule>(this);
            Initializer.CurrentOption.BrushChanged += (key, newBrush) =>
            {
                if (key == "NavigationCapsuleBackground" && newBrush != null && weakSelf.TryGetTarget(out var self))
                {
                    self.border1.Background = newBrush;
                }
            };
            sb2.Completed += Sb2_Completed;
        }

        private void List_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.NewSize.Width > 0)
            {
                // The border is sized from the list: a 200x50 list gives a 222x40 border.
                border1.Width = e.NewSize.Width * 1.11;
                border1.Height = e.NewSize.Height * 0.8;
                InitSelection();
            }
        }

        /// <summary>
        /// Selects the first Button in the list's visual tree, with animation, but only while the
        /// list has a width and nothing is selected yet; any exception is ignored.
        /// </summary>
        private void InitSelection()
        {
            try
            {
                if (list.RenderSize.Width > 0)
                {
                    if (CurrentSelected == null)
                    {
                        var button = list.FindVisualChild<Button>();
                        if (button != null)
                        {
                            SelectMenuItem(button, true);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private void NavigationCapsule_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Button offsets can move on resize, so the brick is placed again under the current
            // selection without animation.
            if (CurrentSelected != null)
            {
                SelectMenuItem(CurrentSelected, false);
            }
            else
            {
                InitSelection();
            }
        }

        private void Capsule_Click(object sender, RoutedEventArgs e)
        {
            if (sender is ContentControl control)
            {
                SelectMenuItem(control);
            }
        }
        public void GoLeft()
        {
            if (CurrentItem is MenuItem item)
            {
                var idx = Items.IndexOf(item);
                // Moving left from index 0 gives -1, which wraps to the last index: 3 for four
                // items.
                idx--;
                if (idx == -1)
                {
                    idx = Items.Count - 1;
                }
                SelectItemAtIndex(idx);
            }
        }
        MenuItem CurrentItem
        {
            get
            {
                // With no selection yet, the first button's item stands in as the current one.
                return (CurrentSelected?.DataContext as MenuItem) ?? (list.FindVisualChild<Button>()?.DataContext as MenuItem);
            }
        }
        private void SelectItemAtIndex(int index)
        {
            var container = list.ContainerFromIndex(index);
            // ContainerFromIndex returns null for an item with no generated container, and then
            // nothing is selected.
            if (container != null)
            {
                var button = container.FindVisualChild<Button>();
                if (button != null)
                {
                    SelectMenuItem(button, true);
                }
            }
        }
        public void GoRight()
        {
            if (CurrentItem is MenuItem item)
            {
                var idx = Items.IndexOf(item);
                idx++;
                // Moving right from the last index (3 of four) gives 4, which wraps to 0.
                if (idx >= Items.Count)
                {
                    idx = 0;
                }
                SelectItemAtIndex(idx);
            }
        }
        private void SelectMenuItem(ContentControl uie, bool animation = true)
        {
            if (uie.DataContext is MenuItem item)
            {
                // The previous selection is found through the Selected flags in Items, not through
                // CurrentSelected, so the flag is cleared from whichever item still carries it.
                var current = (Items.FirstOrDefault(menuItem => menuItem.Selected));
                if (current != null)
                {
                    current.Selected = false;
                    current.Update();
                }
                CurrentSelected = uie;
                item.Selected = true;
                item.Update();
            }
            // The button's offset in controlRoot's coordinates is the brick's target X; startx and
            // endx give storyboard sb its start and end values.
            var transform = uie.TransformToVisual(controlRoot) as Microsoft.UI.Xaml.Media.MatrixTransform;
            if (animation)
            {
                startx.Value = brickTransform.TranslateX;
                endx.Value = transform.Matrix.OffsetX;
                sb.Begin();
                sb2.Begin();
            }
            else
            {
                brickTransform.TranslateX = transform.Matrix.OffsetX;
            }

            // The brick's height is the tallest button height seen so far and never shrinks.
            _maxHeight = Math.Max(uie.ActualHeight, _maxHeight);
            brick.Width = uie.ActualWidth;
            brick.Height = _maxHeight;
        }
        double _maxHeight;
        private void Sb2_Completed(object sender, object e)
        {
            // Reports whichever button is CurrentSelected when the storyboard ends.
            var item = (CurrentSelected?.DataContext as MenuItem);
            if (item != null)
            {
                SelectionChanged?.Invoke(this, item);
            }
        }
    }
}
