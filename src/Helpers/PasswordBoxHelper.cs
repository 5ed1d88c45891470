using System.Windows;
using System.Windows.Controls;

namespace LocalPDFKit.Helpers;

/// <summary>Two-way BoundPassword for a PasswordBox — WPF PasswordBox.Password is
/// deliberately not a DependencyProperty (XAML can't bind it directly).</summary>
public static class PasswordBoxHelper
{
    public static readonly DependencyProperty BoundPasswordProperty =
        DependencyProperty.RegisterAttached(
            "BoundPassword",
            typeof(string),
            typeof(PasswordBoxHelper),
            // The default is null, not "", so that a bound empty password still runs
            // OnBoundPasswordChanged, which subscribes the box.
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnBoundPasswordChanged));

    public static string GetBoundPassword(DependencyObject d) => (string)d.GetValue(BoundPasswordProperty);
    public static void SetBoundPassword(DependencyObject d, string value) => d.SetValue(BoundPasswordProperty, value);

    /// <summary>
    /// Re-entrancy flag. It stops the box's own PasswordChanged update from writing the password
    /// back into the box.
    /// </summary>
    private static readonly DependencyProperty _updatingProperty =
        DependencyProperty.RegisterAttached("_Updating", typeof(bool), typeof(PasswordBoxHelper));

    private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not PasswordBox box) return;
        if ((bool)box.GetValue(_updatingProperty)) return;
        // The handler is removed before it is re-added, so each box keeps exactly one
        // subscription. Setting Password would otherwise raise PasswordChanged during the write.
        box.PasswordChanged -= PasswordChanged;
        // A null bound value clears the box.
        box.Password = (string)e.NewValue ?? string.Empty;
        box.PasswordChanged += PasswordChanged;
    }

    private static void PasswordChanged(object sender, RoutedEventArgs e)
    {
        if (sender is not PasswordBox box) return;
        // The flag is set before writing the bound value and cleared after. Without it,
        // OnBoundPasswordChanged would reset Password and move the caret.
        box.SetValue(_updatingProperty, true);
        SetBoundPassword(box, box.Password);
        box.SetValue(_updatingProperty, false);
    }
}
