namespace WhisperUI;

/// <summary>A server that can run on the GPU.</summary>
public interface ICanUseGPU
{
    bool UseGPU { get; set; }
}
