/*
 * Reads PDFs through Docnet's shared pdfium instance to count pages, measure them, render
 * thumbnails or image files, rebuild compressed copies and extract text. Each method opens its own
 * reader with a scaling that suits the job: 1 for counting, measuring and text, dpi / 72 for image
 * files and compression, and a square pixel bound for thumbnails. All rendering goes through
 * RenderOnWhite, and its bytes become a WPF bitmap, an ImageSharp image, or in Compress a BMP that
 * PdfSharpCore embeds as one full-page picture.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Docnet.Core;
using Docnet.Core.Models;
using Docnet.Core.Readers;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using DocnetDimensions = Docnet.Core.Models.PageDimensions;

namespace LocalPDFKit.Services;

public enum ExportImageFormat { Png, Jpg }
public enum CompressQuality { Low, Medium, High }

public interface IPdfRenderService
{
    int GetPageCount(string path, string? password);
    BitmapSource RenderThumbnail(string path, int pageIndex, int maxDimension, string? password = null);
    (double Width, double Height) GetPageSizePts(string path, int pageIndex, string? password);
    void RenderPageToFile(string path, int pageIndex, string outputFile, ExportImageFormat format, int dpi, string? password = null);
    void Compress(string input, string output, CompressQuality quality, string? password, IProgress<int> progress, CancellationToken ct);
    IReadOnlyList<string> ExtractText(string path, string? password, CancellationToken ct);
}

/// <summary>Docnet (pdfium) implementation of <see cref="IPdfRenderService"/>; DocLib.Instance is shared by the process.</summary>
public sealed class PdfRenderService : IPdfRenderService
{
    public int GetPageCount(string path, string? password)
    {
        using var doc = DocLib.Instance.GetDocReader(path, password, new DocnetDimensions(1));
        return doc.GetPageCount();
    }

    public BitmapSource RenderThumbnail(string path, int pageIndex, int maxDimension, string? password = null)
    {
        // Both bounds are maxDimension, so the page is rendered to fit a square of that many
        // pixels.
        using var doc = DocLib.Instance.GetDocReader(path, password, new DocnetDimensions(maxDimension, maxDimension));
        using var page = doc.GetPageReader(pageIndex);
        int width = page.GetPageWidth();
        // Stride is width * 4 because each Bgra32 pixel takes four bytes.
        var bitmap = BitmapSource.Create(width, page.GetPageHeight(), 96, 96, PixelFormats.Bgra32, null, RenderOnWhite(page), width * 4);
        // Freezing makes the bitmap immutable so it can be handed from a worker thread to the UI
        // thread.
        bitmap.Freeze();
        return bitmap;
    }

    public (double Width, double Height) GetPageSizePts(string path, int pageIndex, string? password)
    {
        using var doc = DocLib.Instance.GetDocReader(path, password, new DocnetDimensions(1));
        using var page = doc.GetPageReader(pageIndex);
        // At scaling 1 the pixel size equals the page size in points, rounded to whole numbers by
        // the int-returning getters.
        return (page.GetPageWidth(), page.GetPageHeight());
    }

    public void RenderPageToFile(string path, int pageIndex, string outputFile, ExportImageFormat format, int dpi, string? password = null)
    {
        // dpi / 72 turns points into pixels: at 150 dpi a 612x792-point page renders at 1275x1650.
        using var doc = DocLib.Instance.GetDocReader(path, password, new DocnetDimensions(dpi / 72.0));
        using var page = doc.GetPageReader(pageIndex);
        using var image = Image.LoadPixelData<Bgra32>(RenderOnWhite(page), page.GetPageWidth(), page.GetPageHeight());
        if (format == ExportImageFormat.Png) image.SaveAsPng(outputFile);
        else image.SaveAsJpeg(outputFile);
    }

    public void Compress(string input, string output, CompressQuality quality, string? password, IProgress<int> progress, CancellationToken ct)
    {
        // Lower quality means fewer pixels per point and stronger JPEG compression; any value past
        // Medium takes the High pair.
        var (dpi, jpegQuality) = quality switch
        {
            CompressQuality.Low => (72, 40),
            CompressQuality.Medium => (110, 60),
            _ => (150, 80)
        };
        using var source = DocLib.Instance.GetDocReader(input, password, new DocnetDimensions(dpi / 72.0));
        using var doc = new PdfDocument();
        int count = source.GetPageCount();
        for (int i = 0; i < count; i++)
        {
            ct.ThrowIfCancellationRequested();
            using var page = source.GetPageReader(i);
            int width = page.GetPageWidth(), height = page.GetPageHeight();
            // Handed on losslessly; the registered image source writes it into the PDF as a JPEG at jpegQuality.
            var bitmap = new MemoryStream();
            using (var image = Image.LoadPixelData<Bgra32>(RenderOnWhite(page), width, height))
                image.SaveAsBmp(bitmap);
            byte[] bytes = bitmap.ToArray();

            PdfPage pdfPage = doc.AddPage();
            // Dividing by the same dpi restores the size in points. A 612-point width at 110 dpi
            // renders as 935 pixels, and 935 * 72 / 110 gives 612 again.
            pdfPage.Width = width * 72.0 / dpi;
            pdfPage.Height = height * 72.0 / dpi;
            using XGraphics g = XGraphics.FromPdfPage(pdfPage);
            using XImage pageImage = XImage.FromImageSource(
                MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes.ImageSource.FromBinary($"page{i}", () => bytes, jpegQuality));
            // The picture fills the page, so the output keeps no text or vector content.
            g.DrawImage(pageImage, 0, 0, pdfPage.Width.Point, pdfPage.Height.Point);
            progress?.Report((i + 1) * 100 / count);
        }
        doc.Save(output);
    }

    public IReadOnlyList<string> ExtractText(string path, string? password, CancellationToken ct)
    {
        using var doc = DocLib.Instance.GetDocReader(path, password, new DocnetDimensions(1));
        var pages = new List<string>();
        for (int i = 0; i < doc.GetPageCount(); i++)
        {
            ct.ThrowIfCancellationRequested();
            using var page = doc.GetPageReader(i);
            // Entry i of the result is the text of page i.
            pages.Add(page.GetText());
        }
        return pages;
    }

    /// <summary>Renders the page to BGRA pixels composited on white, since pdfium leaves the background transparent.</summary>
    private static byte[] RenderOnWhite(IPageReader page)
    {
        byte[] pixels = page.GetImage();
        for (int i = 0; i < pixels.Length; i += 4)
        {
            int alpha = pixels[i + 3];
            for (int c = i; c < i + 3; c++)
                pixels[c] = (byte)(pixels[c] * alpha / 255 + 255 - alpha);
            pixels[i + 3] = 255;
        }
        return pixels;
    }
}
