/*
 * Tests the tool view models as the main view model builds them, plus settings persistence and the
 * licence caption. All of it goes through the commands and properties the UI binds to. Each test
 * instance works in its own new folder.
 */
using LocalPDFKit.Services;
using LocalPDFKit.ViewModels;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

namespace LocalPDFKit.Tests;

public class ViewModelTests
{
    private readonly string _dir = TestEnvironment.NewFolder();

    [Fact]
    public async Task CompressWritesBesideTheInputWithoutOverwriting()
    {
        var compress = (CompressViewModel)TestEnvironment.BuildMainViewModel().Tools[0];
        compress.AddFilesCommand.Execute(new[] { TestEnvironment.SamplePdf(Path.Combine(_dir, "report.pdf"), 2) });

        await compress.ProcessCommand.ExecuteAsync(null);
        Assert.False(compress.IsError, compress.StatusText);
        // Status must read "Done — old size → new size (N% smaller)". The percentage may be
        // negative when the output is larger.
        Assert.Matches(@"^Done — .+  →  .+  \(-?\d+% smaller\)$", compress.StatusText);
        Assert.True(File.Exists(Path.Combine(_dir, "report_compressed.pdf")));

        // A second run must not overwrite: the existing output moves the new name to " (2)".
        await compress.ProcessCommand.ExecuteAsync(null);
        Assert.True(File.Exists(Path.Combine(_dir, "report_compressed (2).pdf")));
    }

    [Fact]
    public async Task ProcessWithoutFileShowsError()
    {
        var compress = TestEnvironment.BuildMainViewModel().Tools[0];
        await compress.ProcessCommand.ExecuteAsync(null);
        Assert.True(compress.IsError);
        // With no file added, Process reports an error in the status instead of throwing.
        Assert.Equal("Select a PDF file first.", compress.StatusText);
    }

    [Fact]
    public async Task ImagesToPdfFollowsTheListOrder()
    {
        string wide = Path.Combine(_dir, "wide.png"), tall = Path.Combine(_dir, "tall.jpg");
        using (var image = new Image<Rgba32>(300, 100)) image.SaveAsPng(wide);
        using (var image = new Image<Rgba32>(100, 300)) image.SaveAsJpeg(tall);
        var images = (ImagesToPdfViewModel)TestEnvironment.BuildMainViewModel().Tools[1];
        images.Orientation = ImagePageOrientation.Auto;
        images.AddFilesCommand.Execute(new[] { wide, tall });
        // Moving the second file up puts the tall JPEG first, so the output is named tall.pdf and,
        // with Auto orientation, its first page is portrait.
        images.MoveUpCommand.Execute(images.Files[1]);

        await images.ProcessCommand.ExecuteAsync(null);
        Assert.False(images.IsError, images.StatusText);
        var render = new PdfRenderService();
        string output = Path.Combine(_dir, "tall.pdf");
        Assert.Equal(2, render.GetPageCount(output, null));
        var (width, height) = render.GetPageSizePts(output, 0, null);
        Assert.True(height > width);
    }

    [Fact]
    public void SettingsSurviveSaveAndLoad()
    {
        var settings = new SettingsService();
        // Both instances use the same settings storage, so the second Load sees what the first
        // Save wrote.
        settings.Load();
        settings.Current.Theme = "Dark";
        settings.Current.AcceptedEulaVersion = "1.3";
        settings.Save();

        var reloaded = new SettingsService();
        reloaded.Load();
        Assert.Equal(("Dark", "1.3"), (reloaded.Current.Theme, reloaded.Current.AcceptedEulaVersion));
    }

    [Fact]
    public void LicenceTextIsReadAgainAfterTheLicenceWindow()
    {
        int opened = 0;
        // The callback replaces opening the licence window and only counts calls.
        var main = TestEnvironment.BuildMainViewModel(() => opened++);
        var changed = new List<string?>();
        main.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        // Expects an unlicensed machine, since the caption would otherwise start with "Licensed:".
        Assert.Matches(@"^Trial: \d+ days left$", main.LicenseText);
        main.OpenLicenseCommand.Execute(null);
        Assert.Equal(1, opened);
        Assert.Contains(nameof(MainViewModel.LicenseText), changed);
    }
}
