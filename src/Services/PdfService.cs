/*
 * Edits whole PDFs with PdfSharpCore: merging, splitting, reordering, rotating, passwords,
 * metadata, and stamping page numbers and watermarks. Each operation opens its input, works in
 * memory and saves only at the end, so a failure or cancellation leaves no output. Split's
 * separate files are the exception, because they are written one range at a time. Pages are chosen
 * by 0-based index throughout: ParsePageRanges turns user text into the ranges Split takes, and
 * SavePages copies the chosen pages into a fresh document.
 */
using LocalPDFKit.Models;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;

namespace LocalPDFKit.Services;

public enum WatermarkPlacement { Diagonal, Center, TopCenter, BottomCenter }
public enum PageNumberPosition { TopLeft, TopCenter, TopRight, BottomLeft, BottomCenter, BottomRight }

public sealed record PdfMetadata(string? Title, string? Author, string? Subject, string? Keywords, string? Creator);
/// <summary>Opacity runs from 0 (invisible) to 1 (solid).</summary>
public sealed record WatermarkOptions(string Text, double FontSize, double Opacity, WatermarkPlacement Placement);
/// <summary>Format may hold {page} and {total}; the first page is numbered StartNumber.</summary>
public sealed record PageNumberOptions(PageNumberPosition Position, string Format, double FontSize, int StartNumber);

/// <summary>Core PDF operations.</summary>
public interface IPdfService
{
    int GetPageCount(string path, string? password = null);
    bool IsEncrypted(string path);
    PdfMetadata GetMetadata(string path, string? password = null);

    /// <summary>Merge <paramref name="files"/> (in order) into <paramref name="outputPath"/>.</summary>
    void Merge(IReadOnlyList<string> files, string outputPath, IProgress<int>? progress, CancellationToken ct);

    /// <summary>Split by 0-based inclusive page ranges; one output file per range unless <paramref name="combineIntoOne"/>.</summary>
    void Split(string input, IReadOnlyList<(int from, int to)> ranges, bool combineIntoOne,
               string outputPathOrFolder, string? password, IProgress<int>? progress, CancellationToken ct);

    void RotatePages(string input, string output, ISet<int> zeroBasedPages, int angle, string? password = null);
    void OrganizePages(string input, string output, IReadOnlyList<int> newOrderZeroBased, string? password = null);
    void Protect(string input, string output, string userPassword, string? ownerPassword, string? currentPassword = null);
    void Unlock(string input, string output, string password);
    void SetMetadata(string input, string output, PdfMetadata metadata, string? password);
    void Annotate(string input, string output, WatermarkOptions watermark, PageNumberOptions pageNumbers,
                  string? password, IProgress<int>? progress, CancellationToken ct);
}

/// <summary>PdfSharpCore implementation of <see cref="IPdfService"/>.</summary>
public sealed class PdfService : IPdfService
{
    /// <summary>
    /// Inset in points, half an inch, between the page edge and the text that Annotate draws.
    /// </summary>
    private const double Margin = 36;

    /// <summary>Parses "1-2, 4, 5-" into 0-based inclusive ranges; "5-" runs to the last page.</summary>
    public static IReadOnlyList<(int from, int to)> ParsePageRanges(string spec, int pageCount)
    {
        var ranges = new List<(int from, int to)>();
        // Empty parts are dropped, so an empty spec gives an empty list; overlapping or repeated
        // ranges are kept as written.
        foreach (string part in spec.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            // Splitting at the first dash only means that "3-4-5" leaves "4-5" as the end, which
            // fails to parse.
            string[] ends = part.Split('-', 2, StringSplitOptions.TrimEntries);
            // A lone number is a one-page range, and an empty end means the last page. With 7
            // pages, "1-2, 4, 5-" gives (0,1), (3,3), (4,6).
            string last = ends.Length == 1 ? ends[0] : ends[1] == "" ? pageCount.ToString() : ends[1];
            // A missing start such as "-3", a page 0, an end past pageCount or a reversed range
            // all throw.
            if (!int.TryParse(ends[0], out int from) || !int.TryParse(last, out int to) || from < 1 || to > pageCount || from > to)
                throw new FormatException($"Invalid page range \"{part}\".");
            ranges.Add((from - 1, to - 1));
        }
        return ranges;
    }

    /// <summary>The 1-based page numbers the ranges cover, in order.</summary>
    public static IReadOnlyList<int> ExpandRanges(IReadOnlyList<(int from, int to)> ranges)
        => ranges.SelectMany(r => Enumerable.Range(r.from + 1, r.to - r.from + 1)).ToList();

    public int GetPageCount(string path, string? password = null)
    {
        using var doc = PdfReader.Open(path, password, PdfDocumentOpenMode.InformationOnly);
        return doc.PageCount;
    }

    public bool IsEncrypted(string path)
    {
        try
        {
            // Opened with no password; any PdfReaderException is reported as encrypted, while
            // other exceptions reach the caller.
            using var doc = PdfReader.Open(path, PdfDocumentOpenMode.InformationOnly);
            return false;
        }
        catch (PdfReaderException)
        {
            return true;
        }
    }

    public PdfMetadata GetMetadata(string path, string? password = null)
    {
        using var doc = PdfReader.Open(path, password, PdfDocumentOpenMode.InformationOnly);
        var info = doc.Info;
        return new PdfMetadata(info.Title, info.Author, info.Subject, info.Keywords, info.Creator);
    }

    public void Merge(IReadOnlyList<string> files, string outputPath, IProgress<int>? progress, CancellationToken ct)
    {
        using var output = new PdfDocument();
        for (int i = 0; i < files.Count; i++)
        {
            ct.ThrowIfCancellationRequested();
            // Import mode lets pages be copied into another document; the inputs are opened
            // without a password.
            using var input = PdfReader.Open(files[i], PdfDocumentOpenMode.Import);
            foreach (PdfPage page in input.Pages) output.AddPage(page);
            // Progress counts files, not pages: with 4 files it reports 25, 50, 75, 100.
            progress?.Report((i + 1) * 100 / files.Count);
        }
        output.Save(outputPath);
    }

    public void Split(string input, IReadOnlyList<(int from, int to)> ranges, bool combineIntoOne,
                      string outputPathOrFolder, string? password, IProgress<int>? progress, CancellationToken ct)
    {
        using var source = PdfReader.Open(input, password, PdfDocumentOpenMode.Import);
        if (combineIntoOne)
        {
            // ExpandRanges yields 1-based numbers, hence the - 1. In this mode outputPathOrFolder
            // is a file path, cancellation is not checked and progress jumps straight to 100.
            SavePages(source, ExpandRanges(ranges).Select(p => p - 1), outputPathOrFolder);
            progress?.Report(100);
            return;
        }
        Directory.CreateDirectory(outputPathOrFolder);
        string name = Path.GetFileNameWithoutExtension(input);
        for (int i = 0; i < ranges.Count; i++)
        {
            ct.ThrowIfCancellationRequested();
            var (from, to) = ranges[i];
            SavePages(source, Enumerable.Range(from, to - from + 1),
                      Path.Combine(outputPathOrFolder, $"{name}_pages_{from + 1}-{to + 1}.pdf"));
            progress?.Report((i + 1) * 100 / ranges.Count);
        }
    }

    public void RotatePages(string input, string output, ISet<int> zeroBasedPages, int angle, string? password = null)
    {
        using var doc = PdfReader.Open(input, password, PdfDocumentOpenMode.Modify);
        foreach (int i in zeroBasedPages)
            doc.Pages[i].Rotate = (doc.Pages[i].Rotate + angle % 360 + 360) % 360;
        doc.Save(output);
    }

    public void OrganizePages(string input, string output, IReadOnlyList<int> newOrderZeroBased, string? password = null)
    {
        using var source = PdfReader.Open(input, password, PdfDocumentOpenMode.Import);
        // The order list may leave out or repeat pages; each entry becomes one output page.
        SavePages(source, newOrderZeroBased, output);
    }

    public void Protect(string input, string output, string userPassword, string? ownerPassword, string? currentPassword = null)
    {
        // currentPassword opens a source that is already protected.
        using var doc = PdfReader.Open(input, currentPassword, PdfDocumentOpenMode.Modify);
        doc.SecuritySettings.UserPassword = userPassword;
        // Without an owner password, the user password serves as both.
        doc.SecuritySettings.OwnerPassword = ownerPassword ?? userPassword;
        doc.Save(output);
    }

    public void Unlock(string input, string output, string password)
    {
        // No SecuritySettings are set before saving; the password only opens the source.
        using var doc = PdfReader.Open(input, password, PdfDocumentOpenMode.Modify);
        doc.Save(output);
    }

    public void SetMetadata(string input, string output, PdfMetadata metadata, string? password)
    {
        using var doc = PdfReader.Open(input, password, PdfDocumentOpenMode.Modify);
        // Null fields become empty strings, so every field is overwritten and a null clears the
        // existing value.
        doc.Info.Title = metadata.Title ?? "";
        doc.Info.Author = metadata.Author ?? "";
        doc.Info.Subject = metadata.Subject ?? "";
        doc.Info.Keywords = metadata.Keywords ?? "";
        doc.Info.Creator = metadata.Creator ?? "";
        doc.Save(output);
    }

    public void Annotate(string input, string output, WatermarkOptions watermark, PageNumberOptions pageNumbers,
                         string? password, IProgress<int>? progress, CancellationToken ct)
    {
        using var doc = PdfReader.Open(input, password, PdfDocumentOpenMode.Modify);
        var markFont = new XFont("Arial", watermark.FontSize);
        var numberFont = new XFont("Arial", pageNumbers.FontSize);
        // Opacity becomes the truncated alpha byte of a mid-grey brush: 0.3 gives 76.
        var markBrush = new XSolidBrush(XColor.FromArgb((int)(watermark.Opacity * 255), 128, 128, 128));
        XStringFormat numberFormat = pageNumbers.Position switch
        {
            PageNumberPosition.TopLeft => XStringFormats.TopLeft,
            PageNumberPosition.TopCenter => XStringFormats.TopCenter,
            PageNumberPosition.TopRight => XStringFormats.TopRight,
            PageNumberPosition.BottomLeft => XStringFormats.BottomLeft,
            PageNumberPosition.BottomCenter => XStringFormats.BottomCenter,
            _ => XStringFormats.BottomRight
        };
        // Diagonal shares Center's alignment and differs only by the per-page rotation below.
        XStringFormat markFormat = watermark.Placement switch
        {
            WatermarkPlacement.TopCenter => XStringFormats.TopCenter,
            WatermarkPlacement.BottomCenter => XStringFormats.BottomCenter,
            _ => XStringFormats.Center
        };
        int total = doc.PageCount;
        for (int i = 0; i < total; i++)
        {
            ct.ThrowIfCancellationRequested();
            PdfPage page = doc.Pages[i];
            double w = page.Width.Point, h = page.Height.Point;
            // On a 612x792 page the text box is 540x720, starting at (36, 36).
            var inner = new XRect(Margin, Margin, w - 2 * Margin, h - 2 * Margin);
            using XGraphics g = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append);
            // {total} is the page count whatever StartNumber is. With Format "Page {page} of
            // {total}" and StartNumber 1, the third page of 10 gives "Page 3 of 10".
            string number = pageNumbers.Format.Replace("{page}", (pageNumbers.StartNumber + i).ToString())
                                              .Replace("{total}", total.ToString());
            // The number is drawn before the rotation, so it stays level.
            g.DrawString(number, numberFont, XBrushes.Black, inner, numberFormat);
            if (watermark.Placement == WatermarkPlacement.Diagonal)
                g.RotateAtTransform(-Math.Atan2(h, w) * 180 / Math.PI, new XPoint(w / 2, h / 2));
            g.DrawString(watermark.Text, markFont, markBrush, inner, markFormat);
            progress?.Report((i + 1) * 100 / total);
        }
        doc.Save(output);
    }

    /// <summary>Writes the given 0-based pages of source, in that order, to a new file.</summary>
    private static void SavePages(PdfDocument source, IEnumerable<int> pages, string output)
    {
        using var doc = new PdfDocument();
        // Every caller passes a source opened in Import mode, which copying pages into a new
        // document needs; an index may appear more than once.
        foreach (int i in pages) doc.AddPage(source.Pages[i]);
        doc.Save(output);
    }
}
