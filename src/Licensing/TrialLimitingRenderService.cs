using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Media.Imaging;
using LocalPDFKit.Services;

namespace LocalPDFKit.Licensing;

/// <summary>
/// Wraps the app's real render service and enforces the unlicensed (trial) limits:
/// compress/text extraction only when the document has at most <see cref="TrialPageLimit"/>
/// pages, and export only the first <see cref="TrialPageLimit"/> pages.
/// Page count, thumbnails and page sizes are passed through unchanged.
/// </summary>
public sealed class TrialLimitingRenderService : IPdfRenderService
{
    /// <summary>
    /// Page cap shared by every trial gate below. Exports allow page indices 0 through 4, and
    /// compress or text extraction allow documents of at most 5 pages.
    /// </summary>
    private const int TrialPageLimit = 5;

    private readonly IPdfRenderService _inner;
    private readonly ILicenseService _license;

    public TrialLimitingRenderService(IPdfRenderService inner, ILicenseService license)
    {
        _inner = inner;
        _license = license;
    }

    /// <summary>
    /// Read on every call rather than cached, so entering a key lifts the limits on the next
    /// operation.
    /// </summary>
    private bool Limited => !_license.IsLicensed;

    public int GetPageCount(string path, string? password) => _inner.GetPageCount(path, password);

    public BitmapSource RenderThumbnail(string path, int pageIndex, int maxDimension, string? password)
        => _inner.RenderThumbnail(path, pageIndex, maxDimension, password);

    public (double Width, double Height) GetPageSizePts(string path, int pageIndex, string? password)
        => _inner.GetPageSizePts(path, pageIndex, password);

    public void RenderPageToFile(string path, int pageIndex, string outputFile, ExportImageFormat format, int dpi, string? password)
    {
        // pageIndex is zero-based, so index 5 is the sixth page and is the first one refused.
        if (Limited && pageIndex >= TrialPageLimit)
            throw new LicenseLimitException($"Trial version exports the first {TrialPageLimit} pages only. Enter a license key to remove this limit.");
        _inner.RenderPageToFile(path, pageIndex, outputFile, format, dpi, password);
    }

    public void Compress(string input, string output, CompressQuality quality, string? password, IProgress<int>? progress, CancellationToken ct)
    {
        if (Limited)
        {
            int pages;
            // A page count that cannot be read becomes -1, which is below the cap, so the inner
            // service handles that file and raises its own error if it fails.
            try { pages = _inner.GetPageCount(input, password); }
            catch { pages = -1; }
            // Exactly 5 pages still passes; the check is strictly greater than the cap.
            if (pages > TrialPageLimit)
                throw new LicenseLimitException($"Trial version works with PDFs up to {TrialPageLimit} pages. Enter a license key to remove this limit.");
        }
        _inner.Compress(input, output, quality, password, progress, ct);
    }

    public IReadOnlyList<string> ExtractText(string path, string? password, CancellationToken ct)
    {
        // Same page-count gate as compress: over the trial page cap, text extraction is refused
        // until a license is entered. PDFs whose page count cannot be read pass through to the
        // inner service unchanged.
        if (Limited)
        {
            int pages;
            try { pages = _inner.GetPageCount(path, password); }
            catch { pages = -1; }
            if (pages > TrialPageLimit)
                throw new LicenseLimitException($"Trial version works with PDFs up to {TrialPageLimit} pages. Enter a license key to remove this limit.");
        }
        return _inner.ExtractText(path, password, ct);
    }
}
