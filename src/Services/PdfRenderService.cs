using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Docnet.Core;
using Docnet.Core.Models;
using Docnet.Core.Readers;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;
using Color = System.Windows.Media.Color;
using DocnetDimensions = Docnet.Core.Models.PageDimensions;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using WinSize = System.Windows.Size;

namespace LocalPDFKit.Services;

public enum ExportImageFormat { Png, Jpg }
public enum CompressQuality { Low, Medium, High }

public interface IPdfRenderService
{
    /// <summary>
    /// Every member takes the password used to open an encrypted file.
    /// </summary>
    int GetPageCount(string path, string? password);
    /// <summary>
    /// The rendered image's larger side is bounded by maxDimension.
    /// </summary>
    BitmapSource RenderThumbnail(string path, int pageIndex, int maxDimension, string? password = null);
    (double Width, double Height) GetPageSizePts(string path, int pageIndex, string? password);
    /// <summary>
    /// Writes one page as PNG or JPG at the given resolution in dots per inch.
    /// </summary>
    void RenderPageToFile(string path, int pageIndex, string outputFile, ExportImageFormat format, int dpi, string? password = null);
    void Compress(string input, string output, CompressQuality quality, string? password, IProgress<int> progress, CancellationToken ct);
    /// <summary>
    /// Returns one string per page in page order.
    /// </summary>
    IReadOnlyList<string> ExtractText(string path, string? password, CancellationToken ct);
}
