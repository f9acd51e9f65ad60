/*
 * Keeps a SelectedBrush dependency property and the ColorText box in step both ways. A new brush
 * writes its color as text, and leaving the box parses the text into a new brush or, if that
 * fails, restores the current color's text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PDFConverter.Views.ControlViews
{
    /// <summary>
    /// 颜色选择：显示所选颜色，可输入颜色值
    /// </summary>
    public partial class ColorPickerControl : UserControl
    {
        /// <summary>
        /// The change callback does not run for the default red, so ColorText keeps its XAML text
        /// until a brush is first set.
        /// </summary>
        public static readonly DependencyProperty SelectedBrushProperty = DependencyProperty.Register(
            "SelectedBrush", typeof(SolidColorBrush), typeof(ColorPickerControl), new PropertyMetadata(Brushes.Red, OnSelectedBrushChanged));

        public ColorPickerControl()
        {
            InitializeComponent();
        }

        public SolidColorBrush SelectedBrush
        {
            get => (SolidColorBrush)GetValue(SelectedBrushProperty);
            set => SetValue(SelectedBrushProperty, value);
        }

        private static void OnSelectedBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColorPickerControl)d).ColorText.Text = ((SolidColorBrush)e.NewValue).Color.ToString();
        }

        private void ColorText_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each new brush is a new value, so the callback rewrites the text in #AARRGGBB
                // form: typing Red leaves #FFFF0000.
                SelectedBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ColorText.Text));
            }
            catch (System.FormatException)
            {
                ColorText.Text = SelectedBrush.Color.ToString();
            }
        }
    }
}
