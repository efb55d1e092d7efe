/*
 * Resolves a view model from the container, gives it this page's dispatcher queue, starts its
 * asynchronous load when the page loads and shuts it down when the page unloads, logging each
 * step.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Threading.Tasks;

namespace WhisperUI;

public sealed partial class AIQuickTranslatorPage : Page
{
    /// <summary>
    /// Resolved once per page instance during field initialization, so it exists before the
    /// constructor body runs.
    /// </summary>
    public AIQuickTranslatorViewModel VM = IOC.Container.GetInstance<AIQuickTranslatorViewModel>();

    public AIQuickTranslatorPage()
    {
        this.InitializeComponent();

        // ★ 診断ログ（デバッグコンソール + ファイル両方に出力）
        string debugWriteErr = "";
        try
        {
            string cachePath = Windows.Storage.ApplicationData.Current.LocalCacheFolder.Path;
            // WriteAllText replaces any earlier engine-init.log, so the file only holds the latest
            // constructor start.
            System.IO.File.WriteAllText(
                System.IO.Path.Combine(cachePath, "engine-init.log"),
                $"[{DateTime.Now}] Page constructor start\r\n");
            SxEngineViewModel.EngineLog($"[PAGE] Write to LocalCache OK, path={cachePath}");
        }
        catch (Exception ex)
        {
            // The error is kept only for the log line below, so the constructor carries on after a
            // failed write.
            debugWriteErr = ex.ToString();
        }

        SxEngineViewModel.EngineLog($"[PAGE] AIQuickTranslatorPage constructor start. WriteError=" + (debugWriteErr.Length > 0 ? debugWriteErr : "none"));
        SxEngineViewModel.EngineLog($"[PAGE] VM is " + (VM != null ? "OK" : "NULL"));
        VM.SetDispatcherQueue(DispatcherQueue);
        SxEngineViewModel.EngineLog($"[PAGE] DispatcherQueue set");

        // Loaded: LoadAsync で初期化
        Loaded += async (s, e) =>
        {
            SxEngineViewModel.EngineLog($"[PAGE] Loaded event fired — calling LoadAsync");
            // LoadAsync is not awaited; the continuation runs on the thread pool and only logs the
            // result or the inner exception's message.
            _ = VM.LoadAsync().ContinueWith(t =>
            {
                if (t.IsFaulted)
                    SxEngineViewModel.EngineLog($"[PAGE] LoadAsync FAILED: " + t.Exception?.InnerException?.Message);
                else
                    SxEngineViewModel.EngineLog($"[PAGE] LoadAsync completed OK");
            }, TaskScheduler.Default);
        };

        // Unloaded: Shutdown を呼ぶ
        Unloaded += (s, e) =>
        {
            SxEngineViewModel.EngineLog($"[PAGE] Unloaded — calling Shutdown");
            // The view model is not re-created here, so a later reload calls LoadAsync on the same
            // instance.
            VM.Shutdown();
        };
    }
}
