// Stand-ins for libraries the mail server's folder item imports but the registry doesn't
// serve (WinUIEx, CommunityToolkit.WinUI.UI.Controls): the namespaces only, the item calls
// nothing from them.
namespace WinUIEx
{
    public static class ServersWinUIExNamespace { }
}

namespace CommunityToolkit.WinUI.UI.Controls
{
    public static class ServersToolkitControlsNamespace { }
}
