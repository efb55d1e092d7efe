// Stand-in for ComputeSharp (GPU shaders drawn through DirectX 12), which doesn't run here: the
// shader panel is a control that draws nothing, and the photo generator's background shader is
// a plain value.
namespace ComputeSharp.WinUI
{
    public interface IShaderRunner { }

    public sealed class ShaderRunner<T> : IShaderRunner where T : struct
    {
        readonly Func<TimeSpan, T> _factory;

        public ShaderRunner(Func<TimeSpan, T> factory) => _factory = factory;
    }

    public class AnimatedComputeShaderPanel : Microsoft.UI.Xaml.Controls.UserControl
    {
        public IShaderRunner? ShaderRunner { get; set; }
        public bool IsPaused { get; set; }
    }
}

namespace ComputeSharp.SwapChain.Shaders
{
    public readonly struct AIPhotoGeneratorShader
    {
        readonly float _time;

        public AIPhotoGeneratorShader(float time) => _time = time;
    }
}
