namespace WhisperUI;

/// <summary>The body of POST /api/llama/ask: the model, the prompt and the inference settings.</summary>
public record AskBody(
    string ModelPath,
    string SystemPrompt,
    string Prompt,
    string InferenceParams,
    string PromptTemplate,
    string AntiPromptsTrim,
    string AntiPrompts,
    string ModelParams,
    string[] Images,
    bool Multimodal);
