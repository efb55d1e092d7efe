/*
 * Turns a chosen playlist type into navigation for the host UI. Invoking ExploreCommand records a
 * click event and, unless the "UseNativeGrid" flag is set, loads a playlist view model for that
 * type and opens it while the indicator runs. GotoAsync instead raises Selected with a group from
 * "playlists.json", keyed and named by the target.
 */
namespace WhisperUI;

public sealed partial class ExploreByTypeControl : UserControl, IUIViewLazyer
{
    /// <summary>
    /// Set by each constructor call, so it holds the most recently built control.
    /// </summary>
    public static ExploreByTypeControl? Instance;
    public IIndicator? Indicator { get; set; }
    public SimpleCommand ExploreCommand { get; set; }
    public async Task GotoAsync(string[] ids,string target)
    {
        var g = ConstantValues.GetGroup("playlists.json", true);
        g.Key = target;
        g.DisplayName = target;
        g.Settings = ids?.ToExtractRuntimeConfig();
        // Null-conditional access skips the reset when Extension or iOS is null.
        if (g.Extension?.iOS?.CenterBarSettings != null)
        {
            g.Extension.iOS.CenterBarSettings = null;
        }
        Selected?.Invoke(this, new UIViewLazyerEventArgs() { Group = g });
        Indicator?.Stop();
    }
    private ICustomEvent CustomEvent = IOC.Container.GetInstance<ICustomEvent>();
    public ExploreByTypeControl()

    {
        Instance = this;
        ExploreCommand = new SimpleCommand(async @where =>
        {
            CustomEvent.TrackEvent(CustomEventNames.HomeButtonClicked, new System.Collections.Generic.Dictionary<string, string> { { "Where", @where?.ToString() } });
            string type = @where?.ToString();
            // With the flag set, the command only records the event.
            if (!extensionfeatureflag.HasFeatureFlag("UseNativeGrid"))
            {
                PlaylistPageViewModel VM = IOC.Container.GetInstance<PlaylistPageViewModel>();
                VM.PlaylistType = type;
                Indicator?.Start();
                // The finally block stops the indicator even if loading or navigation throws.
                try
                {
                    await VM.LoadAsync();
                    this.GotoPage(VM);
                }
                finally
                {
                    Indicator?.Stop();
                }
            }
            return;
        });
        this.InitializeComponent();
    }

    public string Id => "";

    public UIElement CreateView => this;

    public event EventHandler<UIViewLazyerEventArgs> Selected;
}
