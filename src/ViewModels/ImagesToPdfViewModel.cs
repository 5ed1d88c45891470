/*
 * Builds one PDF from a list of image files. The user can reorder the list with MoveUp and
 * MoveDown, and the images are passed to the image-to-PDF service in that order. Page size mode,
 * orientation, margin and the lossless flag are read only when processing starts and bundled into
 * one options object. The output path comes from the first image's path with no suffix and a .pdf
 * extension.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LocalPDFKit.Models;
using LocalPDFKit.Services;

namespace LocalPDFKit.ViewModels;

public partial class ImagesToPdfViewModel : ToolViewModelBase
{
    private readonly IImageToPdfService _imagesToPdf;

    public ImagesToPdfViewModel(IDialogService dialogs, ISettingsService settings, IPdfService pdf,
        IImageToPdfService imagesToPdf) : base(dialogs, settings, pdf)
    {
        _imagesToPdf = imagesToPdf;
    }

    public override string Title => "Images to PDF";
    public override string Description => "Convert one or more images (JPG, PNG, WebP, BMP, TIFF) into a single PDF.";
    public override string IconKey => "IconPhoto";
    public override string ButtonText => "Create PDF";

    public override string AcceptedExtensions => ".jpg;.jpeg;.png;.webp;.bmp;.gif;.tif;.tiff";
    public override string FileDialogFilter =>
        "Image files (*.jpg;*.jpeg;*.png;*.webp;*.bmp;*.gif;*.tif;*.tiff)|*.jpg;*.jpeg;*.png;*.webp;*.bmp;*.gif;*.tif;*.tiff";
    public override bool AllowMultipleFiles => true;
    public override string DropHint => "Drag & drop images here, or";

    [ObservableProperty] private ImagePageSizeMode _pageSizeMode = ImagePageSizeMode.FitA4;
    [ObservableProperty] private ImagePageOrientation _orientation = ImagePageOrientation.Portrait;
    [ObservableProperty] private double _margin = 24;
    [ObservableProperty] private bool _lossless;

    [RelayCommand]
    private void MoveUp(PdfFileItem? item)
    {
        if (item is null) return;
        var i = Files.IndexOf(item);
        // IndexOf gives -1 for an item not in the list, so the i > 0 check skips both a missing
        // item and the first one.
        if (i > 0) Files.Move(i, i - 1);
    }

    [RelayCommand]
    private void MoveDown(PdfFileItem? item)
    {
        if (item is null) return;
        var i = Files.IndexOf(item);
        // The last item has nowhere further down to go, so nothing moves.
        if (i < Files.Count - 1) Files.Move(i, i + 1);
    }

    protected override string DoProcess(IProgress<int> progress, CancellationToken ct)
    {
        if (Files.Count == 0)
            throw new InvalidOperationException("Add at least one image.");

        var opts = new ImageToPdfOptions(PageSizeMode, Orientation, Margin, Lossless);
        var output = ResolveOutputFile(Files[0].FullPath, "", ".pdf");
        // The list order becomes the page order of the PDF, so any reordering done with MoveUp and
        // MoveDown carries through to the output.
        var images = Files.Select(f => f.FullPath).ToList();
        _imagesToPdf.Convert(images, output, opts, progress, ct);
        return output;
    }
}
