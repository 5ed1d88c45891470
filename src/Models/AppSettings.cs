namespace LocalPDFKit.Models;

/// <summary>
/// User settings kept between runs by the settings service.
/// </summary>
public sealed class AppSettings
{
    public string Theme { get; set; } = "Light";

    /// <summary>Version of the licence agreement the user accepted, or null before the first acceptance.</summary>
    public string? AcceptedEulaVersion { get; set; }

    public bool AcceptedAiChatConsent { get; set; }

    /// <summary>Where results are written; null writes them beside the input.</summary>
    public string? OutputFolder { get; set; }

    /// <summary>Folder the file dialogs open in.</summary>
    public string? LastFolder { get; set; }
}
