using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Messenger.Commons.Utils;

namespace Messenger.Commons.Extensions
{
    public static class BitmapSourceExtension
    {
        /// <summary>
        /// The image encoded as a file of the given format.
        /// </summary>
        public static byte[] ToBytes(this BitmapSource source, ImageFormat format)
        {
            BitmapEncoder encoder = BitmapEncoderFactory.Create(format);
            encoder.Frames.Add(BitmapFrame.Create(source));

            using (MemoryStream stream = new MemoryStream())
            {
                encoder.Save(stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// A bitmap is encoded as it is; any other image (e.g. a DrawingImage) is first drawn on a
        /// 96 dpi bitmap of its Width and Height.
        /// </summary>
        public static byte[] ToBytes(this ImageSource source, ImageFormat format)
        {
            BitmapSource bitmapSource = source as BitmapSource;
            if (bitmapSource == null)
            {
                DrawingVisual visual = new DrawingVisual();
                using (DrawingContext context = visual.RenderOpen())
                {
                    context.DrawImage(source, new Rect(0, 0, source.Width, source.Height));
                }

                RenderTargetBitmap bitmap = new RenderTargetBitmap((int)Math.Ceiling(source.Width), (int)Math.Ceiling(source.Height), 96, 96, PixelFormats.Pbgra32);
                bitmap.Render(visual);
                bitmapSource = bitmap;
            }

            return bitmapSource.ToBytes(format);
        }
    }
}
