using LocalPDFKit.Models;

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

    /// <summary>
    /// Pages outside zeroBasedPages keep their rotation; angle is in degrees.
    /// </summary>
    void RotatePages(string input, string output, ISet<int> zeroBasedPages, int angle, string? password = null);
    /// <summary>
    /// The output page sequence follows newOrderZeroBased, indices being 0-based input pages.
    /// </summary>
    void OrganizePages(string input, string output, IReadOnlyList<int> newOrderZeroBased, string? password = null);
    /// <summary>
    /// currentPassword opens an already encrypted input; ownerPassword may be null.
    /// </summary>
    void Protect(string input, string output, string userPassword, string? ownerPassword, string? currentPassword = null);
    /// <summary>
    /// Writes a copy of the input without encryption, opened with password.
    /// </summary>
    void Unlock(string input, string output, string password);
    void SetMetadata(string input, string output, PdfMetadata metadata, string? password);
    /// <summary>
    /// Watermark and page numbers are applied in one pass over the pages.
    /// </summary>
    void Annotate(string input, string output, WatermarkOptions watermark, PageNumberOptions pageNumbers,
                  string? password, IProgress<int>? progress, CancellationToken ct);
}
