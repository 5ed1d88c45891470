using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using SixLabors.ImageSharp.PixelFormats;
using WinSize = System.Windows.Size;

namespace LocalPDFKit.Services;

/// <summary>
/// MatchImage sizes each page to its image; FitA4 places the image on an A4 page.
/// </summary>
public enum ImagePageSizeMode { MatchImage, FitA4 }
public enum ImagePageOrientation { Auto, Portrait, Landscape }

/// <summary>Margin is in points; Lossless embeds the images at full quality.</summary>
public sealed record ImageToPdfOptions(ImagePageSizeMode SizeMode, ImagePageOrientation Orientation, double Margin, bool Lossless);

public interface IImageToPdfService
{
    /// <summary>
    /// Writes one PDF from the images in list order; progress reports as an int.
    /// </summary>
    void Convert(IReadOnlyList<string> imagePaths, string outputPath, ImageToPdfOptions options,
                 IProgress<int> progress, CancellationToken ct);
}
