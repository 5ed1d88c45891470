using CommunityToolkit.Mvvm.ComponentModel;
using LocalPDFKit.Services;

namespace LocalPDFKit.ViewModels;

/// <summary>
/// A tool that works on one PDF, opened with the password typed in the tool when it is encrypted.
/// </summary>
public abstract partial class SinglePdfToolViewModelBase : ToolViewModelBase
{
    protected SinglePdfToolViewModelBase(IDialogService dialogs, ISettingsService settings, IPdfService pdf,
        IPdfRenderService render) : base(dialogs, settings, pdf)
    {
        Render = render;
    }

    protected IPdfRenderService Render { get; }

    [ObservableProperty]
    private string _password = "";

    /// <summary>Null when no password was typed.</summary>
    protected string? GetPassword() => string.IsNullOrEmpty(Password) ? null : Password;
}
