namespace LocalPDFKit.Ai;

/// <summary>
/// One chat turn; Role is "user" or "assistant" (or "system" on the wire).
/// </summary>
public sealed record ChatMessage(string Role, string Content);

/// <summary>
/// Sends the system prompt and the chat history to a model and returns its answer.
/// </summary>
public interface IChatProvider
{
    Task<string> SendAsync(string systemPrompt, IReadOnlyList<ChatMessage> messages, CancellationToken ct);
}

/// <summary>
/// The provider answered with an error; the message is meant to be shown to the user.
/// </summary>
public sealed class AiProviderException(string message) : Exception(message);
