using System.Windows;
using System.Windows.Media.Imaging;

namespace Messenger.Commons.Utils
{
    /// <summary>
    /// Reads application resources. A missing key throws ResourceReferenceKeyNotFoundException.
    /// </summary>
    public static class ResourceUtils
    {
        /// <summary>
        /// The resource as text: a string resource as it is, an image resource as its URI.
        /// </summary>
        public static string FindResource(string key)
        {
            return Application.Current.FindResource(key).ToString();
        }

        /// <summary>
        /// The resource as T, or null when it is of another type.
        /// </summary>
        public static T FindResource<T>(string key) where T : class
        {
            return Application.Current.FindResource(key) as T;
        }

        public static BitmapImage GetBitmapImageResource(string key)
        {
            return FindResource<BitmapImage>(key);
        }
    }
}
