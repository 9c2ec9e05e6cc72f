using Messenger.Commons;
using System;
using System.Collections.Generic;
using System.Net.Cache;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Messenger.Resources.Control
{
    /// <summary>
    /// An Image that shows the picture at ImageUrl. Each URL is downloaded once; later
    /// CachedImages with the same URL share that bitmap.
    /// </summary>
    public class CachedImage : Image
    {
        /// <summary>
        /// Bitmaps by URL, kept for the life of the program. A failed download is dropped so the
        /// next use tries again.
        /// </summary>
        private static readonly Dictionary<string, BitmapImage> _cache = new Dictionary<string, BitmapImage>();

        #region Dependency Property
        public static readonly DependencyProperty ImageUrlProperty =
            DependencyProperty.Register("ImageUrl", typeof(string), typeof(CachedImage), new PropertyMetadata(null, ImageUrlChangedCallback));
        #endregion

        #region Property
        public string ImageUrl
        {
            get { return (string)GetValue(ImageUrlProperty); }
            set { SetValue(ImageUrlProperty, value); }
        }
        #endregion

        #region CallBack
        private static void ImageUrlChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var url = e.NewValue as string;
            ((CachedImage)d).Source = string.IsNullOrEmpty(url) ? null : GetBitmap(url);
        }
        #endregion

        #region Method
        private static BitmapImage GetBitmap(string url)
        {
            BitmapImage bitmap;
            if (_cache.TryGetValue(url, out bitmap))
                return bitmap;

            bitmap = new BitmapImage();
            bitmap.BeginInit();
            // OnLoad keeps the decoded picture in memory; the HTTP cache serves it after a restart.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.UriCachePolicy = new RequestCachePolicy(RequestCacheLevel.CacheIfAvailable);
            bitmap.UriSource = new Uri(url);
            bitmap.EndInit();
            bitmap.DownloadFailed += (s, args) =>
            {
                Logger.Error("CachedImage download failed: " + url + " " + args.ErrorException.Message);
                _cache.Remove(url);
            };
            _cache[url] = bitmap;
            return bitmap;
        }
        #endregion
    }
}
