/*
 * View model for the main window. It builds a fixed set of tool view models from the injected
 * services, starts with the first tool selected, and exposes a licence caption plus commands for
 * the theme and the licence window. The licence caption is computed on each read and is announced
 * as changed only after the licence window returns.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LocalPDFKit.Ai;
using LocalPDFKit.Licensing;
using LocalPDFKit.Services;

namespace LocalPDFKit.ViewModels;

/// <summary>
/// The main window: the list of tools, the selected one, the licence state and the theme.
/// </summary>
public partial class MainViewModel : ObservableObject
{
    private readonly IThemeService _theme;
    private readonly ILicenseService _license;
    private readonly ITrialService _trial;
    private readonly Action _openLicense;

    public MainViewModel(ISettingsService settings, IThemeService theme, IDialogService dialogs, IPdfService pdf,
        IPdfRenderService renderer, IImageToPdfService imageToPdf, ILicenseService license, ITrialService trial,
        Action openLicense, IAiSettingsStore aiSettings, Func<bool> ensureConsent)
    {
        _theme = theme;
        _license = license;
        _trial = trial;
        _openLicense = openLicense;
        // Order matters: tests reach tools by index, with compress at 0, images to PDF at 1 and
        // chat at 2.
        Tools = new ToolViewModelBase[]
        {
            new CompressViewModel(dialogs, settings, pdf, renderer),
            new ImagesToPdfViewModel(dialogs, settings, pdf, imageToPdf),
            new ChatWithPdfViewModel(dialogs, settings, pdf, renderer, aiSettings, ensureConsent),
        };
        // Assigning the backing field rather than the generated SelectedTool property raises no
        // change notification during construction.
        _selectedTool = Tools[0];
    }

    public IReadOnlyList<ToolViewModelBase> Tools { get; }

    [ObservableProperty]
    private ToolViewModelBase _selectedTool;

    public string LicenseText => _license.IsLicensed
        ? $"Licensed: {_license.License?.PlanDisplayName}"
        : $"Trial: {_trial.GetStatus().DaysRemaining} days left";

    [RelayCommand]
    private void ToggleTheme() => _theme.Toggle();

    /// <summary>The licence window may activate a key, so the licence text is read again afterwards.</summary>
    [RelayCommand]
    private void OpenLicense()
    {
        _openLicense();
        OnPropertyChanged(nameof(LicenseText));
    }
}
