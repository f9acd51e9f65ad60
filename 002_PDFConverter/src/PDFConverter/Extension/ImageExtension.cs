/*
 * Converts GDI+ images to frozen WPF BitmapImages by encoding them into memory, PNG for thumbnails
 * and BMP for previews.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace PDFConverter.Extension
{
    public static class ImageExtension
    {
        /// <summary>
        /// Image=>BitmapImage（缩略图）
        /// </summary>
        public static BitmapImage ToBitmapImage(this Image image)
        {
            return ToBitmapImage(image, ImageFormat.Png);
        }

        /// <summary>
        /// Image=>BitmapImage（原图，用于预览）
        /// </summary>
        public static BitmapImage ToOriginalBitmapImage(this Image image)
        {
            return ToBitmapImage(image, ImageFormat.Bmp);
        }

        private static BitmapImage ToBitmapImage(Image image, ImageFormat format)
        {
            var stream = new MemoryStream();
            image.Save(stream, format);
            // Rewinds the stream so decoding starts at the first byte just written.
            stream.Position = 0;
            var bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            // With OnLoad, everything is decoded during EndInit, so the stream is not needed
            // afterwards.
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.StreamSource = stream;
            bitmapImage.EndInit();
            // Once frozen, the image can be built off the UI thread and still be bound on it.
            bitmapImage.Freeze();
            return bitmapImage;
        }
    }
}
