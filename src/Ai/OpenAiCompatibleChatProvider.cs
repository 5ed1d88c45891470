using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace LocalPDFKit.Ai;

/// <summary>
/// Client for an OpenAI-compatible server: POSTs to &lt;baseUrl&gt;/chat/completions with a bearer key.
/// </summary>
public sealed class OpenAiCompatibleChatProvider(string baseUrl, string apiKey, string model) : IChatProvider
{
    private static readonly HttpClient Http = new();

    public async Task<string> SendAsync(string systemPrompt, IReadOnlyList<ChatMessage> messages, CancellationToken ct)
    {
        // The system prompt goes first, then the history in order.
        var body = new
        {
            model,
            messages = messages.Prepend(new ChatMessage("system", systemPrompt))
                .Select(m => new { role = m.Role, content = m.Content })
        };
        using var request = new HttpRequestMessage(HttpMethod.Post, baseUrl.TrimEnd('/') + "/chat/completions")
        {
            Content = JsonContent.Create(body)
        };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);

        using var response = await Http.SendAsync(request, ct);
        var text = await response.Content.ReadAsStringAsync(ct);
        if (!response.IsSuccessStatusCode)
        {
            string? detail = null;
            try { detail = JsonNode.Parse(text)?["error"]?["message"]?.GetValue<string>(); }
            catch (JsonException) { } // not JSON (e.g. a proxy's HTML page): the status alone is reported
            var status = $"The AI provider returned {(int)response.StatusCode} ({response.ReasonPhrase})";
            throw new AiProviderException(detail is null ? status + "." : $"{status}: {detail}");
        }

        return JsonNode.Parse(text)?["choices"]?[0]?["message"]?["content"]?.GetValue<string>() ?? "";
    }
}
