using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LocalPDFKit.Ai;
using LocalPDFKit.Services;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;

namespace LocalPDFKit.ViewModels;

public partial class ChatWithPdfViewModel : SinglePdfToolViewModelBase
{
    // Long PDFs can blow past a model's context / token window — cap what's sent up per message.
    private const int MaxContextChars = 60000;

    private readonly IAiSettingsStore _aiStore;
    private readonly Func<bool> _ensureConsent;

    public override string Title => "Chat with PDF";
    public override string Description => "Ask questions about a PDF using your own AI provider API key. Optional — this is the one feature that isn't fully offline.";
    public override string IconKey => "IconChat";
    public override string ButtonText => "Load Document";

    public IReadOnlyList<AiProviderPreset> Providers => AiProviderPreset.All;

    // ---- Provider config ----
    [ObservableProperty]
    private AiProvider _selectedProvider;

    [ObservableProperty]
    private string _baseUrl = "";

    [ObservableProperty]
    private string _apiKey = "";

    [ObservableProperty]
    private string _model = "";

    [ObservableProperty]
    private IReadOnlyList<string> _modelSuggestions = Array.Empty<string>();

    // ---- Document + chat state ----
    [ObservableProperty]
    private string? _extractedText;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SendMessageCommand))]
    private bool _isDocumentLoaded;

    [ObservableProperty]
    private bool _wasTruncated;

    public ObservableCollection<ChatMessage> Messages { get; } = new();

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SendMessageCommand))]
    private string _inputText = "";

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SendMessageCommand))]
    private bool _isSending;

    public ChatWithPdfViewModel(IDialogService dialogs, ISettingsService settings, IPdfService pdf,
        IPdfRenderService render, IAiSettingsStore aiStore, Func<bool> ensureConsent)
        : base(dialogs, settings, pdf, render)
    {
        _aiStore = aiStore;
        _ensureConsent = ensureConsent;

        // Restore the previously used provider configuration, if any.
        var saved = aiStore.Load();
        if (saved is not null)
        {
            // Backing fields are set directly so OnSelectedProviderChanged doesn't run and
            // overwrite the saved base URL and model with the preset defaults.
            _selectedProvider = saved.Provider;
            _baseUrl = saved.BaseUrl;
            _apiKey = saved.ApiKey;
            _model = saved.Model;
            // First throws if the saved provider has no entry in AiProviderPreset.All.
            _modelSuggestions = AiProviderPreset.All.First(p => p.Provider == saved.Provider).ModelSuggestions;
        }
        else
        {
            // With nothing saved, SelectedProvider still holds its default value, so that provider
            // needs a preset too.
            ApplyProviderDefaults(SelectedProvider);
        }
    }

    // Auto-fill base URL + model suggestions from the bundled preset when the provider changes.
    // The user can still edit any of the three fields — the preset just seeds them.
    partial void OnSelectedProviderChanged(AiProvider value) => ApplyProviderDefaults(value);

    private void ApplyProviderDefaults(AiProvider provider)
    {
        var preset = AiProviderPreset.All.First(p => p.Provider == provider);
        // A preset without a base URL leaves the field empty rather than null.
        BaseUrl = preset.DefaultBaseUrl ?? "";
        Model = preset.DefaultModel;
        ModelSuggestions = preset.ModelSuggestions;
    }

    protected override void OnFilesChanged()
    {
        base.OnFilesChanged();
        // Selecting a different file means the loaded document / chat is stale — require a fresh Load Document.
        IsDocumentLoaded = false;
        ExtractedText = null;
        Messages.Clear();
    }

    // (Re)extract text from the first selected PDF.
    protected override string DoProcess(IProgress<int> progress, CancellationToken ct)
    {
        if (Files.Count == 0)
            throw new InvalidOperationException("Select a PDF file first.");

        var path = Files[0].FullPath;
        var pages = Render.ExtractText(path, GetPassword(), ct);
        // Extraction is counted as most of the work; the last 20% covers assembling and trimming
        // the text.
        progress.Report(80);

        var sb = new StringBuilder();
        for (int i = 0; i < pages.Count; i++)
        {
            // Page markers are 1-based and count toward the character cap.
            sb.Append("[Page ").Append(i + 1).Append("]\n");
            sb.Append(pages[i]).Append("\n\n");
        }
        var full = sb.ToString();

        // The cap cuts by characters and can fall mid-page. For example, a 75,000-character text
        // keeps its first 60,000, and DescribeOutput reports "~60k".
        WasTruncated = full.Length > MaxContextChars;
        ExtractedText = WasTruncated ? full[..MaxContextChars] : full;

        progress.Report(100);

        return path;
    }

    // Runs on the UI thread once DoProcess has returned, so the chat list and the send command
    // change there and not on the worker thread.
    protected override string DescribeOutput(string output)
    {
        Messages.Clear(); // a fresh document starts a fresh chat
        IsDocumentLoaded = true;
        return WasTruncated
            ? $"Document loaded — it was long, so only the first ~{MaxContextChars / 1000}k characters are in the chat context."
            : "Document loaded. Ask a question below.";
    }

    // ---- Chat send ----
    private bool CanSendMessage() => IsDocumentLoaded && !IsSending && !string.IsNullOrWhiteSpace(InputText);

    /// <summary>
    /// This check is re-run when InputText, IsSending or IsDocumentLoaded changes.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanSendMessage))]
    private async Task SendMessageAsync()
    {
        // One-time disclosure before this is ever used to send the PDF's text somewhere.
        if (!_ensureConsent()) return;

        if (string.IsNullOrWhiteSpace(ApiKey))
        {
            SetStatus("Enter an API key for your chosen provider first.", isError: true);
            return;
        }

        var question = InputText.Trim();
        InputText = "";
        // The question is added before the request, so the history sent below ends with it.
        Messages.Add(new ChatMessage("user", question));
        // Send stays disabled until the finally block clears this.
        IsSending = true;

        // Persist the key/provider for the next session.
        _aiStore.Save(new AiChatSettings(SelectedProvider, BaseUrl, ApiKey, Model));

        try
        {
            // Settings were saved before this call, so they persist even if the call fails.
            IChatProvider provider = ChatProviderFactory.Create(SelectedProvider, BaseUrl, ApiKey, Model);
            // The document goes into the system prompt; the full visible history follows it.
            var system =
                "You are a helpful assistant answering questions about the PDF document below. " +
                "Only use information from the document; if the answer isn't in it, say so.\n\n" +
                "---DOCUMENT START---\n" + ExtractedText + "\n---DOCUMENT END---";

            // Every send repeats the document and the whole history, including earlier error
            // replies. The request can't be cancelled.
            var answer = await provider.SendAsync(system, Messages.ToList(), CancellationToken.None);
            Messages.Add(new ChatMessage("assistant", answer));
        }
        catch (AiProviderException ex)
        {
            // Failures show up as assistant messages in the chat, not in the status line.
            Messages.Add(new ChatMessage("assistant", "⚠ " + ex.Message));
        }
        catch (Exception ex)
        {
            Messages.Add(new ChatMessage("assistant", "⚠ Something went wrong: " + ex.Message));
        }
        finally
        {
            IsSending = false;
        }
    }
}
