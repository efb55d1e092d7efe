// Stand-in for the maker's media-player library (Scorpio Player), whose movie, cast and casting
// types the program's converters name in the Scorpio Player build: the members they read.
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace bosxixi.Toolkit14
{
    public interface IItem
    {
        string? Name { get; set; }
    }

    public class CastItem : IItem
    {
        public string? Birthday { get; set; }
        public string? CharacterOrRole { get; set; }
        public string? IdOrName { get; set; }
        public string? Name { get; set; }
        public string? Poster { get; set; }
    }

    public class EpisodeItem
    {
        public int EpisodeIndex { get; set; }
        public string? Title { get; set; }
    }

    public interface IMovieBasic
    {
        int? Year { get; }
        int? Duration { get; }
        string[]? Genres { get; }
        object[]? Ratings { get; }
    }

    public interface IIMDbProgress
    {
        DateTime UpdatedAt { get; }
        double Value { get; }
    }

    public class WatchProviderItem
    {
        public string? ProviderName { get; set; }
        public int DisplayPriority { get; set; }
        /// <summary>The provider's logo URL.</summary>
        public string MyProperty { get; set; } = string.Empty;
    }

    /// <summary>A file of a movie, as the media scan found it.</summary>
    public class TheFile
    {
        public string? SubtitleLanguageTitles { get; set; }
        public int? AudioChannelCount { get; set; }
        public int? VideoWidth { get; set; }
    }

    public class MockMovieDetailPage
    {
        public FrameworkElement? PlayButton { get; set; }
    }

    public interface IPageAccessor
    {
        MockMovieDetailPage CurrentMovieDetailPage { get; }
    }

    public interface ICastManager
    {
        Task ShowMenuAsync(FrameworkElement? anchor, UIElementCollection? modalParent, Action<object?> onSelected);
    }

    public interface HasModalParent
    {
        UIElementCollection TheModalParent { get; set; }
    }
}

namespace ParallaxGalleryControl
{
    /// <summary>A settings cell with an icon: here the item's key as text.</summary>
    public sealed class IconCellControl : UserControl
    {
        public IconCellControl(bosxixi.Toolkit14.SetttingsGroup.Item item)
        {
            Content = new TextBlock { Text = item.Key ?? string.Empty };
        }
    }
}
