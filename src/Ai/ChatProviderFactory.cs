namespace LocalPDFKit.Ai;

/// <summary>
/// Builds the chat provider for the chosen settings.
/// </summary>
public static class ChatProviderFactory
{
    /// <summary>
    /// Both presets speak the OpenAI chat-completions protocol, so the provider only picks the defaults.
    /// </summary>
    public static IChatProvider Create(AiProvider provider, string baseUrl, string apiKey, string model) =>
        new OpenAiCompatibleChatProvider(baseUrl, apiKey, model);
}
