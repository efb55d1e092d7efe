namespace WhisperUI.Utilities;

public static class LogExtensions
{
    /// <summary>Writes a trace line naming the object that logs it.</summary>
    public static void ApplyLog(this object owner, string message)
    {
        Debug.WriteLine($"[{owner.GetType().Name}] {message}");
    }
}
