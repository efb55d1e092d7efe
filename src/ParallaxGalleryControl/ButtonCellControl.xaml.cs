/*
 * Shows a settings entry as a button inside a settings page, tints it from the entry's colour text
 * once it is loaded, and runs the entry's handler when it is clicked. Setup hooks from
 * Initializer.CurrentOption get the control at construction and the inner button at Loaded. A
 * click awaits the handler's result. That result can close the pane or open a new group page, and
 * it can also trigger a second handler.
 */
using bosxixi.Toolkit14;

using static bosxixi.Toolkit14.SetttingsGroup;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace ParallaxGalleryControl
{
    public sealed partial class ButtonCellControl : UserControl, ICellUserControl
    {
        public ButtonCellControl(Item item)
        {

            this.InitializeComponent();
            _item = item;
            // Hands the whole cell to the optional passthrough hook under the "UserControlCell"
            // key while the item is already attached.
            Initializer.CurrentOption.UIElementPassthrough?.Invoke("UserControlCell", this, new SetttingsGroupEventArgs() { UISource = this, SelectedItem = _item });
            this.Loaded += ButtonCellControl_Loaded;
        }
        private readonly Item _item;
        public Item CellItem => _item;
        private void ButtonCellControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The button is passed under its own key here, after loading, rather than in the
            // constructor.
            Initializer.CurrentOption.UIElementPassthrough?.Invoke("ButtonCellControl_Button", text, new SetttingsGroupEventArgs() { UISource = this, SelectedItem = _item });
            var item = _item;
            if (item is not null)
            {
                if (item.Extension?.iOS?.TextColor is string color && color.IsNotEmptyItems())
                {
                    // The colour text is read as four underscore-separated fractions in the order
                    // red, green, blue, alpha, each scaled by 255 and truncated.
                    if (color.Split('_') is string[] clrs and { Length: >= 4 })
                    {
                        byte b = (byte)(double.Parse(clrs[2]) * 255);
                        // A blue part of 1.0 keeps the button's default background.
                        if (b == 255) return;
                        byte r = (byte)(double.Parse(clrs[0]) * 255);
                        // A red part of 1.0 uses a fixed brush. Otherwise "0.5_0.2_0.1_1" gives
                        // ARGB(255,127,51,25).
                        if (r == 255) text.Background = new SolidColorBrush(Windows.UI.Color.FromArgb(200, 134, 27, 45));
                        else text.Background = new SolidColorBrush(Windows.UI.Color.FromArgb((byte)(double.Parse(clrs[3]) * 255), r, (byte)(double.Parse(clrs[1]) * 255), b));
                    }
                }
            }
        }

        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            // The handler is looked up by the item's DefaultValue. Only a Task of
            // NativeHandlerInvokeResult is awaited, and any other return value ends the click.
            if (Initializer.CurrentOption.NativeHandlerExecutor?.Invoke(_item.DefaultValue, new SetttingsGroupEventArgs()
            {
                UISource = this,
                Group = SettingsViewController.EditGroup,
                SelectedItem = _item,
                RuntimeSettings = SettingsViewController.EditGroup?.RuntimeSettings,
                Indicator = UIHelper.FindParent<SettingsUINavigationController>(this)?.GetIndicator
            }) is Task<NativeHandlerInvokeResult> task)
            {
                if (await task is NativeHandlerInvokeResult invokeResult)
                {
                    // Dismissal takes priority, so NewPage is ignored when DismissViewController
                    // is set.
                    if (invokeResult.DismissViewController)
                    {
                        var navcontroller = UIHelper.FindParent<SettingsUINavigationController>(this);
                        // The pane is closed by running the built-in "ClosePane" handler, with the
                        // enclosing navigation controller as its source.
                        Initializer.CurrentOption.NativeHandlerExecutor?.Invoke("ClosePane", new SetttingsGroupEventArgs()
                        {
                            UISource = navcontroller,
                            SelectedItem = new Item() { Type = "NativeHandler", DefaultValue = "ClosePane" }
                        });
                    }
                    else
                    {
                        if (invokeResult.NewPage is not null)
                        {
                            var navcontroller = bosxixi.Toolkit14.UIHelper.FindParent<SettingsUINavigationController>(this);
                            if (navcontroller is not null) navcontroller.NavToGroup(invokeResult.NewPage);
                        }
                    }
                    // This check runs after dismissal or navigation, so a follow-up NativeHandler
                    // item still runs its DefaultValue either way.
                    if (invokeResult.Item is Item item and { Type: "NativeHandler" })
                    {
                        SettingsUINavigationController nav = UIHelper.FindParent<SettingsUINavigationController>(this);
                        Initializer.CurrentOption.NativeHandlerExecutor?.Invoke(item.DefaultValue, new SetttingsGroupEventArgs()
                        {
                            UISource = nav,
                            SelectedItem = new Item() { Type = "NativeHandler", DefaultValue = item.DefaultValue }
                        });
                    }
                }
            }
        }
    }
}
