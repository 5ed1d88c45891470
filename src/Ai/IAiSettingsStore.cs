namespace LocalPDFKit.Ai;

/// <summary>
/// Keeps the chat provider settings between runs; Load returns null when nothing is saved.
/// </summary>
public interface IAiSettingsStore
{
    AiChatSettings? Load();
    void Save(AiChatSettings settings);
}

/// <summary>
/// The provider, endpoint, key and model last used for Chat with PDF.
/// </summary>
public sealed record AiChatSettings(AiProvider Provider, string BaseUrl, string ApiKey, string Model);
