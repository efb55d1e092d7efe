using SimpleInjector;

namespace WhisperUI;

/// <summary>
/// The program's container. Interfaces map to the program's implementations here; a concrete
/// type is made on first use, once for the whole program when it is marked [Singleton].
/// </summary>
public static class IOC
{
    public static SimpleInjector.Container Container { get; } = CreateContainer();

    static SimpleInjector.Container CreateContainer()
    {
        var container = new SimpleInjector.Container();
        container.Options.ResolveUnregisteredConcreteTypes = true;
        container.Options.EnableAutoVerification = false;
        container.Options.SuppressLifestyleMismatchVerification = true;
        container.ResolveUnregisteredType += (_, e) =>
        {
            var type = e.UnregisteredServiceType;
            if (!type.IsAbstract && type.IsDefined(typeof(SingletonAttribute), false))
                e.Register(Lifestyle.Singleton.CreateRegistration(type, container));
        };
        container.RegisterSingleton(() => new SettingsAccessor());
        container.RegisterSingleton<ICustomEvent, CustomEvent>();
        container.RegisterSingleton<IDispatcherAccessor, DispatcherAccessor>();
        container.RegisterSingleton<ThemeColorViewModel>();
        container.Register<Services.IChatbotService, Services.ChatbotService>();
        container.RegisterSingleton<INavigation, NavigationService>();
        container.RegisterSingleton<Services.IAIPhotoOpsService, Services.AIPhotoOpsService>();
        container.RegisterSingleton<IMediaPlayerInstance, MediaPlayerInstance>();
        container.RegisterSingleton<IWindowAccessor, WindowAccessor>();
        container.RegisterSingleton<HttpStartServers.LlamaCppHttpStartServer>();
        container.RegisterSingleton<HttpStartServers.LlamaChatHttpStartServer>();
        container.Register<Services.IAIDesktopOrganizerService, Services.AIDesktopOrganizerService>();
        container.Register<Services.IOCRService, Services.AIOCRService>();
        container.Register<Services.IAISQLQueryBuilderService, Services.AISQLQueryBuilderService>();
        container.Register<Services.IAIAskTubeService, Services.AIAskTubeService>();
        container.RegisterSingleton<IUnkownFunctions, UnkownFunctions>();
        container.RegisterSingleton<IAppSettings, AppSettings>();
        container.RegisterSingleton<IWebView2Hub, WebView2Hub>();
        container.RegisterSingleton<global::Apps.ChatGPT.Services.IRecordClient, global::Apps.ChatGPT.Services.MicrophoneRecordClient>();
        container.RegisterSingleton<IDownloadManager, Aria2DownloadManager>();
        container.RegisterSingleton<HttpStartServers.DownloaderHttpStartServer>();
        // The app's own server: aria2 for the downloader, llama.cpp's server for the coding agent and
        // the translator, the chat server for the chat pages.
        container.Register<IHttpStartServer>(() =>
            AppGlobalSettings.IsDownloaderApp ? container.GetInstance<HttpStartServers.DownloaderHttpStartServer>()
            : AppGlobalSettings.IsIxrevikCodeApp || AppGlobalSettings.IsAIBulkFileRenamerApp || AppGlobalSettings.IsAIQuickTranslatorApp
                ? container.GetInstance<HttpStartServers.LlamaCppHttpStartServer>()
                : container.GetInstance<HttpStartServers.LlamaChatHttpStartServer>());
        container.Register<global::Apps.ChatGPT.Services.IListenClient, global::Apps.ChatGPT.Services.LocalWhisperListenClient>();
        container.RegisterSingleton<IDeviceInfoProvider, DeviceInfoProvider>();
        return container;
    }

    static readonly object noUiLock = new();

    /// <summary>
    /// Runs the action on the UI thread: at once when already there; when no UI runs, at once but
    /// one action at a time, as the UI thread would.
    /// </summary>
    public static void RunAtUI(Action action)
    {
        var dispatcher = Container.GetInstance<IDispatcherAccessor>().Dispatcher;
        if (dispatcher == null) lock (noUiLock) action();
        else if (dispatcher.HasThreadAccess) action();
        else dispatcher.TryEnqueue(() => action());
    }
}
