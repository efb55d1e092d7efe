// Stand-in for the maker's gallery-control library: the options through which the program
// hands brushes to its controls.
using Microsoft.UI.Xaml.Media;

namespace ParallaxGalleryControl
{
    public partial class InitializerOption
    {
        public Func<string, Brush?>? BrushRequester { get; set; }
        public event Action<string, Brush?>? BrushChanged;

        public void ChangeBrush(string key, Brush? brush) => BrushChanged?.Invoke(key, brush);
    }

    public static class Initializer
    {
        public static InitializerOption CurrentOption { get; set; } = new();
    }
}
