// Stand-in for the maker's toolkit: its cross-platform UI helpers.
namespace bosxixi.Toolkit14
{
    public static partial class XamarinExtension
    {
        public static string Translate(ITranslatable? translatable) => translatable.Translate();
    }

    /// <summary>Where a page shows messages that the program's parts send it.</summary>
    public static class UIMessageCenter
    {
        public static Action<string>? Action { get; set; }
    }
}
