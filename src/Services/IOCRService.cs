namespace WhisperUI.Services;

public interface IOCRService
{
    Task<string> ExtractTextFromImageAsync(string imagePath, string language = "eng");

    Task<string[]> GetSupportedLanguagesAsync();
}
