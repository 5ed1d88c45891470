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

/// <summary>
/// The Windows file and folder dialogs, opened in the last folder used and remembering the folder
/// of the files chosen.
/// </summary>
public sealed class DialogService : IDialogService
{
    private readonly ISettingsService _settings;

    public DialogService(ISettingsService settings)
    {
        _settings = settings;
    }

    public string[] OpenFiles(string title, string filter, bool multiselect)
    {
        var dialog = new OpenFileDialog
        {
            Title = title,
            Filter = filter,
            Multiselect = multiselect,
            InitialDirectory = _settings.Current.LastFolder ?? ""
        };
        if (dialog.ShowDialog() != true) return Array.Empty<string>();
        RememberFolderOf(dialog.FileName);
        return dialog.FileNames;
    }

    public string? SaveFile(string title, string filter, string defaultFileName)
    {
        var dialog = new SaveFileDialog
        {
            Title = title,
            Filter = filter,
            FileName = defaultFileName,
            InitialDirectory = _settings.Current.LastFolder ?? ""
        };
        if (dialog.ShowDialog() != true) return null;
        RememberFolderOf(dialog.FileName);
        return dialog.FileName;
    }

    public string? PickFolder(string title)
    {
        var dialog = new OpenFolderDialog { Title = title, InitialDirectory = _settings.Current.LastFolder ?? "" };
        return dialog.ShowDialog() == true ? dialog.FolderName : null;
    }

    private void RememberFolderOf(string file)
    {
        _settings.Current.LastFolder = Path.GetDirectoryName(file);
        _settings.Save();
    }
}
