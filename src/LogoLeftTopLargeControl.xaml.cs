/*
 * A larger header control with the same back command, which clears the runtime app-choice flags
 * and navigates to the app selection page. Each instance attaches its own handler to
 * MainWindow.NavigateRootChanged. While the upscaler app is forced, that handler collapses the
 * back button on the selection page and shows it on any other page.
 */
using bosxixi.Toolkit14;
using Humanizer;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace WhisperUI
{
    public sealed partial class LogoLeftTopLargeControl : UserControl
    {
        public SimpleCommand BackCommand;

        public LogoLeftTopLargeControl()
        {
            this.InitializeComponent();
            this.BackCommand = new SimpleCommand((_) =>
            {
                AppGlobalSettings.RuntimeIsAIPhotoVideoUpscalerApp = null;
                AppGlobalSettings.RuntimeIsMegaZoomApp = null;
                MainWindow.NavigateRootCallback?.Invoke(typeof(AppSelectionPage));
            });
            // The handler holds only a weak reference, so the static event does not by itself keep
            // this control alive; once the control is collected, the handler does nothing.
            var weakSelf = new WeakReference<LogoLeftTopLargeControl>(this);
            MainWindow.NavigateRootChanged += (a, b) =>
            {
                if (AppGlobalSettings.IsAIPhotoVideoUpscalerAppForced && weakSelf.TryGetTarget(out var self))
                {
                    if (a is AppSelectionPage)
                    {
                        self.backbutton.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        self.backbutton.Visibility = Visibility.Visible;
                    }
                }
            };
        }
    }
}
