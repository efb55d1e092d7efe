namespace WhisperUI;

/// <summary>Marks an AppGlobalSettings property that the assistant may read and change.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class AISettingsAttribute : Attribute { }
