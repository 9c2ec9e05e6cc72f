using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Messenger.Commons.Extensions
{
    public static class InkCanvasExtension
    {
        /// <summary>
        /// PNG of the canvas as shown (background, strokes and child elements), one pixel per WPF
        /// unit of its ActualWidth and ActualHeight. The canvas must be laid out (visible).
        /// </summary>
        public static byte[] ToBytes(this InkCanvas canvas)
        {
            double width = canvas.ActualWidth;
            double height = canvas.ActualHeight;

            // Drawn through a VisualBrush so the canvas's own offset in its parent does not shift it.
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext context = visual.RenderOpen())
            {
                context.DrawRectangle(new VisualBrush(canvas), null, new Rect(0, 0, width, height));
            }

            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)Math.Ceiling(width), (int)Math.Ceiling(height), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            return bitmap.ToBytes(ImageFormat.PNG);
        }
    }
}
