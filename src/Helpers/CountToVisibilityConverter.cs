/*
 * Converts a count or list into a Visibility for XAML bindings: Visible when empty, Collapsed
 * otherwise, and the "invert" parameter flips that.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LocalPDFKit.Helpers;

public sealed class CountToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A null value or one that is neither an int nor an IList compares null to 0, so it counts
        // as non-empty and is collapsed.
        bool empty = value is int n ? n == 0 : (value as IList)?.Count == 0;
        if (parameter is string s && s.Equals("invert", StringComparison.OrdinalIgnoreCase)) empty = !empty;
        return empty ? Visibility.Visible : Visibility.Collapsed;
    }
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
