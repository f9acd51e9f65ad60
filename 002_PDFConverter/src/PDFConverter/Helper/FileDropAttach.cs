/*
 * Attached property that, when set to true, turns on dropping for an element and passes DragEnter
 * and Drop to its PdfBaseModel data context.
 */
using System.Windows;
using PDFConverter.Models;

namespace PDFConverter.Helper
{
    /// <summary>
    /// 把拖入文件交给 DataContext（PdfBaseModel）的 DragEnter/Drop
    /// </summary>
    public static class FileDropAttach
    {
        public static readonly DependencyProperty EnabledProperty = DependencyProperty.RegisterAttached(
            "Enabled", typeof(bool), typeof(FileDropAttach), new PropertyMetadata(false, OnEnabledChanged));

        public static bool GetEnabled(DependencyObject obj) => (bool)obj.GetValue(EnabledProperty);

        public static void SetEnabled(DependencyObject obj, bool value) => obj.SetValue(EnabledProperty, value);

        private static void OnEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a change to true takes effect, and only on FrameworkElements. Setting it to
            // false later leaves the handlers in place.
            if (d is FrameworkElement element && (bool)e.NewValue)
            {
                element.AllowDrop = true;
                // DataContext is read at each event, so a later change of DataContext is followed.
                // A DataContext that is not a PdfBaseModel ignores the drag.
                element.DragEnter += (s, args) => (element.DataContext as PdfBaseModel)?.DragEnter(args);
                element.Drop += (s, args) => (element.DataContext as PdfBaseModel)?.Drop(args);
            }
        }
    }
}
