using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace Messenger.Commons.Extensions
{
    public static class ByteArrayExtension
    {
        /// <summary>
        /// The format of image file bytes, from their signature: PNG (89 50 4E 47), JPG (FF D8 FF),
        /// GIF ("GIF8") or BMP ("BM"). Other data throws NotSupportedException.
        /// </summary>
        public static ImageFormat GetImageFormat(this byte[] data)
        {
            if (StartsWith(data, 0x89, 0x50, 0x4E, 0x47))
            {
                return ImageFormat.PNG;
            }
            if (StartsWith(data, 0xFF, 0xD8, 0xFF))
            {
                return ImageFormat.JPG;
            }
            if (StartsWith(data, 0x47, 0x49, 0x46, 0x38))
            {
                return ImageFormat.GIF;
            }
            if (StartsWith(data, 0x42, 0x4D))
            {
                return ImageFormat.BMP;
            }

            throw new NotSupportedException("The data is not a PNG, JPG, GIF or BMP image.");
        }

        /// <summary>
        /// Decodes image file bytes into a frozen BitmapImage (usable from any thread). Null or
        /// empty data gives null.
        /// </summary>
        public static BitmapImage ToBitmapImage(this byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }

            BitmapImage image = new BitmapImage();
            using (MemoryStream stream = new MemoryStream(data))
            {
                image.BeginInit();
                // OnLoad decodes during EndInit, so the stream can be closed afterwards.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }
            image.Freeze();
            return image;
        }

        private static bool StartsWith(byte[] data, params byte[] signature)
        {
            if (data == null || data.Length < signature.Length)
            {
                return false;
            }

            for (int i = 0; i < signature.Length; i++)
            {
                if (data[i] != signature[i])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
