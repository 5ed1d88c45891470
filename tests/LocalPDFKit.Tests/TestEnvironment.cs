using System.Runtime.CompilerServices;
using LocalPDFKit.Helpers;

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
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "data"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
        ImageSharp3ImageSource.Register();
    }

    /// <summary>A new empty folder for one test's files.</summary>
    internal static string NewFolder()
    {
        string dir = Path.Combine(Path.GetTempPath(), "LocalPDFKit.Tests." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }
}
