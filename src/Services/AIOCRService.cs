/*
 * Extracts text from images by sending them as attachments to a chat completion service, with a
 * system prompt that names the target language when its code is known. Language codes and names
 * come from an online list kept in static fields shared by all instances for 24 hours; the
 * constructor starts a background load, and later calls read or refresh the same cache. When the
 * fetch fails, callers get a built-in list of codes, but no names, so OCR prompts fall back to the
 * generic wording.
 */
using bosxixi.Toolkit14;
using System.Text.Json;

namespace WhisperUI.Services;

public class AIOCRService : IOCRService, IDisposable
{
    private readonly ICustomEvent customEvent;
    private readonly IChatbotService chatbotService;

    // Language cache with 24-hour expiry
    private static List<(string code, string name, string nativeName)>? _cachedLanguages;
    /// <summary>
    /// Starting at MinValue makes the expiry check fail until the first successful fetch sets a
    /// real expiry.
    /// </summary>
    private static DateTime _languagesCacheExpiry = DateTime.MinValue;

    public AIOCRService(
        ICustomEvent customEvent,
        IChatbotService chatbotService)
    {
        this.customEvent = customEvent;
        this.chatbotService = chatbotService;

        // Preload languages on service initialization (fire and forget)
        _ = Task.Run(async () =>
        {
            try
            {
                await GetSupportedLanguagesAsync();
            }
            catch
            {
                // Silently ignore preload errors - we'll fetch on demand later
            }
        });
    }

    public async Task<string> ExtractTextFromImageAsync(string imagePath, string language = "eng")
    {
        using var op = this.customEvent.StartOp("AIOCRService_ExtractTextFromImageAsync");

        try
        {
            // A missing file raises FileNotFoundException before any read; the bytes path then
            // uses only the file name for logging and MIME detection.
            if (!File.Exists(imagePath))
            {
                throw new FileNotFoundException($"Image file not found: {imagePath}");
            }

            var imageBytes = await File.ReadAllBytesAsync(imagePath);
            return await this.ExtractTextFromImageBytesAsync(imageBytes,
                Path.GetFileName(imagePath), language);
        }
        catch (Exception ex)
        {
            op!.AddUpdate("error", ex.Message);
            ex.TrackError();
            throw;
        }
    }

    public async Task<string> ExtractTextFromImageBytesAsync(
        byte[] imageBytes,
        string fileName,
        string language = "eng")
    {
        using var op = this.customEvent.StartOp("AIOCRService_ExtractTextFromImageBytesAsync");

        try
        {
            if (imageBytes == null || imageBytes.Length == 0)
            {
                throw new ArgumentException("Image bytes cannot be null or empty");
            }

            op!.AddUpdate("file_name", fileName);
            op.AddUpdate("image_size", imageBytes.Length.ToString());
            op.AddUpdate("language", language);

            // Get language name for system message using cached data
            var languages = await GetLanguagesWithNamesAsync();
            // FirstOrDefault on a value tuple returns a tuple with null fields when nothing
            // matches, which is why the checks below test code for null. An empty cache, after a
            // failed fetch, always takes that path.
            var langInfo = languages.FirstOrDefault(l => l.code == language);
            var languageName = langInfo.code != null ? langInfo.name : "the original language";

            op.AddUpdate("language_name", languageName);

            // Build system message for OCR
            var systemMessage = langInfo.code != null
                ? $"You are AI OCR Assistant. Extract all text from the image in {languageName}."
                : "You are AI OCR Assistant. Extract all text from the image.";

            // Determine MIME type based on file extension
            var extension = Path.GetExtension(fileName).ToLowerInvariant();
            // The extension decides the MIME type; anything unlisted, including a name with no
            // extension, is sent as image/png.
            string mimeType = extension switch
            {
                ".jpg" or ".jpeg" => "image/jpeg",
                ".png" => "image/png",
                ".gif" => "image/gif",
                ".bmp" => "image/bmp",
                ".tif" or ".tiff" => "image/tiff",
                _ => "image/png" // Default fallback
            };

            // Prepare attachments
            var attachments = new List<(string name, byte[] content, string mimeType)>
            {
                (fileName, imageBytes, mimeType)
            };

            // Call AI service with image attachment
            var response = await this.chatbotService.SendCompletionAsync(
                "OCR this image",
                systemMessage,
                attachments,
                useStoredConversation: false);

            op.AddUpdate("result_length", response.Length.ToString());
            return response;
        }
        catch (Exception ex)
        {
            op!.AddUpdate("error", ex.Message);
            ex.TrackError();
            throw;
        }
    }

    /// <summary>
    /// Contains on the string array uses exact, case-sensitive equality, and it may be checked
    /// against the fallback list when the fetch fails.
    /// </summary>
    public async Task<bool> IsLanguageSupportedAsync(string languageCode)
    {
        var supportedLanguages = await GetSupportedLanguagesAsync();
        return supportedLanguages.Contains(languageCode);
    }

    public async Task<string[]> GetSupportedLanguagesAsync()
    {
        try
        {
            // Check if cache is still valid (24 hour expiry)
            if (_cachedLanguages != null && DateTime.UtcNow < _languagesCacheExpiry)
            {
                return _cachedLanguages.Select(l => l.code).ToArray();
            }

            // Fetch fresh data
            using var httpClient = new HttpClient();
            // A timeout throws and is caught below, so a slow service ends in the fallback list
            // after at most 10 seconds.
            httpClient.Timeout = TimeSpan.FromSeconds(10);

            var response = await httpClient.GetAsync(
                AppGlobalSettings.OCRLanguagesServiceUrl.TrimEnd('/') + "/api/Translator/GetLanguageNames");

            if (response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync();
                // Property names in LanguageInfo are lower-case, so they match the JSON keys under
                // the default case-sensitive matching.
                var languages = System.Text.Json.JsonSerializer.Deserialize<List<LanguageInfo>>(json);

                if (languages != null)
                {
                    // Update cache
                    _cachedLanguages = languages
                        .Select(l => (l.code, l.name, l.nativeName))
                        .ToList();
                    // The expiry is set only on success; a failed fetch leaves it as is, so the
                    // next call tries again.
                    _languagesCacheExpiry = DateTime.UtcNow.AddHours(24);

                    return _cachedLanguages.Select(l => l.code).ToArray();
                }
            }
        }
        catch (Exception)
        {
            // Silently fall back to hardcoded list on error
        }

        // Fallback to common language codes
        return new[]
        {
            "en", "zh-Hans", "zh-Hant", "ja", "ko",
            "es", "fr", "de", "ru", "ar", "hi", "pt",
            "it", "nl", "pl", "tr", "vi", "th", "id", "cs"
        };
    }

    public async Task<List<(string code, string name, string nativeName)>> GetLanguagesWithNamesAsync()
    {
        // Ensure cache is populated
        await GetSupportedLanguagesAsync();
        // When the fetch failed the cache is still null, so this returns an empty list even though
        // the call above produced fallback codes.
        return _cachedLanguages ?? new List<(string, string, string)>();
    }

    // Helper class for deserializing the API response
    private class LanguageInfo
    {
        public string code { get; set; }
        public string name { get; set; }
        public string nativeName { get; set; }
        public string? dir { get; set; }
    }

    /// <summary>
    /// The service holds no disposable fields, so there is nothing to release here.
    /// </summary>
    public void Dispose()
    {
        // No unmanaged resources to dispose in this implementation
    }
}
