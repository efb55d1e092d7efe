using System;
using Windows.Graphics;
using Windows.System;
using WhisperUI.Apps.WhisperUI;
using WhisperUI.Apps.ChatGPT;

using ComputeSharp;
using ComputeSharp.WinUI;
using ComputeSharp.SwapChain.Extensions;
using ComputeSharp.SwapChain.Shaders;

using Newtonsoft.Json;

using WinUIEx;

using WinUIEx.Messaging;

using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Animation;
using bosxixi.Toolkit14;
using Microsoft.UI.Xaml.Media;
using SCORPIOXINC.Toolkit.Std;
using WhisperUI.HttpStartServers;

#if !CROSS
using Windows.ApplicationModel.Core;
using WinRT.Interop;
#endif

namespace WhisperUI;

public sealed partial class MainWindow : Window
{
    public SimpleCommand ShowHideWindowCommand;
    public SimpleCommand ExitApplicationCommand;

    public MainWindow()
    {
        InitCommands();
        this.InitializeComponent();
        ExtendsContentIntoTitleBar = true;
        SetTitleBar(MyTitleBar);
        VisibilityChanged += MainWindow_VisibilityChanged;
        GlobalApp.Window = this;
        Title = AppInfo.PackageDisplayName;
        NavigateToRootPage();
        if(!AppGlobalSettings.AdaptiveTheme)
        {
            if(AppGlobalSettings.UseDarkTheme)
            {
                AppWindowTitleBar _windowTitlebar = GetAppWindowForCurrentWindow().TitleBar;
                _windowTitlebar.BackgroundColor = Colors.Transparent;
                _windowTitlebar.InactiveBackgroundColor = Colors.Transparent;
                _windowTitlebar.ButtonBackgroundColor = Colors.Transparent;
                _windowTitlebar.ButtonInactiveBackgroundColor = Colors.Transparent;
                _windowTitlebar.ButtonInactiveForegroundColor = Colors.White;
                _windowTitlebar.ButtonForegroundColor = Colors.White;
            }
            if(AppGlobalSettings.UseLightTheme)
            {
                AppWindowTitleBar _windowTitlebar = GetAppWindowForCurrentWindow().TitleBar;
                _windowTitlebar.ButtonInactiveForegroundColor = Colors.Black;
                _windowTitlebar.ButtonForegroundColor = Colors.Black;

            }
        }
        IOC.Container.GetInstance<IDispatcherAccessor>().Dispatcher = DispatcherQueue;
        WindowManager.Get(this).PositionChanged += Wm_PositionChanged;
        Closed += MainWindow_Closed;
        GetAppWindowForCurrentWindow().Closing += AppWindow_Closing;
    }

    private void AppWindow_Closing(Microsoft.UI.Windowing.AppWindow sender, Microsoft.UI.Windowing.AppWindowClosingEventArgs args)
    {
        CloseHttpServers();
    }

    private void MainWindow_Closed(object sender, WindowEventArgs args)
    {
        CloseHttpServers();
    }
    private static void CloseHttpServers()
    {
        IOC.Container.GetInstance<IHttpStartServer>().Dispose();
        XChatGPTHttpStartServerMini.Instance?.Dispose();
        HotKeyHttpStartServerMini.Instance?.Dispose();
        StreamWhisperHttpStartServerMini.Instance?.Dispose();
    }

    private void InitCommands()
    {
        ShowHideWindowCommand = new SimpleCommand(async _ =>
        {
            if (App.MainWindow is { } appWindow)
            {
                if (AppGlobalSettings.IsInstantMicToTextApp
                    || AppGlobalSettings.IsWhisperUIApp)
                {
                    if (!(_immerseWindow?.Visible == true))
                    {
                        if (_immerseWindow is null || _immerseWindow.IsClosed)
                        {
                            _immerseWindow = new()
                            {
                                Title = string.Empty,
                            };
                            _immerseWindow.RequestRestore += (a, b) =>
                            {
                                ShowHideWindowCommand?.Execute(null);
                            };
                            Closed += (s, a) =>
                            {
                                _immerseWindow.Close();
                            };
                            if (ImmerseWindow.LastPosition == (0, 0))
                            {
                                PointInt32 _poss = AppWindow.Position;
                                ImmerseWindow.LastPosition = (_poss.X + AppWindow.Size.Width - 136, _poss.Y);
                            }
                        }
                        _immerseWindow.Activate();
                        _immerseWindow.AppWindow.Show();
                        _immerseWindow.RestorePosition();
                    }
                    else
                    {
                        _immerseWindow?.AppWindow?.Hide();
                    }
                }
                else
                {
                    appWindow.AppWindow.Hide();
                    if (appWindow.Visible)
                    {
                        if (AppGlobalSettings.UseFloatWindow)
                        {
                            if (_floatWindow is null || _floatWindow.IsClosed)
                            {
                                _floatWindow = new()
                                {
                                    Title = string.Empty,
                                };
                                _floatWindow.RequestRestore += (a, b) =>
                                {
                                    ShowHideWindowCommand?.Execute(null);
                                };
                                Closed += (s, a) =>
                                {
                                    _floatWindow.Close();
                                };
                                if (FloatWindow.LastPosition == (0, 0))
                                {
                                    PointInt32 _poss = AppWindow.Position;
                                    FloatWindow.LastPosition = (_poss.X + AppWindow.Size.Width - 136, _poss.Y);
                                }
                            }
                            _floatWindow.Activate();
                            _floatWindow.AppWindow.Show();
                            _floatWindow.RestorePosition();
                        }
                    }
                    else
                    {
                        if (AppGlobalSettings.UseFloatWindow)
                        {
                            _floatWindow?.AppWindow?.Hide();
                        }
                        appWindow.AppWindow.Show();
                    }
                }
            }
        });
        ExitApplicationCommand = new SimpleCommand(async _ =>
        {
            App.HandleClosedEvents = false;
            App.MainWindow?.Close();
        });
    }

    private void Wm_PositionChanged(object sender, PointInt32 e)
    {
        if (_floatWindow == null)
        {
          FloatWindow.LastPosition = (e.X + AppWindow.Size.Width - 136, e.Y);
        }
    }

    private Microsoft.UI.Windowing.AppWindow GetAppWindowForCurrentWindow()
    {
        return AppWindow;
    }

    private ImmerseWindow _immerseWindow = null!;
    private FloatWindow _floatWindow = null!;
    AnimatedComputeShaderPanel? panel = null;
    private void MainWindow_VisibilityChanged(object sender, WindowVisibilityChangedEventArgs args)
    {
        if (AppGlobalSettings.InstalledID.IsEmptyItems())
        {
            AppGlobalSettings.InstalledID = Guid.NewGuid().ToString();
            IOC.Container.GetInstance<ICustomEvent>().TrackEvent("NewInstalledID", new() { ["ID"] = AppGlobalSettings.InstalledID });
        }
        VisibilityChanged -= MainWindow_VisibilityChanged;
        if (!ReferenceEquals(panel, null))
        {
            panel.IsPaused = !args.Visible;
        }
        SetupBackground();
        backgroundImage.Visibility = AppGlobalSettings.UseBackgroundImage ? Visibility.Visible : Visibility.Collapsed;
    }
    private void SetupBackground()
    {
        switch (AppGlobalSettings.SystemBackdrops)
        {
            case "SoundSinusWave":
                background.Visibility = Visibility.Visible;
                var _unKownFunctions = IOC.Container.GetInstance<IUnkownFunctions>();
                _unKownFunctions.CopyFromFloats(null);
                ConstantValues.HeightBufferBytes = new float[8];
                _unKownFunctions.CopyFromFloats(ConstantValues.HeightBufferBytes);
                var runner0 = new ShaderRunner<SoundSinusWave>(t =>
                {
                    if (ConstantValues.SoundSinusWave)
                    {
                    }
                    else
                    {
                        /*get the bool value to determine if reset the sound sin wave*/

                        bool _allZeros = true;
                        foreach (var _item in ConstantValues.HeightBufferBytes)
                        {
                            if (_item != 0)
                            {
                                _allZeros = false;
                                break;
                            }
                        }
                        if (!_allZeros)
                        {
                            //reset
                            for (int _i = 0; _i < ConstantValues.HeightBufferBytes.Length; _i++)
                            {
                                ConstantValues.HeightBufferBytes[_i] = 0.0f;
                            }
                            _unKownFunctions.CopyFromFloats(ConstantValues.HeightBufferBytes);

                        }
                    }

                    return new SoundSinusWave((float)t.TotalSeconds, _unKownFunctions.HeightBufferOjbect as ReadWriteBuffer<float>);
                });
                panel = new() { ShaderRunner = runner0 };
                panel.IsPaused = false;
                background.Children.Insert(0, panel);
                break;
            case "Animation":
                background.Visibility = Visibility.Visible;
                var runner = new ShaderRunner<ParticleShader>(t =>
                {
                    return new ParticleShader((float)t.TotalSeconds);
                });
                panel = new() { ShaderRunner = runner };
                panel.IsPaused = false;
                background.Children.Insert(0, panel);
                break;
            case "Acrylic":
                TrySetDesktopAcrylicBackdrop();
                break;
            case "Transparent":
                TrySetTransparentTintBackdrop();
                break;
            case "Mica":
                TrySetMicaBackdrop(false);
                break;
            case "MicaAlt":
                TrySetMicaBackdrop(true);
                break;
            default: // No backdrop
                break;
        }
    }

    bool TrySetDesktopAcrylicBackdrop()
    {
        if (Microsoft.UI.Composition.SystemBackdrops.DesktopAcrylicController.IsSupported())
        {
            var _desktopAcrylicBackdrop = new Microsoft.UI.Xaml.Media.DesktopAcrylicBackdrop();
            SystemBackdrop = _desktopAcrylicBackdrop;
            return true;
        }
        else
        {
            return false;
        }
    }

    bool TrySetTransparentTintBackdrop()
    {
        SystemBackdrop = new WinUIEx.TransparentTintBackdrop();
        return true;
    }

    bool TrySetMicaBackdrop(bool useMicaAlt)
    {
        if (Microsoft.UI.Composition.SystemBackdrops.MicaController.IsSupported())
        {
            var _micaBackdrop = new Microsoft.UI.Xaml.Media.MicaBackdrop();
            _micaBackdrop.Kind = useMicaAlt ? Microsoft.UI.Composition.SystemBackdrops.MicaKind.BaseAlt : Microsoft.UI.Composition.SystemBackdrops.MicaKind.Base;
            SystemBackdrop = _micaBackdrop;
            return true;
        }
        else
        {
            return false;
        }
    }
    private void NavigateToRootPage()
    { 
        if(AppGlobalSettings.IsDownloaderApp)
        {
            root.Navigate(typeof(DLShellPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsAudioGrabberProApp 
            || AppGlobalSettings.IsYtDlpApp 
            || AppGlobalSettings.IsYtDlpMusicApp 
            || AppGlobalSettings.IsPodcastDLApp 
            || AppGlobalSettings.IsFRPCUIApp
            || AppGlobalSettings.IsSubtitleDownloaderApp)
        {
            var _wm = WindowManager.Get(this);
            _wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            _wm.Height = 720d;
            _wm.Width = 720d;
            if(AppGlobalSettings.IsSubtitleDownloaderApp)
            {
                _wm.Height = 960d;
            }
            root.Navigate(typeof(DLShellPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsMediaInfoProbeApp)
        {
            WindowManager.Get(this).IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            MediaInfoPageViewModel.AlwaysOnTopGetCallback = () => WindowManager.Get(this).IsAlwaysOnTop;
            MediaInfoPageViewModel.AlwaysOnTopSetCallback = value => WindowManager.Get(this).IsAlwaysOnTop = value;

            root.Navigate(typeof(MediaInfoPagePage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsYouTubeNextApp)
        {
            root.Navigate(typeof(DLShellPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsChatGPTApp)
        {
            root.Navigate(typeof(GPTShellPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsLLAMA3App
            || AppGlobalSettings.IsPhi3MiniApp
            || AppGlobalSettings.IsVoiceAssistantApp
            || AppGlobalSettings.IsLLAMA2App
            || AppGlobalSettings.IsChatGGUFApp
            || AppGlobalSettings.IsIntelliAIChatApp)
        {
            root.Navigate(typeof(Llama2ChatPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsChatPDFApp)
        {
            root.Navigate(typeof(GPTShellPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsPasswordHello2App)
        {
            WindowManager.Get(this).IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;

            root.Navigate(typeof(PinPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsAzureOpenAIChatApp)
        {
            root.Navigate(typeof(Llama2ChatPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsAITinyBananaApp)
        {
            WindowManager.Get(this).IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            root.Navigate(typeof(AITinyBananaPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsAIPhotoGeneratorApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            wm.MinHeight = 600d;
            wm.MinWidth = 960d;
            root.Navigate(typeof(AIPhotoGeneratorPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsAIPhotoOpsApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            wm.Height = 720d;
            wm.Width = 1280d;
            wm.MinHeight = 600d;
            wm.MinWidth = 960d;
            root.Navigate(typeof(AIPhotoOpsPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsCodeLlamaApp)
        {
            root.Navigate(typeof(Llama2ChatPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsScorpioMediaServerApp)
        {
            root.Navigate(typeof(ShellMainPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsMistral7BApp || AppGlobalSettings.IsGemma7BChatApp)
        {
            root.Navigate(typeof(Llama2ChatPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsTTSApp
            || AppGlobalSettings.IsFasterSpeechStudioApp)
        {
            root.Navigate(typeof(TTSShellPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsHeicStudioApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            
            root.Navigate(typeof(HeicShellPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsAacStudioApp
            || AppGlobalSettings.IsAppGeneratorApp
            || AppGlobalSettings.IsHevcStudioApp
            || AppGlobalSettings.IsImageConversionStudioApp
            || AppGlobalSettings.IsAIFormatConverterApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            root.Navigate(typeof(HeicShellPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsAIOCRApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            root.Navigate(typeof(AIOCRPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsAIImageQnAApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            root.Navigate(typeof(AIImageQnAPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsAIFFmpegApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            root.Navigate(typeof(AIFFmpegPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsAIMediaToolkitApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            wm.Height = 720d;
            wm.Width = 1280d;
            wm.MinHeight = 600d;
            wm.MinWidth = 960d;
            root.Navigate(typeof(AIMediaToolkitPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsAIPowerShellApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            root.Navigate(typeof(AIPowerShellPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsAIAskTubeApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            root.Navigate(typeof(AIAskTubePage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsAssistantMaxApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            root.Navigate(typeof(AssistantMaxChatPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsBatchPhotoEXIFRemoverApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            wm.Height = 720d;
            wm.Width = 1100d;
            wm.MinHeight = 560d;
            wm.MinWidth = 860d;
            root.Navigate(typeof(BatchPhotoEXIFRemoverPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsPrivacyPhotoCleanerApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            wm.Height = 760d;
            wm.Width = 1100d;
            wm.MinHeight = 600d;
            wm.MinWidth = 860d;
            root.Navigate(typeof(PrivacyPhotoCleanerPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsFastDiskAnalyzerApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            wm.Height = 720d;
            wm.Width = 1280d;
            wm.MinHeight = 600d;
            wm.MinWidth = 960d;
            root.Navigate(typeof(FastDiskAnalyzerPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsFastDiskBenchmarkApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            wm.Height = 700d;
            wm.Width = 980d;
            wm.MinHeight = 560d;
            wm.MinWidth = 780d;
            root.Navigate(typeof(FastDiskBenchmarkPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsFastVideoCutApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            wm.Height = 760d;
            wm.Width = 1080d;
            wm.MinHeight = 620d;
            wm.MinWidth = 860d;
            root.Navigate(typeof(FastVideoCutPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsDRAMFileVaultApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            wm.Height = 720d;
            wm.Width = 1100d;
            wm.MinHeight = 560d;
            wm.MinWidth = 860d;
            root.Navigate(typeof(DRAMFileVaultPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsAISmartBackgroundRemoveApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            root.Navigate(typeof(AISmartBackgroundRemovePage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsAIFaceBlendApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            root.Navigate(typeof(AIFaceBlendPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsSwapShotApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            wm.Height = 860d;
            wm.Width = 640d;
            wm.MinHeight = 700d;
            wm.MinWidth = 560d;
            root.Navigate(typeof(SwapShotPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsSpeedDownloadManagerApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            wm.Height = 720d;
            wm.Width = 1280d;
            wm.MinHeight = 600d;
            wm.MinWidth = 960d;
            root.Navigate(typeof(SpeedDownloadManagerPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsAIAudioCleanerApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            root.Navigate(typeof(AIAudioCleanerPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsEmailExporterApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            root.Navigate(typeof(EmailExporterPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsPersonalMailServerApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            root.Navigate(typeof(PersonalMailServerPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsPersonalDNSServerApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            root.Navigate(typeof(PersonalDNSServerPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsPersonalWebServerApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            wm.Height = 720d;
            wm.Width = 1100d;
            wm.MinHeight = 560d;
            wm.MinWidth = 860d;
            root.Navigate(typeof(PersonalWebServerPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsPersonalTunnelApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            wm.Height = 720d;
            wm.Width = 1100d;
            wm.MinHeight = 560d;
            wm.MinWidth = 860d;
            root.Navigate(typeof(PersonalTunnelPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsPersonalVpnServerApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            wm.Height = 720d;
            wm.Width = 1100d;
            wm.MinHeight = 560d;
            wm.MinWidth = 860d;
            root.Navigate(typeof(PersonalVpnServerPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsAISQLQueryBuilderApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            root.Navigate(typeof(AISQLQueryBuilderPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsAIVoiceReplicatorApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            root.Navigate(typeof(VoiceClonePage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsAIVoiceCloneApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            root.Navigate(typeof(VoiceClonePage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsAIFastTranscriberApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            root.Navigate(typeof(FasterWhisperPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsFasterWhisperApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            root.Navigate(typeof(FasterWhisperPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsAIVideoFrameRateEnhancherApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            wm.Height = 720d;
            wm.Width = 1280d;
            wm.MinHeight = 600d;
            wm.MinWidth = 960d;
            root.Navigate(typeof(AIVideoFrameRateEnhancherPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsAIVoiceTypingApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            root.Navigate(typeof(AIVoiceTypingPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsAIDesktopOrganizerApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            wm.Height = 720d;
            wm.Width = 1280d;
            wm.MinHeight = 600d;
            wm.MinWidth = 960d;
            root.Navigate(typeof(AIDesktopOrganizerPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsGemmaAIChatApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            root.Navigate(typeof(GemmaAIChatPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsAIQuickTranslatorApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            root.Navigate(typeof(AIQuickTranslatorPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsAIBatchImageResizerApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            root.Navigate(typeof(AIBatchImageResizerPage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsAIBulkFileRenamerApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            root.Navigate(typeof(ScorpioxCodePage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsIxrevikCodeApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            wm.Height = 720d;
            wm.Width = 1280d;
            wm.MinHeight = 600d;
            wm.MinWidth = 960d;
            root.Navigate(typeof(ScorpioxCodePage), default, new SuppressNavigationTransitionInfo());
        }
        else if (AppGlobalSettings.IsDesktopOTPAuthenticatorApp)
        {
            var wm = WindowManager.Get(this);
            wm.IsAlwaysOnTop = AppGlobalSettings.WindowAlwaysOnTop;
            root.Navigate(typeof(DesktopOTPAuthenticatorPage), default, new SuppressNavigationTransitionInfo());
        }
        else
        {
            root.Navigate(typeof(HelloWorldPage), default, new SuppressNavigationTransitionInfo());
        }
    }
    public static Action<Type> NavigateRootCallback;
    public static event EventHandler<EventArgs> NavigateRootChanged;
}
