/*
 * Keeps one AppSettings object in memory and stores it as JSON under the user's local application
 * data folder. Callers change Current's properties in place and then call Save, which writes the
 * whole object.
 */
using System.Text.Json;
using LocalPDFKit.Models;

namespace LocalPDFKit.Services;

public interface ISettingsService
{
    AppSettings Current { get; }
    void Load();
    void Save();
}

/// <summary>
/// Keeps the settings as JSON in %LOCALAPPDATA%\LocalPDFKit\settings.json.
/// </summary>
public sealed class SettingsService : ISettingsService
{
    private static readonly string FilePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LocalPDFKit", "settings.json");

    /// <summary>
    /// Defaults stand until Load runs.
    /// </summary>
    public AppSettings Current { get; private set; } = new();

    /// <summary>A missing or unreadable file gives the defaults.</summary>
    public void Load()
    {
        try
        {
            // A file holding the JSON literal null deserializes to null, which also falls back to
            // defaults.
            Current = File.Exists(FilePath)
                ? JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(FilePath)) ?? new AppSettings()
                : new AppSettings();
        }
        catch (Exception)
        {
            Current = new AppSettings();
        }
    }

    public void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(Current));
    }
}
