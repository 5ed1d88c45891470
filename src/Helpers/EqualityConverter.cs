using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LocalPDFKit.Helpers;

/// <summary>
/// Converts a bound value to bool by comparing its string form against ConverterParameter,
/// so a RadioButton group can bind IsChecked to a single property and set it to parameter when checked.
/// </summary>
public sealed class EqualityConverter : IValueConverter
{
    /// <summary>
    /// Both sides are compared as strings, so an enum value matches its name and a null value
    /// matches a null parameter.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => string.Equals(value?.ToString(), parameter?.ToString());

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Unchecking a radio button returns DoNothing, so only the newly checked button writes the
        // source.
        if (value is not true || parameter is null) return Binding.DoNothing;
        // Enum.Parse throws if the parameter is not a member name of the enum type.
        if (targetType.IsEnum) return Enum.Parse(targetType, parameter.ToString()!);
        if (targetType == typeof(int)) return int.TryParse(parameter.ToString(), out var i) ? i : Binding.DoNothing;
        // The invariant culture is used, so the parameter must use '.' as the decimal point, for
        // example "1.5".
        if (targetType == typeof(double)) return double.TryParse(parameter.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : Binding.DoNothing;
        return parameter.ToString()!;
    }
}
