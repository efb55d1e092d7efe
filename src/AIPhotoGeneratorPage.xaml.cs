/*
 * Code-behind that connects a XAML page to its view model. The constructor hands the view model
 * callbacks for the XAML root, the progress bar, image reveal, FAB menu toggling and busy-state
 * changes. It also loads four storyboards and builds a paused compute-shader panel that runs only
 * while the view model reports busy. On load it waits half a second before loading the view model
 * on the UI thread. On unload it detaches handlers, stops animations, pauses the shader, cancels
 * work and clears the five view-model members it set.
 */
using System;
using System.Threading.Tasks;
using ComputeSharp;
using ComputeSharp.SwapChain.Shaders;
using ComputeSharp.WinUI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;

namespace WhisperUI;

public sealed partial class AIPhotoGeneratorPage : Page
{
    public AIPhotoGeneratorPageViewModel VM = IOC.Container.GetInstance<AIPhotoGeneratorPageViewModel>();

    public ThemeColorViewModel ThemeColorVM = IOC.Container.GetInstance<ThemeColorViewModel>();

    private Storyboard? _imageRevealStoryboard;
    private Storyboard? _fabExpandStoryboard;
    private Storyboard? _fabCollapseStoryboard;
    private Storyboard? _generateButtonPulseStoryboard;
    private AnimatedComputeShaderPanel? _shaderPanel;

    public AIPhotoGeneratorPage()
    {
        this.InitializeComponent();
        this.Loaded += AIPhotoGeneratorPage_Loaded;
        this.Unloaded += AIPhotoGeneratorPage_Unloaded;

        VM.GetXamlRootCallback = () => this.XamlRoot;
        VM.RelativeProgress = this.rbar;
        VM.OnImageGenerated = PlayImageRevealAnimation;
        VM.OnFABMenuToggled = PlayFABMenuAnimation;
        VM.OnBusyStateChanged = OnBusyStateChanged;

        // Only Uno 5 builds let the theme view model paint this page's background, using the given
        // dark and light RGB triples; the colour is applied at once by the reload.
        if (AppGlobalSettings.IsUno5App)
        {
            ThemeColorVM.GetXamlRootCallback = () => this.XamlRoot;
            ThemeColorVM.DarkThemeColor = (41, 43, 48);
            ThemeColorVM.LightThemeColor = (219, 219, 219);
            ThemeColorVM.BrushCallback = c => Background = c;
            ThemeColorVM.ReloadThemeColor();
        }

        // The as casts give null if a resource is missing or not a Storyboard, and every later use
        // goes through ?., so that animation is then silently skipped.
        _imageRevealStoryboard = Resources["ImageRevealStoryboard"] as Storyboard;
        _fabExpandStoryboard = Resources["FABExpandStoryboard"] as Storyboard;
        _fabCollapseStoryboard = Resources["FABCollapseStoryboard"] as Storyboard;
        _generateButtonPulseStoryboard = Resources["GenerateButtonPulseStoryboard"] as Storyboard;

        SetupShaderPanel();
    }

    private void SetupShaderPanel()
    {
        try
        {
            // The shader is rebuilt each frame from the elapsed time, passed as seconds in a
            // float.
            var runner = new ShaderRunner<AIPhotoGeneratorShader>(
                t => new AIPhotoGeneratorShader((float)t.TotalSeconds)
            );

            _shaderPanel = new AnimatedComputeShaderPanel
            {
                ShaderRunner = runner
            };
            // The panel starts paused; OnBusyStateChanged unpauses it only while the view model is
            // busy.
            _shaderPanel.IsPaused = true;

            ShaderPanelHost.Children.Add(_shaderPanel);
        }
        catch (Exception)
        {
            // Without a shader the container simply stays empty.
        }
    }

    private async void AIPhotoGeneratorPage_Loaded(object sender, RoutedEventArgs e)
    {
        await preLoad();

        async Task preLoad()
        {
            await Task.Delay(500);
            // The RunAtUI call itself is not awaited, so the Loaded handler can finish before
            // LoadAsync completes.
            IOC.RunAtUI(async () =>
            {
                await VM.LoadAsync();
            });
        }
    }

    private void ShaderContainer_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (ShaderClipGeometry != null)
        {
            // Keeps the clip matching the container, so a 300 by 200 container clips the shader to
            // Rect(0, 0, 300, 200).
            ShaderClipGeometry.Rect = new Windows.Foundation.Rect(0, 0, e.NewSize.Width, e.NewSize.Height);
        }
    }

    private void AIPhotoGeneratorPage_Unloaded(object sender, RoutedEventArgs e)
    {
        this.Unloaded -= AIPhotoGeneratorPage_Unloaded;
        this.Loaded -= AIPhotoGeneratorPage_Loaded;
        ShaderContainer.SizeChanged -= ShaderContainer_SizeChanged;

        StopAllAnimations();

        if (_shaderPanel != null)
        {
            _shaderPanel.IsPaused = true;
        }

        VM.CancelCommand?.Execute(null);
        // Clearing these with null! drops the view model's references to this page, so the view
        // model must cope with them being null afterwards.
        VM.RelativeProgress = null!;
        VM.GetXamlRootCallback = null!;
        VM.OnImageGenerated = null!;
        VM.OnFABMenuToggled = null!;
        VM.OnBusyStateChanged = null!;
    }

    private void StopAllAnimations()
    {
        // Exceptions from stopping are swallowed so unloading always continues.
        try
        {
            _generateButtonPulseStoryboard?.Stop();
            _imageRevealStoryboard?.Stop();
            _fabExpandStoryboard?.Stop();
            _fabCollapseStoryboard?.Stop();
        }
        catch { }
    }

    private void PlayImageRevealAnimation()
    {
        try
        {
            _imageRevealStoryboard?.Begin();
        }
        catch { }
    }

    private void PlayFABMenuAnimation()
    {
        try
        {
            // The storyboard is chosen from the flag's current value, so this must run after
            // IsFABMenuOpen has changed.
            if (VM.IsFABMenuOpen)
            {
                _fabExpandStoryboard?.Begin();
            }
            else
            {
                _fabCollapseStoryboard?.Begin();
            }
        }
        catch { }
    }

    private void OnBusyStateChanged()
    {
        try
        {
            if (_shaderPanel != null)
            {
                // For example, IsBusy true sets IsPaused false, so the shader animates while
                // generating.
                _shaderPanel.IsPaused = !VM.IsBusy;
            }
        }
        catch { }
    }

    private void StylePreset_Click(object sender, RoutedEventArgs e)
    {
        // Only ToggleButtons whose Tag is a string select a preset; other senders are ignored.
        if (sender is ToggleButton toggle && toggle.Tag is string key)
        {
            VM.SelectStylePreset(key);
        }
    }

    private void FABToggle_Click(object sender, RoutedEventArgs e)
    {
        // No animation starts here; the page plays one only when the view model invokes
        // OnFABMenuToggled.
        VM.IsFABMenuOpen = !VM.IsFABMenuOpen;
    }

    private void HistoryItem_PointerPressed(object sender, PointerRoutedEventArgs e)
    {
        // The Tag must hold a boxed int for the history index, otherwise the press is ignored.
        if (sender is Border border && border.Tag is int index)
        {
            VM.SelectHistoryItemCommand?.Execute(index);
        }
    }
}
