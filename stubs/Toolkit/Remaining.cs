// Stand-in for the maker's libraries: the members the remaining controls call (the settings
// cells' default settings store, ...).
using bosxixi.Toolkit14;

namespace ParallaxGalleryControl
{
    public partial class InitializerOption
    {
        /// <summary>Where the settings cells read their values.</summary>
        public SettingsAccessor? DefaultSettingsAccessor { get; set; }
    }
}
