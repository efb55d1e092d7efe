/*
 * Shows a multi-select list for one settings item and restores its saved selection. The
 * constructor wraps the item in a view model, builds the UI, and passes the list and the control
 * to an optional passthrough hook. On first load, it waits one second on the UI thread. It then
 * reads the stored comma-separated value and selects the list entries whose keys match. Extension
 * helpers walk the visual tree up to an ancestor of a given type, or down breadth first.
 */
using bosxixi.Toolkit14;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using WhisperUI;
using Windows.Devices.Input;


namespace ParallaxGalleryControl
{ 
    public sealed partial class MultiValueEXTSelectorControl : UserControl, INotifyPropertyChanged, ICellUserControl
    {
        public CellViewModel VM;
        public bosxixi.Toolkit14.SetttingsGroup.Item CellItem => VM._item;

        public MultiValueEXTSelectorControl(bosxixi.Toolkit14.SetttingsGroup.Item item)
        {
            VM = new CellViewModel
            {
                _item = item
            };
            this.InitializeComponent();
            // Runs after InitializeComponent, because combo only exists from then on; with no hook
            // set, the null-conditional calls do nothing.
            Initializer.CurrentOption.UIElementPassthrough?.Invoke("MultiValueCellControl_ListView", combo, new SetttingsGroupEventArgs { UISource = this, SelectedItem = item });
            Initializer.CurrentOption.UIElementPassthrough?.Invoke("UserControlCell", this, new SetttingsGroupEventArgs { UISource = this, SelectedItem = item });
            Loaded += Control_Loaded;
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        void Control_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing keeps a later Loaded from scheduling the restore again.
            this.Loaded -= Control_Loaded;
            IOC.RunAtUI(async () =>
            {
                await Task.Delay(1000);
                GetIndex(VM._item);
            });
        }
        public List<bosxixi.Toolkit14.SetttingsGroup.Item> CurrentSelectedItems
        {
            get
            {
                var list = combo.SelectedItems;
                // Entries that are not settings items are dropped; a null SelectedItems gives
                // null, not an empty list.
                return list?.OfType<bosxixi.Toolkit14.SetttingsGroup.Item>().ToList();
            }
        }
        void GetIndex(bosxixi.Toolkit14.SetttingsGroup.Item settingsGroupItem_Me)
        {
            // Items of any other type leave the current selection untouched.
            if (settingsGroupItem_Me.Type == "MultiValueEXT")
            {
                var effectivePolicy = Initializer.CurrentOption.DefaultSettingsAccessor;
                if (effectivePolicy != null)
                {
                    var objectToReturn = effectivePolicy.GetValue(settingsGroupItem_Me.Key, settingsGroupItem_Me.DefaultValue);
                    // Clearing first makes the selection mirror the stored value exactly.
                    combo.SelectedItems.Clear();
                    // A stored "a,b" selects the entries keyed "a" and "b". Split does not trim,
                    // so " b" matches nothing. Keys with no entry, or an ItemsSource that is not a
                    // List, are skipped.
                    foreach (var _i in objectToReturn.Split(","))
                    {
                        var _match = (combo.ItemsSource as List<bosxixi.Toolkit14.SetttingsGroup.Item>)?.FirstOrDefault(c => c.Key == _i);
                        if (_match != null)
                            combo.SelectedItems.Add(_match);
                    }
                }
            }
        }
    }
    public static class ViewHelper
    {
       /// <summary>
       /// Starts at the parent, so the child itself is never returned; reaching the root without a
       /// match gives null.
       /// </summary>
       public static T FindParent<T>(this DependencyObject child) where T : class
        {
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);
            if (parentObject == null)
#pragma warning disable CS8603 // Possible null reference return.
                return default(T);
#pragma warning restore CS8603 // Possible null reference return.
            if (parentObject is T parent)
                return parent;
            else
                return FindParent<T>(parentObject);
        }
        /// <summary>
        /// Lazily yields every descendant level by level; the start node comes first only when
        /// includeSelf is true.
        /// </summary>
        public static IEnumerable<DependencyObject> ChildrenBreadthFirst(this DependencyObject obj, Boolean includeSelf = false)
        {
            if (includeSelf)
                yield return obj;
            Queue<DependencyObject> queue = new Queue<DependencyObject>();
            queue.Enqueue(obj);
            while (queue.Count > 0)
            {
                obj = queue.Dequeue();
                var count = VisualTreeHelper.GetChildrenCount(obj);
                for (var i = 0; i < count; i++)
                {
                    var child = VisualTreeHelper.GetChild(obj, i);
                    yield return child;
                    queue.Enqueue(child);
                }
            }
        }
    }
}
