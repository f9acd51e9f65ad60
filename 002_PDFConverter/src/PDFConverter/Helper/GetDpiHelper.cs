/*
 * Reads the DPI of the display that shows the main window.
 */
using System.Windows;
using System.Windows.Media;

namespace PDFConverter.Helper
{
    public class Dpi
    {
        public double HorizontalDpi { get; set; }

        public double VerticalDpi { get; set; }
    }

    public static class GetDpiHelper
    {
        /// <summary>
        /// 当前主窗口所在屏幕的DPI
        /// </summary>
        public static Dpi GetCurrentDpi()
        {
            var window = Application.Current?.MainWindow;
            // With no application or main window it falls back to scale 1, which reports 96 DPI.
            // At 150% scaling the result is 144.
            var scale = window != null ? VisualTreeHelper.GetDpi(window) : new DpiScale(1, 1);
            return new Dpi { HorizontalDpi = scale.PixelsPerInchX, VerticalDpi = scale.PixelsPerInchY };
        }
    }
}
