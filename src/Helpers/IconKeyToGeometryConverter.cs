using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LocalPDFKit.Helpers;

/// <summary>
/// Converts a named icon key to a WPF Geometry for drawing a glyph.
/// </summary>
public sealed partial class IconKeyToGeometryConverter : IValueConverter
{
    /// <summary>
    /// Only one-way conversion is supported; writing back from the target throws.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
