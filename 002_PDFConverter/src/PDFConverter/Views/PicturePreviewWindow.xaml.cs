/*
 * Shows one image. The constructor loads the XAML first, so PreviewImage exists, then sets the
 * given bitmap as its source.
 */
using System.Windows;
using System.Windows.Media.Imaging;

namespace PDFConverter.Views
{
    /// <summary>
    /// PicturePreviewWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PicturePreviewWindow : Window
    {
        public PicturePreviewWindow(BitmapImage image)
        {
            InitializeComponent();
            PreviewImage.Source = image;
        }
    }
}
