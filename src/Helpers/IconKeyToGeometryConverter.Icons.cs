using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace LocalPDFKit.Helpers;

/// <summary>
/// The icon shapes, drawn in a 24x24 box as closed figures so they can be filled.
/// </summary>
public sealed partial class IconKeyToGeometryConverter : IValueConverter
{
    // Compress: a bar at the top and bottom with an arrow from each pointing in to the middle.
    private static readonly Geometry Compress = Create(
        "M3,2 H21 V4 H3 Z M3,20 H21 V22 H3 Z " +
        "M11,6 H13 V8 H16 L12,11.5 L8,8 H11 Z " +
        "M11,18 H13 V16 H16 L12,12.5 L8,16 H11 Z");

    // Photo: a frame (outer minus inner rectangle) holding a mountain and a sun.
    private static readonly Geometry Photo = Create(
        "M2,4 H22 V20 H2 Z M4,6 H20 V18 H4 Z " +
        "M5,17 L10,10 L14,15 L16,13 L19,17 Z " +
        "M14.2,9 A1.8,1.8 0 1 1 17.8,9 A1.8,1.8 0 1 1 14.2,9 Z");

    // Chat: a rounded speech bubble with a tail at the lower left and three dots cut out.
    private static readonly Geometry Chat = Create(
        "M4,3 H20 A2,2 0 0 1 22,5 V15 A2,2 0 0 1 20,17 H10 L5,21 V17 H4 A2,2 0 0 1 2,15 V5 A2,2 0 0 1 4,3 Z " +
        "M6.8,10 A1.2,1.2 0 1 1 9.2,10 A1.2,1.2 0 1 1 6.8,10 Z " +
        "M10.8,10 A1.2,1.2 0 1 1 13.2,10 A1.2,1.2 0 1 1 10.8,10 Z " +
        "M14.8,10 A1.2,1.2 0 1 1 17.2,10 A1.2,1.2 0 1 1 14.8,10 Z");

    /// <summary>
    /// Maps "IconCompress", "IconPhoto" and "IconChat" to their shapes; any other value gives an empty geometry.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value switch
    {
        "IconCompress" => Compress,
        "IconPhoto" => Photo,
        "IconChat" => Chat,
        _ => Geometry.Empty
    };

    /// <summary>Parses path markup once and freezes the result so it can be shared.</summary>
    private static Geometry Create(string pathData)
    {
        Geometry geometry = Geometry.Parse(pathData);
        geometry.Freeze();
        return geometry;
    }
}
