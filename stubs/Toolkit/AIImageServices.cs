// Stand-ins for the maker's cloud pieces the AI image and video tools call, which can't be had:
// - GCPGlobalCache, the cloud blob store the inputs are uploaded to: here the blobs are kept by the
//   service stand-in server (PUT/GET {GCPGlobalCacheUrl}/gcpcache/{key}), so the image and video
//   service stand-ins read what the program uploaded.
// - the API token services, which sign the user in: here they hand out the local-development token
//   of the LocalServiceApiToken setting; the service stand-ins only check that a token is sent.
// - the report control the video page offers: a control that shows nothing.
using System.Net;

namespace bosxixi.Toolkit14
{
    public class GCPGlobalCache
    {
        static readonly HttpClient httpClient = new() { Timeout = TimeSpan.FromMinutes(10) };

        /// <summary>The store's address: the GCPGlobalCacheUrl setting.</summary>
        static string BaseUrl => new SettingsAccessor().GetValue("GCPGlobalCacheUrl").IfEmptyUse("http://127.0.0.1:5199").TrimEnd('/');

        static string UrlOf(string key) => $"{BaseUrl}/gcpcache/{Uri.EscapeDataString(key)}";

        public async Task SetValueAsync(string key, byte[] value, TimeSpan expiry)
        {
            using var content = new ByteArrayContent(value);
            using var response = await httpClient.PutAsync($"{UrlOf(key)}?expirySeconds={(long)expiry.TotalSeconds}", content);
            response.EnsureSuccessStatusCode();
        }

        /// <summary>The stored bytes, or null when the key is unknown or expired.</summary>
        public async Task<byte[]?> GetValueAsync(string key)
        {
            using var response = await httpClient.GetAsync(UrlOf(key));
            if (response.StatusCode == HttpStatusCode.NotFound) return null;
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsByteArrayAsync();
        }
    }
}

namespace WhisperUI.Services
{
    public static class IxreVikApiTokenService
    {
        public static Task<string> GetApiTokenAsync() => Task.FromResult(LocalToken.Value);
    }

    public static class ScorpioXApiTokenService
    {
        public static Task<string> GetApiTokenAsync() => Task.FromResult(LocalToken.Value);
    }

    static class LocalToken
    {
        public static string Value => new bosxixi.Toolkit14.SettingsAccessor().GetValue("LocalServiceApiToken").IfEmptyUse("local-development-token");
    }
}

namespace SCORPIOXINC.Toolkit.Std
{
    public class ReportAIControl : Microsoft.UI.Xaml.Controls.UserControl { }
}
