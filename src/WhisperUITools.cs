using System.Net.Http;

namespace WhisperUI;

public static partial class WhisperUITools
{
    static readonly HttpClient http = new() { Timeout = TimeSpan.FromSeconds(3) };

    /// <summary>True when a server answers at GlobalApp.Host (any HTTP answer counts).</summary>
    public static async Task<bool> IsActiveAsync()
    {
        if (GlobalApp.Host.IsEmptyItems()) return false;
        try
        {
            using var response = await http.GetAsync(GlobalApp.Host);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
