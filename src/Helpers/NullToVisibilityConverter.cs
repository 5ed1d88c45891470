using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LocalPDFKit.Helpers;

/// <summary>Visible when the bound value is non-null and not an empty string, collapsed when
/// null/empty. The "invert" parameter flips that (visible when null/empty), same convention as
/// CountToVisibilityConverter.</summary>
public sealed class NullToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Only null and "" count as empty. A whitespace string or any other object shows as
        // Visible.
        bool empty = value is null || value is string s && string.IsNullOrEmpty(s);
        if (parameter is string p && p.Equals("invert", StringComparison.OrdinalIgnoreCase)) empty = !empty;
        // This is the opposite mapping to CountToVisibilityConverter, where empty gives Visible.
        return empty ? Visibility.Collapsed : Visibility.Visible;
    }
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
