// Stand-in for the maker's toolkit and the libraries the start and the shells call: the audio
// capture of Microsoft.Psi (no capture device here), ComputeSharp's GPU buffer and the window
// backgrounds' shaders (nothing is drawn), the store review prompt (no store here), and values
// shared for the whole run.
using Microsoft.UI.Xaml.Controls;

/// <summary>Values shared for the whole run: the sound wave background's state.</summary>
public static partial class ConstantValues
{
    /// <summary>True while an audio session feeds the sound wave background.</summary>
    public static bool SoundSinusWave { get; set; }
    public static float[] HeightBufferBytes { get; set; } = [];
    public static ParallaxGalleryControl.SettingsUINavigationController? NetworkNavController { get; set; }
}

namespace bosxixi.Toolkit14
{
    public partial class SetttingsGroup
    {
        public string? Key { get; set; }
        public string? Title { get; set; }
    }

    public static class SetttingsGroupExtension
    {
        /// <summary>The group without empty sub-groups.</summary>
        public static SetttingsGroup Clean(this SetttingsGroup group)
        {
            group.Settings = group.Settings?.Where(g => g.Items?.Count > 0 || g.Settings?.Count > 0).Select(Clean).ToList();
            return group;
        }
    }

    /// <summary>The media server's assists for its parameter fields; set by its shell.</summary>
    public static class IParameterAssist
    {
        public static Func<string, string>? MultilineAssist { get; set; }
        public static Func<Action<object>, Task>? AIProfileCallback { get; set; }
        public static Func<string, bool>? HasAI { get; set; }
    }

    /// <summary>The media server's AI text helper: no AI profile is to be had here.</summary>
    public static class AIFindText
    {
        public static object? AIProfileAcquired { get; private set; }
        public static string BuildMultiLine(string text) => text;
        public static Task TryLoadAIProfileAsync(Action<object> callback) => Task.CompletedTask;
        public static bool CanCreate(string text) => AIProfileAcquired is not null;
    }

    /// <summary>The browser hub pages share; nothing is open.</summary>
    public interface IWebView2Hub
    {
    }

    public class WebView2Hub : IWebView2Hub
    {
    }
}

namespace Microsoft.Psi.Audio
{
    /// <summary>Audio capture: no capture device is set up here.</summary>
    public static class AudioCapture
    {
        public static string[] GetAvailableDevices() => [];
    }

    /// <summary>A capture session feeding the sound wave: with no device nothing is captured.</summary>
    public sealed class AudioSessionDir(object? a, object? b, object? c) : IDisposable
    {
        public void Start(string device, Action started, Action stopped, object? options, bool feedSoundWave)
        {
        }

        public void Dispose() => ConstantValues.SoundSinusWave = false;
    }
}

namespace CommunityToolkit.WinUI.Helpers
{
    public static class SystemInformation
    {
        /// <summary>Opens the store's review page: there is no store here.</summary>
        public static Task<bool> LaunchStoreForReviewAsync() => Task.FromResult(false);
    }
}

namespace ComputeSharp
{
    public sealed class GraphicsDevice
    {
        static readonly GraphicsDevice device = new();

        public static GraphicsDevice GetDefault() => device;

        public ReadWriteBuffer<T> AllocateReadWriteBuffer<T>(int length) where T : unmanaged => new(length);
    }

    /// <summary>A buffer the shaders read: kept in memory.</summary>
    public sealed class ReadWriteBuffer<T>(int length) where T : unmanaged
    {
        public T[] Values { get; } = new T[length];

        public void CopyFrom(T[] source) => Array.Copy(source, Values, Math.Min(source.Length, Values.Length));
    }
}

namespace ComputeSharp.SwapChain.Extensions
{
    static class SwapChainExtensionsNamespace { }
}

namespace ComputeSharp.SwapChain.Shaders
{
    public readonly struct SoundSinusWave(float time, ReadWriteBuffer<float>? heights)
    {
    }

    public readonly struct ParticleShader(float time)
    {
    }
}
