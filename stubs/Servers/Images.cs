// Part of the stand-in conversion server: image sizes, and BMP turned into PNG for the PDF builder.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace Servers
{
    public static class Images
    {
        public static (int width, int height) Size(byte[] image, string extension)
        {
            if (extension == ".png")
            {
                return (BigEndian(image, 16), BigEndian(image, 20));
            }
            for (int i = 2; i + 8 < image.Length;)
            {
                if (image[i] != 0xFF)
                {
                    throw new InvalidDataException("not a JPEG image");
                }
                byte marker = image[i + 1];
                if (marker >= 0xC0 && marker <= 0xC2)
                {
                    return ((image[i + 7] << 8) | image[i + 8], (image[i + 5] << 8) | image[i + 6]);
                }
                i += 2 + ((image[i + 2] << 8) | image[i + 3]);
            }
            throw new InvalidDataException("not a JPEG image");
        }

        private static int BigEndian(byte[] data, int at) => (data[at] << 24) | (data[at + 1] << 16) | (data[at + 2] << 8) | data[at + 3];

        /// <summary>A 24- or 32-bit BMP as an RGB PNG.</summary>
        public static byte[] BmpToPng(byte[] bmp)
        {
            if (bmp.Length < 54 || bmp[0] != 'B' || bmp[1] != 'M')
            {
                throw new InvalidDataException("not a BMP image");
            }
            int offset = BitConverter.ToInt32(bmp, 10), width = BitConverter.ToInt32(bmp, 18), height = BitConverter.ToInt32(bmp, 22);
            int bytesPerPixel = BitConverter.ToInt16(bmp, 28) / 8;
            if (bytesPerPixel != 3 && bytesPerPixel != 4)
            {
                throw new InvalidDataException("only 24- and 32-bit BMP images are read");
            }
            int rows = Math.Abs(height), stride = (width * bytesPerPixel + 3) / 4 * 4;
            var raw = new byte[rows * (1 + width * 3)];
            for (int y = 0; y < rows; y++)
            {
                int source = offset + (height > 0 ? rows - 1 - y : y) * stride, target = y * (1 + width * 3) + 1;
                for (int x = 0; x < width; x++)
                {
                    raw[target + x * 3] = bmp[source + x * bytesPerPixel + 2];
                    raw[target + x * 3 + 1] = bmp[source + x * bytesPerPixel + 1];
                    raw[target + x * 3 + 2] = bmp[source + x * bytesPerPixel];
                }
            }
            using var png = new MemoryStream();
            png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A });
            var header = new byte[13];
            WriteBigEndian(header, 0, width);
            WriteBigEndian(header, 4, rows);
            header[8] = 8; // bit depth
            header[9] = 2; // RGB
            Chunk(png, "IHDR", header);
            using (var compressed = new MemoryStream())
            {
                using (var zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
                {
                    zlib.Write(raw);
                }
                Chunk(png, "IDAT", compressed.ToArray());
            }
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        private static void WriteBigEndian(byte[] data, int at, int value)
        {
            data[at] = (byte)(value >> 24);
            data[at + 1] = (byte)(value >> 16);
            data[at + 2] = (byte)(value >> 8);
            data[at + 3] = (byte)value;
        }

        private static void Chunk(Stream png, string type, byte[] data)
        {
            var length = new byte[4];
            WriteBigEndian(length, 0, data.Length);
            png.Write(length);
            var typed = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            png.Write(typed);
            var crc = new byte[4];
            WriteBigEndian(crc, 0, (int)Crc32(typed));
            png.Write(crc);
        }

        private static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            return ~crc;
        }
    }
}
