// Small stand-in for the WpfAnimatedGif library (not served by the package registry here), written from the project's calls.
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace WpfAnimatedGif
{
    /// <summary>
    /// Attached properties that play an animated GIF in an Image: the frames are decoded, composed
    /// and set on Image.Source by an ObjectAnimationUsingKeyFrames.
    /// </summary>
    public static class ImageBehavior
    {
        private static readonly DependencyProperty AnimatedSourceProperty = DependencyProperty.RegisterAttached(
            "AnimatedSource", typeof(ImageSource), typeof(ImageBehavior), new PropertyMetadata(null, OnAnimatedSourceChanged));

        /// <summary>
        /// Until a caller sets it, the animation plays once.
        /// </summary>
        private static readonly DependencyProperty RepeatBehaviorProperty = DependencyProperty.RegisterAttached(
            "RepeatBehavior", typeof(RepeatBehavior), typeof(ImageBehavior), new PropertyMetadata(new RepeatBehavior(1), OnRepeatBehaviorChanged));

        private static readonly DependencyProperty AnimationControllerProperty = DependencyProperty.RegisterAttached(
            "AnimationController", typeof(ImageAnimationController), typeof(ImageBehavior), new PropertyMetadata(null));

        public static void SetAnimatedSource(Image image, ImageSource value)
        {
            image.SetValue(AnimatedSourceProperty, value);
        }

        /// <summary>
        /// Setting it again (for example a zero duration to stop, then Forever) restarts the
        /// current animation with the new value.
        /// </summary>
        public static void SetRepeatBehavior(Image image, RepeatBehavior value)
        {
            image.SetValue(RepeatBehaviorProperty, value);
        }

        /// <summary>
        /// Null while the image has no animated GIF (not set, still downloading, or a single frame).
        /// </summary>
        public static ImageAnimationController GetAnimationController(Image image)
        {
            return (ImageAnimationController)image.GetValue(AnimationControllerProperty);
        }

        private static void OnAnimatedSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var image = (Image)d;
            image.BeginAnimation(Image.SourceProperty, null);
            image.ClearValue(AnimationControllerProperty);

            var source = e.NewValue as ImageSource;
            image.Source = source;

            var bitmap = source as BitmapImage;
            if (bitmap == null)
                return;

            if (bitmap.IsDownloading)
            {
                // The frames are read once the download is done, if the source is still the same.
                EventHandler completed = null;
                completed = (s, args) =>
                {
                    bitmap.DownloadCompleted -= completed;
                    if (image.GetValue(AnimatedSourceProperty) == bitmap)
                        Start(image, bitmap);
                };
                bitmap.DownloadCompleted += completed;
                return;
            }
            Start(image, bitmap);
        }

        private static void OnRepeatBehaviorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var controller = GetAnimationController((Image)d);
            if (controller != null)
                controller.Play((RepeatBehavior)e.NewValue);
        }

        private static void Start(Image image, BitmapImage bitmap)
        {
            var animation = CreateAnimation(bitmap);
            if (animation == null)
                return;

            var controller = new ImageAnimationController(image, animation);
            image.SetValue(AnimationControllerProperty, controller);
            controller.Play((RepeatBehavior)image.GetValue(RepeatBehaviorProperty));
        }

        /// <summary>
        /// Returns null when the image is not a GIF with more than one frame.
        /// </summary>
        private static ObjectAnimationUsingKeyFrames CreateAnimation(BitmapImage bitmap)
        {
            if (bitmap.UriSource == null)
                return null;

            BitmapDecoder decoder;
            using (var stream = OpenStream(bitmap))
            {
                decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            }
            if (!(decoder is GifBitmapDecoder) || decoder.Frames.Count < 2)
                return null;

            int width = Query(decoder.Metadata, "/logscrdesc/Width", decoder.Frames[0].PixelWidth);
            int height = Query(decoder.Metadata, "/logscrdesc/Height", decoder.Frames[0].PixelHeight);

            var animation = new ObjectAnimationUsingKeyFrames();
            BitmapSource background = null;
            TimeSpan time = TimeSpan.Zero;
            foreach (BitmapFrame frame in decoder.Frames)
            {
                var metadata = frame.Metadata as BitmapMetadata;
                var rect = new Rect(Query(metadata, "/imgdesc/Left", 0), Query(metadata, "/imgdesc/Top", 0), frame.PixelWidth, frame.PixelHeight);

                BitmapSource composed = Compose(width, height, background, null, frame, rect);
                animation.KeyFrames.Add(new DiscreteObjectKeyFrame(composed, KeyTime.FromTimeSpan(time)));

                // The delay is in hundredths of a second; 0 is shown as 100 ms, as browsers do.
                int delay = Query(metadata, "/grctlext/Delay", 0);
                time += TimeSpan.FromMilliseconds(delay > 0 ? delay * 10 : 100);

                switch (Query(metadata, "/grctlext/Disposal", 0))
                {
                    case 2: // restore to background: the frame's area becomes transparent
                        background = Compose(width, height, composed, rect, null, rect);
                        break;
                    case 3: // restore to previous: the next frame is drawn over the same background
                        break;
                    default:
                        background = composed;
                        break;
                }
            }
            animation.Duration = time;
            return animation;
        }

        /// <summary>
        /// Reads the whole file: pack URIs from the application's resources, other URIs through
        /// WebClient with the bitmap's own cache policy, so a finished download comes from the cache.
        /// </summary>
        private static Stream OpenStream(BitmapImage bitmap)
        {
            Uri uri = bitmap.UriSource;
            if (uri.IsAbsoluteUri && uri.Scheme == "pack")
                return Application.GetResourceStream(uri).Stream;

            using (var client = new WebClient())
            {
                client.CachePolicy = bitmap.UriCachePolicy;
                return new MemoryStream(client.DownloadData(uri));
            }
        }

        private static int Query(BitmapMetadata metadata, string query, int fallback)
        {
            object value = metadata != null && metadata.ContainsQuery(query) ? metadata.GetQuery(query) : null;
            return value != null ? Convert.ToInt32(value) : fallback;
        }

        /// <summary>
        /// Draws under (minus the cleared rectangle, if any) and then frame at frameRect onto a
        /// canvas of the GIF's logical screen size.
        /// </summary>
        private static BitmapSource Compose(int width, int height, BitmapSource under, Rect? cleared, BitmapSource frame, Rect frameRect)
        {
            var full = new Rect(0, 0, width, height);
            var visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                if (under != null)
                {
                    if (cleared.HasValue)
                        dc.PushClip(new CombinedGeometry(GeometryCombineMode.Exclude, new RectangleGeometry(full), new RectangleGeometry(cleared.Value)));
                    dc.DrawImage(under, full);
                    if (cleared.HasValue)
                        dc.Pop();
                }
                if (frame != null)
                    dc.DrawImage(frame, frameRect);
            }
            var target = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            target.Render(visual);
            target.Freeze();
            return target;
        }
    }
}
