// Stand-in for the maker's toolkit: the pieces the chat pages name.

// The chat pages import this namespace of the maker's file-vault library without using any of it.
namespace DRAMFileVault
{
    /// <summary>Marks the namespace; the library's types aren't used by these pages.</summary>
    public static class DRAMFileVaultNamespace { }
}

// The AssistantMax page imports the community toolkit's controls namespace without using any of it.
namespace CommunityToolkit.WinUI.UI.Controls
{
    /// <summary>Marks the namespace; its controls aren't used by these pages.</summary>
    public static class CommunityToolkitControlsNamespace { }
}

namespace bosxixi.Toolkit14
{
    /// <summary>A server installed as a system service (start it, ask whether it is installed).</summary>
    public interface Inssm
    {
        Task Start(Action<SystemProcessRunner.ProcessRunnerResult> callback);
        Task<bool> IsInstalledAsync();
    }

    public static class SystemProcessRunner
    {
        /// <summary>What a started process reported: its exit code and output.</summary>
        public class ProcessRunnerResult
        {
            public int ExitCode { get; set; }
            public string? Output { get; set; }
        }
    }

    public static class StringLanguageDetector
    {
        /// <summary>The text when it is an HTML document or fragment, else null.</summary>
        public static Task<string?> IsHtmlString(string text)
        {
            var trimmed = text?.Trim() ?? string.Empty;
            var isHtml = System.Text.RegularExpressions.Regex.IsMatch(trimmed,
                @"^<(!doctype\s+html|html|head|body|div|p|table|ul|ol|h[1-6]|span|section|article|pre)\b[^>]*>.*</\w+>$",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
            return Task.FromResult(isHtml ? trimmed : null);
        }
    }
}
