namespace LocalPDFKit.Models;

/// <summary>
/// One file chosen for a tool, with the name and size shown in the list.
/// </summary>
public sealed class PdfFileItem
{
    public PdfFileItem(string fullPath)
    {
        FullPath = fullPath;
        FileName = Path.GetFileName(fullPath);
        SizeText = File.Exists(fullPath) ? FormatSize(new FileInfo(fullPath).Length) : "";
    }

    public string FullPath { get; }
    public string FileName { get; }
    public string SizeText { get; }

    /// <summary>For example 812 gives "812 B", 1,434 gives "1.4 KB" and 2,097,152 gives "2.0 MB".</summary>
    public static string FormatSize(long bytes) => bytes switch
    {
        < 1024 => $"{bytes} B",
        < 1024 * 1024 => $"{bytes / 1024.0:0.0} KB",
        _ => $"{bytes / (1024.0 * 1024.0):0.0} MB"
    };
}
