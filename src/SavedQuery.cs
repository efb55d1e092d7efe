namespace WhisperUI;

/// <summary>A query saved by the AI SQL query builder.</summary>
public class SavedQuery
{
    public string Name { get; set; } = string.Empty;
    public string NaturalLanguage { get; set; } = string.Empty;
    public string GeneratedSQL { get; set; } = string.Empty;
    public string QueryType { get; set; } = string.Empty;
    public DateTime SavedAt { get; set; }
}
