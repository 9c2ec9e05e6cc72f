using System.IO;
using System.Windows.Media.Imaging;
using Messenger.Commons.Utils;

namespace Messenger.Commons.Extensions
{
    public static class BitmapImageExtension
    {
        /// <summary>
        /// Writes the image to filePath in the format its extension names (.png, .jpg, .gif,
        /// .bmp); any other extension is written as PNG. An existing file is overwritten.
        /// </summary>
        public static void Save(this BitmapImage image, string filePath)
        {
            BitmapEncoder encoder = BitmapEncoderFactory.Create(Path.GetExtension(filePath)) ?? BitmapEncoderFactory.Create(ImageFormat.PNG);
            encoder.Frames.Add(BitmapFrame.Create(image));

            using (FileStream stream = new FileStream(filePath, FileMode.Create))
            {
                encoder.Save(stream);
            }
        }
    }
}
