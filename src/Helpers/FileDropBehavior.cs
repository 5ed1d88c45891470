/*
 * Attached properties that route files dropped on an element to a command. Setting Command
 * subscribes the element's drag events and turns dropping on; clearing it unsubscribes them.
 * DragEnter and DragOver show a copy cursor only for file drops. Drop filters the paths by
 * AllowedExtensions and then passes the remaining string array to the command.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace LocalPDFKit.Helpers;

/// <summary>Invokes a command with dropped files when a FileDrop drag ends.
/// AllowedExtensions filters each path by extension (';'-separated, e.g. ".pdf;.png").</summary>
public static class FileDropBehavior
{
    public static readonly DependencyProperty CommandProperty =
        DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(FileDropBehavior), new PropertyMetadata(null, OnCommandChanged));

    public static ICommand? GetCommand(DependencyObject d) => (ICommand?)d.GetValue(CommandProperty);
    public static void SetCommand(DependencyObject d, ICommand? value) => d.SetValue(CommandProperty, value);

    /// <summary>
    /// OnDrop reads this on every drop, so it can change without re-wiring. Null or whitespace
    /// means no filtering.
    /// </summary>
    public static readonly DependencyProperty AllowedExtensionsProperty =
        DependencyProperty.RegisterAttached("AllowedExtensions", typeof(string), typeof(FileDropBehavior), new PropertyMetadata(null));

    public static string? GetAllowedExtensions(DependencyObject d) => (string?)d.GetValue(AllowedExtensionsProperty);
    public static void SetAllowedExtensions(DependencyObject d, string? value) => d.SetValue(AllowedExtensionsProperty, value);

    private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not FrameworkElement fe) return;
        // Old handlers are removed before new ones are added, so swapping one command for another
        // leaves exactly one subscription of each handler.
        if (e.OldValue is not null)
        {
            fe.AllowDrop = false;
            fe.DragEnter -= OnDragEnter;
            fe.DragOver -= OnDragOver;
            fe.Drop -= OnDrop;
        }
        if (e.NewValue is not null)
        {
            fe.AllowDrop = true;
            fe.DragEnter += OnDragEnter;
            fe.DragOver += OnDragOver;
            fe.Drop += OnDrop;
        }
    }

    private static void OnDragEnter(object sender, DragEventArgs e)
    {
        if (GetCommand((DependencyObject)sender) is null) return;
        // Handling the event with None gives drags that carry no files a no-drop cursor.
        e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
        e.Handled = true;
    }

    private static void OnDragOver(object sender, DragEventArgs e)
    {
        if (GetCommand((DependencyObject)sender) is null) return;
        e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
        e.Handled = true;
    }

    private static void OnDrop(object sender, DragEventArgs e)
    {
        var cmd = GetCommand((DependencyObject)sender);
        if (cmd is null) return;
        if (e.Data.GetData(DataFormats.FileDrop) is not string[] files || files.Length == 0) return;

        var spec = GetAllowedExtensions((DependencyObject)sender);
        if (!string.IsNullOrWhiteSpace(spec))
        {
            // For example, ".pdf; .PNG" gives [".pdf", ".PNG"], and a ".png" path matches because
            // the comparison ignores case. A path with no extension yields "" and never matches.
            var exts = spec.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            files = files.Where(p => exts.Contains(Path.GetExtension(p), StringComparer.OrdinalIgnoreCase)).ToArray();
        }
        // Nothing runs if filtering removed every path or CanExecute rejects the array.
        if (files.Length > 0 && cmd.CanExecute(files)) cmd.Execute(files);
    }
}
