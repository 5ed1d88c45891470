using Microsoft.Win32;

namespace LocalPDFKit.Services;

/// <summary>
/// Every method reports a cancelled dialog without throwing: OpenFiles returns an empty array,
/// SaveFile and PickFolder return null.
/// </summary>
public interface IDialogService
{
    /// <summary>Returns selected file(s) or empty if cancelled.</summary>
    string[] OpenFiles(string title, string filter, bool multiselect);

    /// <summary>Returns the chosen file path or null if cancelled.</summary>
    string? SaveFile(string title, string filter, string defaultFileName);

    /// <summary>Returns the chosen folder or null if cancelled.</summary>
    string? PickFolder(string title);
}
