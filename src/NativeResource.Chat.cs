namespace WhisperUI;

public static partial class NativeResource
{
    /// <summary>PowerShell: the one beside the program, else the dotnet global tool's, else pwsh on the PATH.</summary>
    public static string PowerShellExecutable
    {
        get
        {
            var tool = FindTool("pwsh");
            if (tool != "pwsh") return tool;
            var globalTool = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".dotnet", "tools", "pwsh");
            return File.Exists(globalTool) ? globalTool : tool;
        }
    }
}
