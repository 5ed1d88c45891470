/*
 * Compresses the first selected PDF through the render service into a new file, resolved from the
 * input path with a "_compressed" suffix, and then reports how much smaller it got. DoProcess does
 * the work and writes the before-and-after sizes into StatusText, and DescribeOutput returns that
 * same text as the completion message.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using LocalPDFKit.Models;
using LocalPDFKit.Services;

namespace LocalPDFKit.ViewModels;

public partial class CompressViewModel : SinglePdfToolViewModelBase
{
    private readonly IPdfRenderService _render;

    public CompressViewModel(IDialogService dialogs, ISettingsService settings, IPdfService pdf,
        IPdfRenderService render) : base(dialogs, settings, pdf, render)
    {
        _render = render;
    }

    public override string Title => "Compress PDF";
    public override string Description => "Reduce file size by flattening pages to images. Text will no longer be selectable.";
    public override string IconKey => "IconCompress";
    public override string ButtonText => "Compress";

    [ObservableProperty]
    private CompressQuality _quality = CompressQuality.Medium;

    protected override string DoProcess(IProgress<int> progress, CancellationToken ct)
    {
        if (Files.Count == 0)
            throw new InvalidOperationException("Select a PDF file first.");

        var input = Files[0].FullPath;
        var originalSize = new FileInfo(input).Length;
        var output = ResolveOutputFile(input, "_compressed", ".pdf");

        _render.Compress(input, output, Quality, GetPassword(), progress, ct);

        var newSize = new FileInfo(output).Length;
        // For example, 1,000,000 bytes shrinking to 400,000 gives 60. A zero-byte input reports 0
        // instead of dividing by zero, and an output larger than the input gives a negative
        // percentage.
        var saved = originalSize > 0 ? 100.0 * (originalSize - newSize) / originalSize : 0;
        StatusText = $"Done — {PdfFileItem.FormatSize(originalSize)}  →  {PdfFileItem.FormatSize(newSize)}  ({saved:0}% smaller)";
        return output;
    }

    protected override string DescribeOutput(string output) => StatusText;
}
