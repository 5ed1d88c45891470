using System.Windows;

namespace LocalPDFKit.Services;

/// <summary>
/// Theme is tracked by name, with IsDark telling which one is active.
/// </summary>
public interface IThemeService
{
    string CurrentTheme { get; }
    bool IsDark { get; }
    /// <summary>
    /// Toggle switches between the light and dark themes.
    /// </summary>
    void ApplyTheme(string theme);
    void Toggle();
}
