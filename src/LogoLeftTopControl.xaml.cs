/*
 * A header control whose back command clears the runtime app-choice flags and asks the main window
 * to show the app selection page. Each new control adds itself to a static list of weak
 * references. The first constructor to run attaches one shared handler to
 * MainWindow.NavigateRootChanged. While the upscaler app is forced, that handler hides every live
 * control's back button on the selection page and shows it on any other page.
 */
using bosxixi.Toolkit14;
using Humanizer;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace WhisperUI
{
    public sealed partial class LogoLeftTopControl : UserControl
    {
        public SimpleCommand BackCommand;
        /// <summary>
        /// Weak references let controls be collected while the single static handler still reaches
        /// the live ones; dead entries are pruned on each construction.
        /// </summary>
        private static readonly List<WeakReference<LogoLeftTopControl>> instances = new List<WeakReference<LogoLeftTopControl>>();
        /// <summary>
        /// Makes sure the shared handler is attached only once per process, however many controls
        /// are created.
        /// </summary>
        private static bool navigateRootSubscribed;

        public LogoLeftTopControl()
        {
            this.InitializeComponent();
            if (AppGlobalSettings.IsSkiaMacOSApp)
            {
                appNameText.Margin = new Thickness(0, 0, 0, 0);
            }
            this.BackCommand = new SimpleCommand((_) =>
            {
                AppGlobalSettings.RuntimeIsAIPhotoVideoUpscalerApp = null;
                AppGlobalSettings.RuntimeIsMegaZoomApp = null;
                // If the main window has not set the callback, the flags are still cleared but no
                // navigation happens.
                MainWindow.NavigateRootCallback?.Invoke(typeof(AppSelectionPage));
            });
            instances.RemoveAll(w => !w.TryGetTarget(out _));
            instances.Add(new WeakReference<LogoLeftTopControl>(this));
            if (navigateRootSubscribed)
            {
                return;
            }
            navigateRootSubscribed = true;
            MainWindow.NavigateRootChanged += (a, b) =>
            {
                if (AppGlobalSettings.IsAIPhotoVideoUpscalerAppForced)
                {
                    // Walks a snapshot of the list and skips entries whose control has already
                    // been collected.
                    foreach (var w in instances.ToArray())
                    {
                        if (!w.TryGetTarget(out var control))
                        {
                            continue;
                        }
                        // The sender is the page navigated to; on the selection page the back
                        // command would lead to the same page, so the button is collapsed.
                        if (a is AppSelectionPage)
                        {
                            control.backbutton.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            control.backbutton.Visibility = Visibility.Visible;
                        }
                    }
                }
            };
        }
    }
}
