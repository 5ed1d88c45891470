namespace LocalPDFKit.Ai;

public enum AiProvider { OpenAI, Custom }

/// <summary>
/// The defaults a provider seeds the chat settings with; All has one entry per <see cref="AiProvider"/>.
/// </summary>
public sealed record AiProviderPreset(AiProvider Provider, string DisplayName, string? DefaultBaseUrl,
    string DefaultModel, IReadOnlyList<string> ModelSuggestions)
{
    public static IReadOnlyList<AiProviderPreset> All { get; } =
    [
        new(AiProvider.OpenAI, "OpenAI", "https://api.openai.com/v1", "gpt-4o-mini", ["gpt-4o-mini", "gpt-4o", "gpt-4.1-mini"]),
        // A server of the user's choice: base URL and model are left for the user to enter.
        new(AiProvider.Custom, "OpenAI-compatible server", null, "", [])
    ];
}
