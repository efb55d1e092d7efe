// Stand-in for the toolkit's bosxixi.Platform.* namespaces, which the fast video cut page
// imports but uses nothing from: each namespace holds one empty marker type so it exists.
namespace bosxixi.Platform.Environment { internal static class NamespaceMarker { } }
namespace bosxixi.Platform.Security { internal static class NamespaceMarker { } }
namespace bosxixi.Platform.System { internal static class NamespaceMarker { } }
