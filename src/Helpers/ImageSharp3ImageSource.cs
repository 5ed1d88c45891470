using System;
using System.IO;
using SixLabors.ImageSharp;
using Img = SixLabors.ImageSharp.Image;
using SixLabors.ImageSharp.Formats.Bmp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes;

namespace LocalPDFKit.Helpers;

/// <summary>
/// A MigraDoc ImageSource backend built on ImageSharp. The impl stores a stream factory
/// so it can load the bitmap again for each output format without rewinding a caller's
/// consumed stream. SaveAsJpeg composites onto white at the requested quality (default 75);
/// SaveAsPdfBitmap writes a 32-bit BMP with transparency. Transparent is true only when the
/// decoded pixel format reports an alpha channel; ImageSharp 2.1 reports none for a decoded image.
/// </summary>
public sealed class ImageSharp3ImageSource : ImageSource
{
    public static void Register() => ImageSourceImpl = new ImageSharp3ImageSource();

    /// <summary>
    /// Each format call reopens the file, so the file must still exist when the document is
    /// rendered.
    /// </summary>
    protected override IImageSource FromFileImpl(string name, int? quality = 75)
        => FromStreamImpl(name, () => File.OpenRead(name), quality);

    protected override IImageSource FromBinaryImpl(string name, Func<byte[]> bytes, int? quality = 75)
        => FromStreamImpl(name, () => new MemoryStream(bytes()), quality);

    protected override IImageSource FromStreamImpl(string name, Func<Stream> stream, int? quality = 75)
        => new Impl(name, stream, quality ?? 75);

    private sealed class Impl : IImageSource
    {
        private readonly Func<Stream> _streamFactory;
        private readonly int _quality;

        public Impl(string name, Func<Stream> streamFactory, int quality)
        {
            Name = name;
            _quality = quality;
            _streamFactory = streamFactory;

            using Stream s = streamFactory();
            using Img probe = Img.Load(s);
            Width = probe.Width;
            Height = probe.Height;
            Transparent = probe.PixelType.AlphaRepresentation is PixelAlphaRepresentation.Associated or PixelAlphaRepresentation.Unassociated;
        }

        public int Width { get; }
        public int Height { get; }
        public string Name { get; }
        public bool Transparent { get; }

        public void SaveAsJpeg(MemoryStream ms)
        {
            using Stream src = _streamFactory();
            using Img loaded = Img.Load(src);
            using Image<Rgba32> rgba = loaded.CloneAs<Rgba32>();
            // JPEG has no alpha channel, so transparent pixels are flattened onto white instead of
            // black.
            rgba.Mutate(x => x.BackgroundColor(Color.White));
            rgba.SaveAsJpeg(ms, new JpegEncoder { Quality = _quality });
        }

        public void SaveAsPdfBitmap(MemoryStream ms)
        {
            using Stream src = _streamFactory();
            using Img loaded = Img.Load(src);
            // The BMP is 32-bit so the alpha channel survives for transparent images.
            loaded.SaveAsBmp(ms, new BmpEncoder
            {
                BitsPerPixel = BmpBitsPerPixel.Pixel32,
                SupportTransparency = true
            });
        }
    }
}
