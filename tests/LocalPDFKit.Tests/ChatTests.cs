/*
 * Integration tests that drive the chat tool of a freshly built main view model against a local
 * HTTP server started for each test instance. They check the answer, error reporting, when sending
 * is enabled, and the missing-key case. The constructor picks a free loopback port and starts
 * ChatStubServer there, and Dispose closes it.
 */
using System.Net;
using System.Net.Sockets;
using ChatStub;
using LocalPDFKit.Ai;
using LocalPDFKit.ViewModels;
using Xunit;

namespace LocalPDFKit.Tests;

/// <summary>Chat with PDF as the main view model builds it, against the ChatStub stand-in on loopback.</summary>
public sealed class ChatTests : IDisposable
{
    private readonly HttpListener _server;
    private readonly string _baseUrl;

    public ChatTests()
    {
        // Binding to port 0 lets the OS choose a free port, which is read back and then released
        // so the HTTP listener can take it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _server = ChatStubServer.Start($"http://127.0.0.1:{port}/");
        _baseUrl = $"http://127.0.0.1:{port}/v1";
    }

    public void Dispose() => _server.Close();

    private static async Task<ChatWithPdfViewModel> AskAboutInvoice(string baseUrl, string apiKey)
    {
        // Index 2 is the chat tool in MainViewModel's fixed tool order.
        var chat = (ChatWithPdfViewModel)TestEnvironment.BuildMainViewModel().Tools[2];
        chat.SelectedProvider = AiProvider.Custom;
        chat.BaseUrl = baseUrl;
        chat.ApiKey = apiKey;
        chat.Model = "stub";
        string pdf = Path.Combine(TestEnvironment.NewFolder(), "invoice.pdf");
        chat.AddFilesCommand.Execute(new[] { TestEnvironment.SamplePdf(pdf, 1, "The invoice total is 420 euros") });
        await chat.ProcessCommand.ExecuteAsync(null);
        Assert.True(chat.IsDocumentLoaded, chat.StatusText);

        chat.InputText = "What is the invoice total?";
        await chat.SendMessageCommand.ExecuteAsync(null);
        return chat;
    }

    [Fact]
    public async Task AnswerComesFromTheDocument()
    {
        var chat = await AskAboutInvoice(_baseUrl, "test-key");
        Assert.Equal("assistant", chat.Messages[^1].Role);
        Assert.Contains("420 euros", chat.Messages[^1].Content);
    }

    [Fact]
    public async Task ServerErrorBecomesWarningMessage()
    {
        // Replacing /v1 with /nope keeps the host but targets a path the test expects to fail with
        // HTTP 404. That failure must surface as a chat message starting with the warning sign.
        var chat = await AskAboutInvoice(_baseUrl.Replace("/v1", "/nope"), "test-key");
        Assert.StartsWith("⚠", chat.Messages[^1].Content);
        Assert.Contains("404", chat.Messages[^1].Content);
    }

    [Fact]
    public async Task SendFollowsTheLoadedDocument()
    {
        var chat = (ChatWithPdfViewModel)TestEnvironment.BuildMainViewModel().Tools[2];
        string folder = TestEnvironment.NewFolder();
        chat.InputText = "What is the invoice total?";
        chat.AddFilesCommand.Execute(new[] { TestEnvironment.SamplePdf(Path.Combine(folder, "a.pdf"), 1) });
        int changes = 0;
        // Processing raises CanExecuteChanged once and enables send even though no API key is set.
        // Adding another file raises it again and disables send until that file is processed.
        chat.SendMessageCommand.CanExecuteChanged += (_, _) => changes++;

        await chat.ProcessCommand.ExecuteAsync(null);
        Assert.Equal(1, changes);
        Assert.True(chat.SendMessageCommand.CanExecute(null));

        chat.AddFilesCommand.Execute(new[] { TestEnvironment.SamplePdf(Path.Combine(folder, "b.pdf"), 1) });
        Assert.Equal(2, changes);
        Assert.False(chat.SendMessageCommand.CanExecute(null));
    }

    [Fact]
    public async Task NothingIsSentWithoutApiKey()
    {
        var chat = await AskAboutInvoice(_baseUrl, "");
        // With an empty key no message is added to the list, not even the user's question.
        Assert.Empty(chat.Messages);
        Assert.True(chat.IsError);
    }
}
