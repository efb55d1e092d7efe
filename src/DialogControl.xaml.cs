/*
 * Provides a control that lists labelled actions and registers a device by its code and name.
 * Registration runs through ContentDialog_PrimaryButtonClick, either from the dialog's primary
 * button or from SecondCommand. It first checks that values exist under the upper-cased code, then
 * stores the device name under the device key. On success it runs FirstCommand, which invokes
 * RemoveCallBack. Failures set Error instead, and setting DeviceName or DeviceCode clears it.
 */
using CommunityToolkit.WinUI.Animations;
using System.Collections.ObjectModel;
using System.ComponentModel;

using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Navigation;
namespace WhisperUI
{
    public sealed partial class DialogControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Filled by AddAction, one entry per call; duplicates are kept.
        /// </summary>
        public ObservableCollection<MoviesFinder.SelectionItem> Items { get; set; } = new ObservableCollection<MoviesFinder.SelectionItem>();
        SimpleCommand FirstCommand;
        SimpleCommand SecondCommand;
        /// <summary>
        /// Needs to be assigned before a registration succeeds; if it is null, Invoke throws and
        /// FirstCommand passes the exception to TrackError.
        /// </summary>
        public Action RemoveCallBack;



        public DialogControl()
        {
            FirstCommand = new SimpleCommand(a => {
                try
                {
                    RemoveCallBack.Invoke();
                }
                catch (Exception ex)
                {
                    ex.TrackError();
                }
            });
            // Runs the same registration path as the primary button, but with null sender and
            // args, so the args.Cancel lines are skipped.
            SecondCommand = new SimpleCommand(async a =>
            {
                try
                {
                    ContentDialog_PrimaryButtonClick(null, null);
                }
                catch (Exception ex)
                {
                    ex.TrackError();
                }
            });
            this.InitializeComponent();
            this.Loaded += Page_Loaded;
            this.Unloaded += BlurSheetControl_Unloaded;
        }
        private void BlurSheetControl_Unloaded(object sender, RoutedEventArgs e)
        {
            var theme = AppGlobalSettings.SMF_MovieDetailPage_FrameBlur;
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing limits this handler to the first load, even if the control is loaded
            // again.
            this.Loaded -= Page_Loaded;
            var theme = AppGlobalSettings.SMF_MovieDetailPage_FrameBlur;
        }


        public event PropertyChangedEventHandler PropertyChanged;
        public bool NeedDispather => !this.DispatcherQueue.HasThreadAccess;

        /// <summary>
        /// The label is computed once, at the time of adding. The stored Action ignores its object
        /// argument and calls action with the captured item, keeping its type T.
        /// </summary>
        public void AddAction<T>(T item, Action<T> action, Func<T, string> labelFunc) where T : class
        {
            Items.Add(new MoviesFinder.SelectionItem
            {
                DisplayName = labelFunc.Invoke(item),
                Payload = item,
                Action = (object o) =>
                {
                    action.Invoke(item);
                }
            });
        }

        public void GenericRaisePropertyChanged(string propertyName)
        {
            // Off the UI thread, the event is queued through IOC.RunAtUI and the method returns;
            // otherwise it is raised directly.
            if (NeedDispather)
            {
                IOC.RunAtUI(() =>
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                });
                return;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        private void TheContentDialog_Loaded(object sender, RoutedEventArgs e)
        {
            XamarinExtension.AddBlurToGrid(root, nameof(DialogControl), this.RequestedTheme.ToString());
        }

        private async void ContentDialog_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            try
            {
                var settings = IOC.Container.GetInstance<bosxixi.Toolkit14.IAppSettings>();
                // Upper-casing makes both keys the same for any letter case, e.g. "ab12" and
                // "AB12" both become "AB12".
                var theDeviceCode = DeviceCode?.ToUpper();
                // No values under the code's key means the code is rejected before anything is
                // written.
                if ((await GlobalApp.Finder.GetValuesAsync($"SMF_Devices_{theDeviceCode}", false)).IsEmptyItems())
                {
                    Error = "InvalidDeviceCode".Translate();
                    // Cancelling keeps the dialog open so the Error message stays visible.
                    if (args != null) args.Cancel = true;
                }
                else
                {
                    // The code is passed to IfEmptyUse alongside DeviceName as the alternative
                    // value.
                    var device = await GlobalApp.Finder.SetValueAsync(GlobalApp.Finder.DevicesKeyFull(theDeviceCode), (DeviceName).IfEmptyUse(theDeviceCode));
                    // A false result from SetValueAsync counts as a failed write.
                    if (!device)
                    {
                        Error = "Error_Title".Translate();
                        if (args != null) args.Cancel = true;
                    }
                    else
                    {
                        var values = await GlobalApp.Finder.GetValuesAsync(GlobalApp.Finder.DevicesKey, false);


                        // Only reached after both the lookup and the write succeed.
                        FirstCommand.Execute(null);
                    }
                }
            }
            catch (Exception ex)
            {
                ex.TrackError();

            }
        }
        private void ContentDialog_SecondaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
        }


        string _name;
        public string DeviceName
        {
            get { return _name; }
            // Clearing Error whenever the input changes removes a message left from an earlier
            // attempt.
            private set { Set(nameof(DeviceName), ref _name, value); this.Error = string.Empty; }
        }
        string _error;
        public string Error
        {
            get { return _error; }
            private set { Set(nameof(Error), ref _error, value); }
        }
        string _deviceCode;
        public string DeviceCode
        {
            get { return _deviceCode; }
            private set { Set(nameof(DeviceCode), ref _deviceCode, value); this.Error = string.Empty; }
        }
        /// <summary>
        /// Raises PropertyChanged only on a real change: null to "a" raises, "a" to "a" does not,
        /// and "a" to null raises because "a".Equals(null) is false. Unlike
        /// GenericRaisePropertyChanged, it raises on the calling thread.
        /// </summary>
        void Set<T>(string propertyName, ref T field, T value)
        {
            if (field == null && value != null || field != null && !field.Equals(value))
            {
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private async void HyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            await XamarinExtension.TryOpenAsync(ForwarderEX.GetLink("scorpio-player-connect-device", "", "HowToConnectDevice"));
        }
    }




}
