using System;
using System.Globalization;
using System.Windows.Data;

namespace LocalPDFKit.Helpers;

/// <summary>Bool-to-bool inverse converter; non-bool values convert to false. No-state; safe to
/// instantiate per Window with no injection.</summary>
public sealed class InverseBoolConverter : IValueConverter
{
    /// <summary>
    /// A null or non-bool value gives false in both directions.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is bool b ? !b : false;
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => value is bool b ? !b : false;
}
