using System.Text.Json;
using LocalPDFKit.Models;

namespace LocalPDFKit.Services;

/// <summary>
/// Holds the app settings in Current; Load and Save move them to and from storage.
/// </summary>
public interface ISettingsService
{
    AppSettings Current { get; }
    void Load();
    void Save();
}
