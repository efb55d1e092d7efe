using System.Net;
using System.Net.Sockets;

namespace WhisperUI;

public static class PortHelper
{
    /// <summary>A TCP port on the loopback that nothing listens on now.</summary>
    public static int GetTCPPortAvailable()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
