using System.Windows.Media.Imaging;
using System.IO;
using System;

using System.Management;

using System.Drawing;

namespace EasyPay.Tool
{
    public static class BitmapTool
    {
        /// <summary>
        /// 将BitmapSource转化为Bitmap
        /// </summary>
        /// <param name="bitmapSource"></param>
        /// <returns></returns>
        public static BitmapImage BitmapSource2BitmapImage(BitmapSource bitmapSource)
        {
            // Re-encodes as JPEG, so transparency is lost and quality drops.
            var encoder = new JpegBitmapEncoder();
            var ms = new MemoryStream();
            var bitmapImage = new BitmapImage();

            encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
            encoder.Save(ms);
            // Rewind so the decoder reads the image from the start of the stream.
            ms.Position = 0;

            bitmapImage.BeginInit();
            bitmapImage.StreamSource = ms;
            bitmapImage.EndInit();
            return bitmapImage;
        }

        /// <summary>
        /// Bitmap=>BitmapImage
        /// </summary>
        /// <param name="bmp"></param>
        /// <returns></returns>
        public static BitmapImage ToBitmapImage(this Bitmap bmp)
        {
            // PNG keeps transparency and is lossless, unlike the JPEG path above. The stream stays
            // referenced by the image and is not disposed here.
            MemoryStream ms = new MemoryStream();
            bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = ms;
            image.EndInit();

            return image;
        }
    }

    public class ChannelConvert
    {
        /// <summary>
        /// Ids other than 1, 2, 3, 4 and 7 map to an empty string.
        /// </summary>
        public static string ChangedChannelName(int channelId)
        {
            switch (channelId)
            {
                case 3:
                    return "腾讯";
                case 4:
                    return "联想";
                case 2:
                    return "360";
                case 1:
                    return "华军";
                case 7:
                    return "金山";
                default:
                    return "";
            }
        }
    }

    /// <summary>
    /// 获取系统环境帮助类
    /// </summary>
    public static class EnvironmentHelper
    {
        /// <summary>
        /// 获取当前是否为 UWP 环境
        /// </summary>
        public static bool IsUWPEnvironment
        {
            get
            {
                // True for any OS major version above 6.
                return Environment.OSVersion.Version.Major > 6;
            }
        }
    }
}
