/*
 * Decorator over another IPdfService that puts a page-count gate in front of every operation that
 * writes a file, while the three read-only queries go straight to the wrapped service. Each
 * writing method first calls EnsureWithinTrial with the input path and the password that opens
 * that input, and only then delegates with its arguments unchanged. A refused call therefore
 * throws LicenseLimitException before any output is created. The gate counts pages through the
 * same wrapped service that does the work.
 */
using LocalPDFKit.Services;

namespace LocalPDFKit.Licensing;

/// <summary>
/// Wraps the real PDF service and, while unlicensed, refuses to read any PDF of more than
/// <see cref="TrialPageLimit"/> pages. Page count, encryption check and metadata reading pass through.
/// </summary>
public sealed class TrialLimitingPdfService : IPdfService
{
    /// <summary>
    /// Compared with &gt;, so a five-page PDF passes and a six-page one is refused.
    /// </summary>
    private const int TrialPageLimit = 5;

    private readonly IPdfService _inner;
    private readonly ILicenseService _license;

    public TrialLimitingPdfService(IPdfService inner, ILicenseService license)
    {
        _inner = inner;
        _license = license;
    }

    public int GetPageCount(string path, string? password = null) => _inner.GetPageCount(path, password);

    public bool IsEncrypted(string path) => _inner.IsEncrypted(path);

    public PdfMetadata GetMetadata(string path, string? password = null) => _inner.GetMetadata(path, password);

    public void Merge(IReadOnlyList<string> files, string outputPath, IProgress<int>? progress, CancellationToken ct)
    {
        // Each input is checked on its own and without a password, so two five-page files still
        // merge into ten pages in the trial. An input whose page count cannot be read without a
        // password is let through to the inner merge.
        foreach (string file in files)
            EnsureWithinTrial(file, null);
        _inner.Merge(files, outputPath, progress, ct);
    }

    public void Split(string input, IReadOnlyList<(int from, int to)> ranges, bool combineIntoOne,
                      string outputPathOrFolder, string? password, IProgress<int>? progress, CancellationToken ct)
    {
        EnsureWithinTrial(input, password);
        _inner.Split(input, ranges, combineIntoOne, outputPathOrFolder, password, progress, ct);
    }

    public void RotatePages(string input, string output, ISet<int> zeroBasedPages, int angle, string? password = null)
    {
        EnsureWithinTrial(input, password);
        _inner.RotatePages(input, output, zeroBasedPages, angle, password);
    }

    public void OrganizePages(string input, string output, IReadOnlyList<int> newOrderZeroBased, string? password = null)
    {
        EnsureWithinTrial(input, password);
        _inner.OrganizePages(input, output, newOrderZeroBased, password);
    }

    public void Protect(string input, string output, string userPassword, string? ownerPassword, string? currentPassword = null)
    {
        // The current password, not the new user or owner one, is what opens the input for
        // counting.
        EnsureWithinTrial(input, currentPassword);
        _inner.Protect(input, output, userPassword, ownerPassword, currentPassword);
    }

    public void Unlock(string input, string output, string password)
    {
        // Here the unlock password is also the one that opens the encrypted input for counting.
        EnsureWithinTrial(input, password);
        _inner.Unlock(input, output, password);
    }

    public void SetMetadata(string input, string output, PdfMetadata metadata, string? password)
    {
        EnsureWithinTrial(input, password);
        _inner.SetMetadata(input, output, metadata, password);
    }

    public void Annotate(string input, string output, WatermarkOptions watermark, PageNumberOptions pageNumbers,
                         string? password, IProgress<int>? progress, CancellationToken ct)
    {
        EnsureWithinTrial(input, password);
        _inner.Annotate(input, output, watermark, pageNumbers, password, progress, ct);
    }

    /// <summary>
    /// The license is read on every call, so a key entered later lifts the limit at once. A page
    /// count that cannot be read passes, and the inner service reports its own error.
    /// </summary>
    private void EnsureWithinTrial(string path, string? password)
    {
        if (_license.IsLicensed) return;
        int pages;
        try { pages = _inner.GetPageCount(path, password); }
        catch { pages = -1; }
        if (pages > TrialPageLimit)
            throw new LicenseLimitException($"Trial version works with PDFs up to {TrialPageLimit} pages. Enter a license key to remove this limit.");
    }
}
