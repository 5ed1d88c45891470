// Stand-in for an OpenAI-compatible chat server, used by the tests and for trying the Custom provider by hand.
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace ChatStub;

/// <summary>
/// Answers POST …/v1/chat/completions with the document line (from the system prompt) that shares
/// the most words with the last user message.
/// </summary>
public static class ChatStubServer
{
    private const string NoAnswer = "The document does not say.";

    /// <summary>
    /// Usage: ChatStub [port]; listens on http://127.0.0.1:&lt;port&gt;/ (default 5111) until killed.
    /// </summary>
    public static void Main(string[] args)
    {
        var port = args.Length > 0 ? int.Parse(args[0]) : 5111;
        using var listener = Start($"http://127.0.0.1:{port}/");
        Console.WriteLine($"ChatStub listening on http://127.0.0.1:{port}/v1");
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>
    /// Starts listening on the prefix (e.g. "http://127.0.0.1:5111/") and serves requests in the
    /// background until the returned listener is stopped or disposed.
    /// </summary>
    public static HttpListener Start(string prefix)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) when (!listener.IsListening) { break; } // stopped or disposed
                _ = Task.Run(() => Handle(context));
            }
        });
        return listener;
    }

    private static void Handle(HttpListenerContext context)
    {
        var request = context.Request;
        if (request.HttpMethod != "POST" || !request.Url!.AbsolutePath.EndsWith("/v1/chat/completions"))
        {
            Reply(context, 404, Error($"No route for {request.HttpMethod} {request.Url!.AbsolutePath}."));
            return;
        }
        var auth = request.Headers["Authorization"];
        if (auth is null || !auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) || auth[7..].Trim().Length == 0)
        {
            Reply(context, 401, Error("Missing API key: send an Authorization: Bearer <key> header."));
            return;
        }

        JsonArray messages;
        try
        {
            using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
            messages = JsonNode.Parse(reader.ReadToEnd())?["messages"]?.AsArray() ?? [];
        }
        catch (JsonException ex)
        {
            Reply(context, 400, Error("Invalid JSON: " + ex.Message));
            return;
        }

        string ContentOf(string role) =>
            messages.LastOrDefault(m => m?["role"]?.GetValue<string>() == role)?["content"]?.GetValue<string>() ?? "";

        var answer = Answer(ContentOf("system"), ContentOf("user"));
        Reply(context, 200, new JsonObject
        {
            ["choices"] = new JsonArray(new JsonObject
            {
                ["message"] = new JsonObject { ["role"] = "assistant", ["content"] = answer }
            })
        });
    }

    /// <summary>
    /// The document line sharing the most distinct words with the question (the first on a tie).
    /// </summary>
    private static string Answer(string systemPrompt, string question)
    {
        const string StartMarker = "---DOCUMENT START---", EndMarker = "---DOCUMENT END---";
        var document = systemPrompt;
        int from = document.IndexOf(StartMarker, StringComparison.Ordinal);
        if (from >= 0)
        {
            document = document[(from + StartMarker.Length)..];
            int to = document.IndexOf(EndMarker, StringComparison.Ordinal);
            if (to >= 0) document = document[..to];
        }

        var asked = Words(question);
        // OrderByDescending is stable, so the earliest line wins a tie.
        return document.Split('\n')
            .Select(line => (Line: line.Trim(), Score: Words(line).Count(asked.Contains)))
            .Where(x => x.Score > 0)
            .OrderByDescending(x => x.Score)
            .Select(x => x.Line)
            .FirstOrDefault() ?? NoAnswer;
    }

    private static HashSet<string> Words(string text) =>
        Regex.Matches(text.ToLowerInvariant(), @"\w+").Select(m => m.Value).ToHashSet();

    private static JsonObject Error(string message) =>
        new() { ["error"] = new JsonObject { ["message"] = message } };

    private static void Reply(HttpListenerContext context, int status, JsonObject body)
    {
        var bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json; charset=utf-8";
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes);
        context.Response.Close();
    }
}
