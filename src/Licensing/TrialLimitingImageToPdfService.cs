/*
 * Decorator over another IImageToPdfService. Convert checks the licence and the image count first,
 * then forwards every argument unchanged to the wrapped service.
 */
using LocalPDFKit.Services;

namespace LocalPDFKit.Licensing;

/// <summary>
/// Wraps the real image-to-PDF service and, while unlicensed, converts at most
/// <see cref="TrialImageLimit"/> images at a time.
/// </summary>
public sealed class TrialLimitingImageToPdfService : IImageToPdfService
{
    private const int TrialImageLimit = 5;

    private readonly IImageToPdfService _inner;
    private readonly ILicenseService _license;

    public TrialLimitingImageToPdfService(IImageToPdfService inner, ILicenseService license)
    {
        _inner = inner;
        _license = license;
    }

    public void Convert(IReadOnlyList<string> imagePaths, string outputPath, ImageToPdfOptions options,
                        IProgress<int> progress, CancellationToken ct)
    {
        // The licence is read on every call. Exactly five images pass and six are refused. The
        // check runs before the inner service touches the output path.
        if (!_license.IsLicensed && imagePaths.Count > TrialImageLimit)
            throw new LicenseLimitException($"Trial version converts up to {TrialImageLimit} images at a time. Enter a license key to remove this limit.");
        _inner.Convert(imagePaths, outputPath, options, progress, ct);
    }
}
