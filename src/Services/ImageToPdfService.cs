/*
 * Turns a list of image files into one PDF with a page per image, in list order, and saves it only
 * after every image is placed. Each page is either the image's pixel size plus the margin or an A4
 * sheet. The image is scaled by a single factor to fit inside the margins and is centred.
 */
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using SixLabors.ImageSharp.PixelFormats;

namespace LocalPDFKit.Services;

public enum ImagePageSizeMode { MatchImage, FitA4 }
public enum ImagePageOrientation { Auto, Portrait, Landscape }

/// <summary>Margin is in points; Lossless embeds the images at full quality.</summary>
public sealed record ImageToPdfOptions(ImagePageSizeMode SizeMode, ImagePageOrientation Orientation, double Margin, bool Lossless);

public interface IImageToPdfService
{
    void Convert(IReadOnlyList<string> imagePaths, string outputPath, ImageToPdfOptions options,
                 IProgress<int> progress, CancellationToken ct);
}

/// <summary>Builds the PDF with PdfSharpCore; the registered ImageSharp image source loads each image.</summary>
public sealed class ImageToPdfService : IImageToPdfService
{
    public void Convert(IReadOnlyList<string> imagePaths, string outputPath, ImageToPdfOptions options,
                        IProgress<int> progress, CancellationToken ct)
    {
        using var doc = new PdfDocument();
        double margin = options.Margin;
        for (int i = 0; i < imagePaths.Count; i++)
        {
            // Checked before each image; cancelling throws before Save, so no file is written.
            ct.ThrowIfCancellationRequested();
            using XImage image = XImage.FromImageSource(
                MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes.ImageSource.FromFile(
                    imagePaths[i], options.Lossless ? 100 : 75));
            // Pixels are taken as points, so in MatchImage the scale below works out to 1.
            double iw = image.PixelWidth, ih = image.PixelHeight, pw = iw + 2 * margin, ph = ih + 2 * margin;
            if (options.SizeMode == ImagePageSizeMode.FitA4)
            {
                bool landscape = options.Orientation == ImagePageOrientation.Landscape
                                 || options.Orientation == ImagePageOrientation.Auto && iw > ih;
                (pw, ph) = landscape ? (842, 595) : (595, 842);
            }
            // A 1200x800 image on Auto A4 with a 36-point margin turns the page landscape. The
            // scale is min(770/1200, 523/800) = 0.642, so the image is drawn 770x513 at x 36, y
            // 41. Smaller images are enlarged to fit.
            double scale = Math.Min((pw - 2 * margin) / iw, (ph - 2 * margin) / ih);
            PdfPage page = doc.AddPage();
            page.Width = pw;
            page.Height = ph;
            using XGraphics g = XGraphics.FromPdfPage(page);
            g.DrawImage(image, (pw - iw * scale) / 2, (ph - ih * scale) / 2, iw * scale, ih * scale);
            // Whole percent of images done.
            progress?.Report((i + 1) * 100 / imagePaths.Count);
        }
        doc.Save(outputPath);
    }
}
