/*
 * Starts the app through the Uno Platform host, telling the X11 backend not to use Vulkan
 * rendering.
 */
using Uno.UI.Hosting;

namespace WhisperUI;

public static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        UnoPlatformHostBuilder.Create().App(() => new App())
            .UseX11(x => x.DisableRenderingBackends(X11RenderingBackend.Vulkan)).Build().Run();
    }
}
