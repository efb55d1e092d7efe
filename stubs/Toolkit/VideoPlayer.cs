// Stand-in for the namespaces the video player view model opens (the maker's analytics and UI
// toolkit parts, and the extended-experiences data abstractions). The view model calls nothing
// from them, so each namespace holds only a marker type to exist.
namespace bosxixi.MSAAnalytics
{
    internal static class NamespaceMarker { }
}

namespace bosxixi.Toolkit14.UIToolkit
{
    internal static class NamespaceMarker { }
}

namespace Microsoft.ExtendedExperiences.Abstractions.Data
{
    internal static class NamespaceMarker { }
}
