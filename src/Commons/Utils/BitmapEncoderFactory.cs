/*
 * Creates a new WPF bitmap encoder from an image type name. The string overload upper-cases its
 * input and accepts PNG, JPG, GIF or BMP, with or without a leading dot, and returns null for
 * anything else. The ImageFormat and char[] overloads turn their argument into a string and pass
 * it to that overload.
 */
using System;
using System.Windows.Media.Imaging;

namespace Messenger.Commons.Utils
{
    public class BitmapEncoderFactory
    {
        public static BitmapEncoder Create(string type)
        {
            BitmapEncoder encoder = null;

            // ToUpper makes the match case-insensitive, so "png" and ".Png" both give a
            // PngBitmapEncoder; a null type throws here.
            switch (type.ToUpper())
            {
                case ".PNG":
                case "PNG":
                    encoder = new PngBitmapEncoder();
                    break;

                case ".JPG":
                case "JPG":
                    encoder = new JpegBitmapEncoder();
                    break;

                case ".GIF":
                case "GIF":
                    encoder = new GifBitmapEncoder();
                    break;

                case ".BMP":
                case "BMP":
                    encoder = new BmpBitmapEncoder();
                    break;
            }

            return encoder;
        }

        public static BitmapEncoder Create(ImageFormat format)
        {
            // Relies on the text that format.ToString() produces, so only values whose text
            // matches one of the case labels give an encoder.
            return Create(format.ToString());
        }

        public static BitmapEncoder Create(char[] type)
        {
            return Create(new String(type));
        }
    }
}
