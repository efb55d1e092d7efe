// Stand-in for the maker's toolkit: the navigation service the photo tools' view models take.
namespace bosxixi.Toolkit14
{
    public interface INavigation { }

    public class NavigationService : INavigation { }
}

namespace bosxixi.Toolkit14
{
    /// <summary>A page that refreshes its data when its menu entry is chosen again.</summary>
    public interface IReloadData
    {
        Task ReloadDataAsync();
    }
}

namespace bosxixi.Toolkit
{
    public static class StringStreamExtension
    {
        /// <summary>The text as a UTF-8 stream, positioned at its start.</summary>
        public static Stream GenerateStreamFromString(this string text) => new MemoryStream(System.Text.Encoding.UTF8.GetBytes(text));
    }
}
