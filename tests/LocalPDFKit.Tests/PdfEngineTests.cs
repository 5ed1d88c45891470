/*
 * Exercises the PDF engine and renderer directly on generated sample PDFs: page-range parsing,
 * merge, split, rotate, reorder, password protection, watermark and page numbers, metadata,
 * rendering to images, compression and text extraction. Most checks read the result back through
 * ExtractText, GetPageCount or PdfSharpCore rather than trusting the writer.
 */
using LocalPDFKit.Services;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

namespace LocalPDFKit.Tests;

public class PdfEngineTests
{
    private readonly IPdfService _pdf = new PdfService();
    private readonly IPdfRenderService _render = new PdfRenderService();
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own folder and same-named
    /// samples never clash.
    /// </summary>
    private readonly string _dir = TestEnvironment.NewFolder();

    /// <summary>
    /// Writes a sample whose page text is the label followed by "page N", which is what the text
    /// assertions look for.
    /// </summary>
    private string Sample(string name, int pages, string label = "Doc") => TestEnvironment.SamplePdf(Out(name), pages, label);

    private string Out(string name) => Path.Combine(_dir, name);

    [Fact]
    public void ParsedRangesExpandToPageNumbers()
    {
        // "5-" is open-ended and runs to the page count 6, so the ranges 1-2, 4 and 5-6 expand to
        // 1, 2, 4, 5, 6.
        var ranges = PdfService.ParsePageRanges("1-2, 4, 5-", 6);
        Assert.Equal(new[] { 1, 2, 4, 5, 6 }, PdfService.ExpandRanges(ranges));
    }

    [Theory]
    [InlineData("0")]
    [InlineData("7")]
    [InlineData("3-2")]
    [InlineData("x-4")]
    public void BadRangeThrowsNamingThePart(string part)
    {
        // Each part is invalid for a six-page document: 0 and 7 lie outside 1..6, 3-2 runs
        // backwards and x-4 is not a number. The error must quote the offending part.
        var ex = Assert.Throws<FormatException>(() => PdfService.ParsePageRanges("1, " + part, 6));
        Assert.Contains(part, ex.Message);
    }

    [Fact]
    public void MergeJoinsPagesInFileOrder()
    {
        _pdf.Merge(new[] { Sample("a.pdf", 3, "A"), Sample("b.pdf", 2, "B") }, Out("m.pdf"), null, default);
        var text = _render.ExtractText(Out("m.pdf"), null, default);
        Assert.Equal(5, text.Count);
        // The three pages of A come first, so index 3 is the first page of B.
        Assert.Contains("B page 1", text[3]);
    }

    [Fact]
    public void SplitCombinesRangesIntoOneFile()
    {
        _pdf.Split(Sample("s.pdf", 5), PdfService.ParsePageRanges("1-2,5", 5), true, Out("c.pdf"), null, null, default);
        Assert.Equal(3, _pdf.GetPageCount(Out("c.pdf")));
    }

    [Fact]
    public void SplitWritesOneFilePerRange()
    {
        string folder = Out("parts");
        _pdf.Split(Sample("s.pdf", 5), PdfService.ParsePageRanges("1-2,4-5", 5), false, folder, null, null, default);
        // Parts are named after the input's stem and their range. The names are sorted because
        // GetFiles returns them in no fixed order.
        Assert.Equal(new[] { "s_pages_1-2.pdf", "s_pages_4-5.pdf" },
            Directory.GetFiles(folder).Select(Path.GetFileName).Order());
        Assert.Equal(2, _pdf.GetPageCount(Path.Combine(folder, "s_pages_4-5.pdf")));
    }

    [Fact]
    public void RotateTurnsOnlyListedPages()
    {
        _pdf.RotatePages(Sample("r.pdf", 2), Out("rot.pdf"), new HashSet<int> { 0 }, 90);
        using var doc = PdfReader.Open(Out("rot.pdf"), PdfDocumentOpenMode.ReadOnly);
        // Page indexes are zero-based, so only the first page gets 90 and the second keeps 0.
        Assert.Equal((90, 0), (doc.Pages[0].Rotate, doc.Pages[1].Rotate));
    }

    [Fact]
    public void OrganizeWritesPagesInGivenOrder()
    {
        // The zero-based order {2, 0} keeps only two pages, with the original third page first.
        _pdf.OrganizePages(Sample("o.pdf", 3), Out("org.pdf"), new[] { 2, 0 });
        var text = _render.ExtractText(Out("org.pdf"), null, default);
        Assert.Equal(2, text.Count);
        Assert.Contains("page 3", text[0]);
    }

    [Fact]
    public void ProtectThenUnlock()
    {
        _pdf.Protect(Sample("p.pdf", 3), Out("prot.pdf"), "secret123", null);
        Assert.True(_pdf.IsEncrypted(Out("prot.pdf")));
        Assert.Equal(3, _pdf.GetPageCount(Out("prot.pdf"), "secret123"));
        _pdf.Unlock(Out("prot.pdf"), Out("open.pdf"), "secret123");
        Assert.False(_pdf.IsEncrypted(Out("open.pdf")));
    }

    [Fact]
    public void RendererCountsProtectedPagesWithPassword()
    {
        _pdf.Protect(Sample("p.pdf", 3), Out("prot.pdf"), "secret123", null);
        Assert.Equal(3, _render.GetPageCount(Out("prot.pdf"), "secret123"));
    }

    [Fact]
    public void AnnotateDrawsWatermarkAndPageNumbers()
    {
        _pdf.Annotate(Sample("n.pdf", 3), Out("ann.pdf"), new WatermarkOptions("DRAFT", 40, 0.2, WatermarkPlacement.Diagonal),
            new PageNumberOptions(PageNumberPosition.BottomCenter, "{page} / {total}", 11, 5), null, null, default);
        var text = _render.ExtractText(Out("ann.pdf"), null, default);
        Assert.Contains("DRAFT", text[0]);
        // With numbering starting at 5, the third page reads 7, while {total} stays the real count
        // of 3.
        Assert.Contains("7 / 3", text[2]);
    }

    [Fact]
    public void MetadataRoundTrips()
    {
        var meta = new PdfMetadata("Title", "Author", "Subject", "a,b", "Creator");
        _pdf.SetMetadata(Sample("d.pdf", 1), Out("meta.pdf"), meta, null);
        Assert.Equal(meta, _pdf.GetMetadata(Out("meta.pdf")));
    }

    [Theory]
    [InlineData(ExportImageFormat.Png)]
    [InlineData(ExportImageFormat.Jpg)]
    public void PageRendersToImageAtDpi(ExportImageFormat format)
    {
        string file = Out("page." + format);
        _render.RenderPageToFile(Sample("e.pdf", 1), 0, file, format, 144);
        var (width, _) = _render.GetPageSizePts(Out("e.pdf"), 0, null);
        using var image = Image.Load<Rgba32>(file);
        // 144 dpi is twice the 72 points per inch of PDF user space, so the pixel width should be
        // the point width times two, within 2 pixels. The corner pixel checks for a white
        // background.
        Assert.Equal(width * 2, image.Width, 2.0);
        Assert.Equal(new Rgba32(255, 255, 255), image[0, 0]);
    }

    [Fact]
    public void CompressKeepsPagesAndSizes()
    {
        _render.Compress(Sample("big.pdf", 3), Out("small.pdf"), CompressQuality.Low, null, new Progress<int>(), default);
        Assert.Equal(3, _pdf.GetPageCount(Out("small.pdf")));
        // Page index 2, the last page, must keep its point size after compression.
        Assert.Equal(_render.GetPageSizePts(Out("big.pdf"), 2, null), _render.GetPageSizePts(Out("small.pdf"), 2, null));
        // Pages go in as JPEGs: three mostly white A4 pages at 72 dpi stay far below their raw bitmaps (about 2 MB each).
        Assert.True(new FileInfo(Out("small.pdf")).Length < 100_000);
    }

    [Fact]
    public void ExtractTextGivesOneStringPerPage()
    {
        var text = _render.ExtractText(Sample("t.pdf", 2), null, default);
        Assert.Equal(new[] { "Doc page 1", "Doc page 2" }, text.Select(t => t.Trim()));
    }
}
