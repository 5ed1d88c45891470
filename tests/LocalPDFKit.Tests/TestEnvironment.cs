using System.Runtime.CompilerServices;
using LocalPDFKit.Ai;
using LocalPDFKit.Helpers;
using LocalPDFKit.Licensing;
using LocalPDFKit.Services;
using LocalPDFKit.ViewModels;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using Xunit;

// The trial store and the settings file are one per profile, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LocalPDFKit.Tests;

internal static class TestEnvironment
{
    /// <summary>
    /// Settings, trial and licence files go to a fresh folder, never to the real profile (on Linux
    /// LocalApplicationData and ApplicationData follow these variables). Images load through the
    /// project's ImageSharp source, as at start.
    /// </summary>
    [ModuleInitializer]
    internal static void Init()
    {
        string root = Path.Combine(Path.GetTempPath(), "LocalPDFKit.Tests." + Guid.NewGuid().ToString("N"));
        foreach (var (variable, folder) in new[] { ("XDG_DATA_HOME", "data"), ("XDG_CONFIG_HOME", "config") })
        {
            // GetFolderPath gives "" for a folder that does not exist.
            Environment.SetEnvironmentVariable(variable, Directory.CreateDirectory(Path.Combine(root, folder)).FullName);
        }
        ImageSharp3ImageSource.Register();
    }

    /// <summary>A new empty folder for one test's files.</summary>
    internal static string NewFolder()
    {
        string dir = Path.Combine(Path.GetTempPath(), "LocalPDFKit.Tests." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>A PDF whose page n reads "label page n".</summary>
    internal static string SamplePdf(string path, int pages, string label = "Doc")
    {
        using var doc = new PdfDocument();
        for (int i = 1; i <= pages; i++)
        {
            using XGraphics g = XGraphics.FromPdfPage(doc.AddPage());
            g.DrawString($"{label} page {i}", new XFont("Arial", 22), XBrushes.Black, new XPoint(48, 80));
        }
        doc.Save(path);
        return path;
    }

    /// <summary>The main view model over the real, trial-limited services, joined as App.OnStartup joins them.</summary>
    internal static MainViewModel BuildMainViewModel(Action? openLicense = null)
    {
        var settings = new SettingsService();
        var license = new LicenseService();
        return new MainViewModel(settings, new ThemeService(settings), new DialogService(settings),
            new TrialLimitingPdfService(new PdfService(), license),
            new TrialLimitingRenderService(new PdfRenderService(), license),
            new TrialLimitingImageToPdfService(new ImageToPdfService(), license),
            license, new TrialService(), openLicense ?? (() => { }), new AiSettingsStore(), () => true);
    }
}
