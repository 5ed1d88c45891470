/*
 * Puts one light or dark resource dictionary into the application's merged dictionaries and writes
 * the chosen name to the settings on every change. Nothing here reads the saved theme back.
 */
using System.Windows;

namespace LocalPDFKit.Services;

public interface IThemeService
{
    string CurrentTheme { get; }
    bool IsDark { get; }
    void ApplyTheme(string theme);
    void Toggle();
}

/// <summary>
/// Swaps the Themes/Light.xaml or Themes/Dark.xaml dictionary in the application's resources and
/// records the choice in the settings.
/// </summary>
public sealed class ThemeService : IThemeService
{
    private readonly ISettingsService _settings;

    public ThemeService(ISettingsService settings)
    {
        _settings = settings;
    }

    public string CurrentTheme { get; private set; } = "Light";
    public bool IsDark => CurrentTheme == "Dark";

    public void ApplyTheme(string theme)
    {
        // Any other value, including null or a different letter case, becomes Light, so the name
        // always matches one of the two dictionaries.
        CurrentTheme = theme == "Dark" ? "Dark" : "Light";
        var dictionaries = Application.Current.Resources.MergedDictionaries;
        var fresh = new ResourceDictionary { Source = new Uri($"Themes/{CurrentTheme}.xaml", UriKind.Relative) };
        // Replacing at the old index keeps the theme's place among the merged dictionaries, and
        // that place decides which dictionary wins for a shared key.
        var old = dictionaries.FirstOrDefault(d => d.Source?.OriginalString.Contains("Themes/") == true);
        if (old is null) dictionaries.Add(fresh);
        else dictionaries[dictionaries.IndexOf(old)] = fresh;

        _settings.Current.Theme = CurrentTheme;
        _settings.Save();
    }

    public void Toggle() => ApplyTheme(IsDark ? "Light" : "Dark");
}
