/*
 * Builds one settings cell from a SetttingsGroup.Item, keeps the item in a CellViewModel, and
 * shows the model's value with two decimals whenever it raises ValueChanged. If a button is
 * requested and the item has a Group, the XAML root is moved into a transparent button that opens
 * that group in the enclosing SettingsUINavigationController. On load the text colour can come
 * from an underscore-separated code. A tap on a NativeHandler item marked as a fake button runs
 * the configured executor, then either closes the pane or opens the page it returns.
 */
using bosxixi.Toolkit14;
using System;
using System.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;

namespace ParallaxGalleryControl
{
    public sealed partial class DefaultCellControl : global::Microsoft.UI.Xaml.Controls.UserControl, global::System.ComponentModel.INotifyPropertyChanged, ICellUserControl
    {
        /// <summary>
        /// Holds the item for the whole control. CellItem and both event handlers read it back from
        /// here.
        /// </summary>
        public CellViewModel VM;
        public bosxixi.Toolkit14.SetttingsGroup.Item CellItem { get { return VM._item; } }
        public DefaultCellControl(bosxixi.Toolkit14.SetttingsGroup.Item item, bool useButton)
        {
            VM = new CellViewModel();
            VM._item = item;

            this.InitializeComponent();

            if(useButton)
            {
                // Items without a Group keep their plain content, because the button would have
                // nowhere to navigate.
                if (item.Group != null)
                {
                    var lcontent = root;
                    // The root element can have only one parent. Content is cleared first so the
                    // root can become the button's content.
                    this.Content = null;
                    var lbutton = new Button()
                    {
                        Content = lcontent,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        HorizontalContentAlignment = HorizontalAlignment.Stretch,
                        Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent),
                        BorderThickness = new Thickness(0),
                    };
                    lbutton.Click += (a, b) =>
                    {
                        var vc = UIHelper.FindParent<SettingsUINavigationController>(this);
                        if (vc != null)
                        {
                            vc.NavToGroup(item.Group);
                        }
                    };
                    this.Content = lbutton;
                }
            }


            // This runs after any button wrapping, so the hook receives the cell with its final
            // Content.
            Initializer.CurrentOption.UIElementPassthrough?.Invoke("UserControlCell", this, new SetttingsGroupEventArgs() { UISource = this, SelectedItem=item });

            this.Loaded += DefaultCellControl_Loaded;
            this.VM.ValueChanged += (a,b) => 
            {
                // Formats to two decimals, so 3.14159 shows as "3.14".
                this.textvalue.Text = b.ToString("0.00");
            };
        }

        private async void DefaultCellControl_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            var ui = VM._item;
            if(ui.Type=="NativeHandler")
            {
                // The comparison is a case-sensitive string match, so "true" does not enable this
                // path.
                if(ui.Extension?.iOS?.FakeButton=="True")
                {
                    // The tap is marked handled before the await, so it stops routing while the
                    // executor runs.
                    e.Handled = true;
                    var action = Initializer.CurrentOption.NativeHandlerExecutor?.Invoke(ui.DefaultValue,new SetttingsGroupEventArgs()
                    {
                        UISource = this,
                        Group = SettingsViewController.EditGroup,
                        SelectedItem = ui,
                        RuntimeSettings = SettingsViewController.EditGroup?.RuntimeSettings,
                        Indicator = ((IHasLoading)UIHelper.FindParent<SettingsUINavigationController>(this))?.GetIndicator,
                    });
                    if (action != null)
                    {
                        var actres = await action;
                        // Dismissal takes precedence. A result that both dismisses and carries
                        // NewPage only closes the pane.
                        if (actres != null && actres.DismissViewController)
                        {
                            // Closing goes back through the same executor as a synthetic
                            // NativeHandler item. The navigation controller is the source instead
                            // of this cell.
                            Initializer.CurrentOption.NativeHandlerExecutor?.Invoke("ClosePane", new SetttingsGroupEventArgs()
                            {
                                UISource = this.FindParent<SettingsUINavigationController>(),
                                SelectedItem = new SetttingsGroup.Item()
                                {
                                    Type = "NativeHandler",
                                    DefaultValue = "ClosePane"
                                }
                            });
                        }
                        else if (actres?.NewPage != null)
                        {
                            var vc = UIHelper.FindParent<SettingsUINavigationController>(this);
                            if (vc != null)
                            {
                                vc.NavToGroup(actres.NewPage);
                            }
                        }
                    }
                }
            }
        }

        private void DefaultCellControl_Loaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            var item = VM._item;
            if (item != null)
            {

                if(item.Extension?.iOS?.TextColor is string colorCode&& colorCode.IsNotEmptyItems())
                {
                   // Parts are read as red, green, blue and alpha fractions. "1_0.5_0_1" gives
                   // A=255, R=255, G=127 (127.5 truncated by the byte cast) and B=0.
                   var result=colorCode.Split('_');
                    // A code with fewer than four parts leaves the default foreground unchanged.
                    if(result!=null && result.Length > 3) 
                    {
                        this.text.Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb((byte)(double.Parse(result[3]) * 255), (byte)(double.Parse(result[0]) * 255), (byte)(double.Parse(result[1]) * 255), (byte)(double.Parse(result[2]) * 255)));
                    }
                }
        }
        }

        /// <summary>
        /// Declared to satisfy INotifyPropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
