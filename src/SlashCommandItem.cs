namespace WhisperUI;

/// <summary>One entry of the coding agent's slash-command menu.</summary>
public class SlashCommandItem
{
    public string Name { get; set; }
    public string Description { get; set; }
}
