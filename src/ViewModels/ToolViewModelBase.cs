using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LocalPDFKit.Models;
using LocalPDFKit.Services;
using System.Collections.ObjectModel;

namespace LocalPDFKit.ViewModels;

/// <summary>
/// One tool of the main window: the files it works on, the run with progress and cancel, and the
/// status line. Derived tools say what they are and do the work in DoProcess.
/// </summary>
public abstract partial class ToolViewModelBase : ObservableObject
{
    protected ToolViewModelBase(IDialogService dialogs, ISettingsService settings, IPdfService pdf)
    {
        Dialogs = dialogs;
        Settings = settings;
        Pdf = pdf;
        Files.CollectionChanged += (_, _) => OnFilesChanged();
    }

    protected IDialogService Dialogs { get; }
    protected ISettingsService Settings { get; }
    protected IPdfService Pdf { get; }

    public abstract string Title { get; }
    public abstract string Description { get; }
    public abstract string IconKey { get; }
    public abstract string ButtonText { get; }

    /// <summary>';'-separated extensions, each with its dot, that the drop area accepts.</summary>
    public virtual string AcceptedExtensions => ".pdf";
    public virtual string FileDialogFilter => "PDF files (*.pdf)|*.pdf";
    public virtual bool AllowMultipleFiles => false;
    public virtual string DropHint => "Drag & drop a PDF here, or";

    public ObservableCollection<PdfFileItem> Files { get; } = new();

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private int _progress;

    [ObservableProperty]
    private string _statusText = "";

    [ObservableProperty]
    private bool _isError;

    /// <summary>
    /// Runs off the UI thread and returns the output path; an exception's message becomes the
    /// error status.
    /// </summary>
    protected abstract string DoProcess(IProgress<int> progress, CancellationToken ct);

    protected virtual string DescribeOutput(string output) => $"Saved to {output}";

    /// <summary>Runs on every change of Files.</summary>
    protected virtual void OnFilesChanged()
    {
    }

    public void SetStatus(string message, bool isError = false)
    {
        StatusText = message;
        IsError = isError;
    }

    [RelayCommand]
    private void Browse() => AddFiles(Dialogs.OpenFiles(Title, FileDialogFilter, AllowMultipleFiles));

    /// <summary>A single-file tool keeps only the newest of the paths.</summary>
    [RelayCommand]
    private void AddFiles(string[] paths)
    {
        if (paths.Length == 0) return;
        if (!AllowMultipleFiles)
        {
            Files.Clear();
            paths = paths[^1..];
        }
        foreach (var path in paths) Files.Add(new PdfFileItem(path));
    }

    [RelayCommand]
    private void RemoveFile(PdfFileItem? item)
    {
        if (item is not null) Files.Remove(item);
    }

    [RelayCommand]
    private void ChooseOutputFolder()
    {
        var folder = Dialogs.PickFolder("Choose where results are saved");
        if (folder is null) return;
        Settings.Current.OutputFolder = folder;
        Settings.Save();
    }

    [RelayCommand(IncludeCancelCommand = true)]
    private async Task ProcessAsync(CancellationToken ct)
    {
        IsBusy = true;
        Progress = 0;
        SetStatus("");
        // Created here, on the caller's thread, so progress reports come back to it.
        var progress = new Progress<int>(p => Progress = p);
        try
        {
            var output = await Task.Run(() => DoProcess(progress, ct), ct);
            SetStatus(DescribeOutput(output));
        }
        catch (OperationCanceledException)
        {
            SetStatus("Cancelled.");
        }
        catch (Exception ex)
        {
            SetStatus(ex.Message, isError: true);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// The output folder from the settings, else the input's folder; the input's name plus suffix
    /// and extension, with " (2)", " (3)", … added when that file exists.
    /// </summary>
    protected string ResolveOutputFile(string input, string suffix, string extension)
    {
        var folder = Settings.Current.OutputFolder ?? Path.GetDirectoryName(Path.GetFullPath(input))!;
        var name = Path.GetFileNameWithoutExtension(input) + suffix;
        var path = Path.Combine(folder, name + extension);
        for (int n = 2; File.Exists(path); n++)
            path = Path.Combine(folder, $"{name} ({n}){extension}");
        return path;
    }
}
