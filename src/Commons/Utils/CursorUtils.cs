/*
 * Builds a WPF Cursor from a BitmapImage. It draws the image into a visual, renders that visual
 * and encodes it as PNG. The PNG is then wrapped in a single-entry cursor-file header, written
 * byte by byte, that carries the requested hotspot. Any failure is logged and the standard arrow
 * cursor is returned instead.
 */
using Messenger.Commons.Extensions;
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Messenger.Commons.Utils
{
    public class CursorUtils
    {
        public static Cursor CreateCursor(BitmapImage image, double hotspotCoordinateX, double hotspotCoordinateY)
        {
            try
            {
                var visual = new DrawingVisual();
                var width = image.Width;
                var height = image.Height;

                using (var dc = visual.RenderOpen())
                {
                    dc.DrawImage(image, new Rect(0, 0, width, height));
                    dc.Close();
                }

                // The render target is twice the image size in each dimension at 96 DPI, while the
                // drawing covers only (0, 0, width, height). The header below still records the
                // image's own width and height.
                var render = new RenderTargetBitmap((int)width * 2, (int)height * 2, 96, 96, PixelFormats.Pbgra32);
                render.Render(visual);

                using (var stream = new MemoryStream())
                {
                    PngBitmapEncoder encoder = new PngBitmapEncoder();

                    encoder.Frames.Add(BitmapFrame.Create(render));
                    encoder.Save(stream);

                    byte[] theData = stream.ToArray();

                    int iconDataSize = theData.GetLength(0);

                    using (var tempStream = new MemoryStream())
                    {
                        // The header is reserved 0, type 2 and one image. It is followed by a
                        // 16-byte entry: width and height as single bytes, two zero bytes, hotspot
                        // x and y, the PNG length, and the data offset 22, which is the 6-byte
                        // header plus the 16-byte entry.
                        tempStream.Write(BitConverter.GetBytes((short)0), 0, 2);
                        tempStream.Write(BitConverter.GetBytes((short)2), 0, 2);
                        tempStream.Write(BitConverter.GetBytes((short)1), 0, 2);
                        tempStream.WriteByte((byte)width);
                        tempStream.WriteByte((byte)height);
                        tempStream.WriteByte(0);
                        tempStream.WriteByte(0);
                        tempStream.Write(BitConverter.GetBytes((short)hotspotCoordinateX), 0, 2);
                        tempStream.Write(BitConverter.GetBytes((short)hotspotCoordinateY), 0, 2);
                        tempStream.Write(BitConverter.GetBytes(iconDataSize), 0, 4);
                        tempStream.Write(BitConverter.GetBytes(22), 0, 4);
                        tempStream.Write(theData, 0, iconDataSize);

                        tempStream.Seek(0, SeekOrigin.Begin);

                        return new Cursor(tempStream);
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error(string.Format("Cannot make the Cursor. {0}", exception));
            }

            return Cursors.Arrow;
        }
    }
}
