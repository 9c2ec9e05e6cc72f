using System;

namespace Messenger.Commons.Utils
{
    public class StringUtils
    {
        /// <summary>
        /// Null or unparsable text counts as 0 bytes and gives "0 Bytes".
        /// </summary>
        public static string GetFileSize(string byteCountStr)
        {
            long byteCount;

            if (!Int64.TryParse(byteCountStr, out byteCount))
            {
                byteCount = 0;
            }

            return GetFileSize(byteCount);
        }
        
        public static double ToDouble(string origin, double defaultValue = 0)
        {
            if (string.IsNullOrWhiteSpace(origin))
            {
                return defaultValue;
            }

            if (String.IsNullOrEmpty(origin))
            {
                return defaultValue;
            }
            double temp;
            // Parsing uses the current culture, so the accepted decimal separator depends on the
            // thread's culture settings.
            if (!double.TryParse(origin, out temp))
            {
                return defaultValue;
            }
            return temp;
        }

        /// <summary>
        /// The "##.#" format keeps at most one decimal and drops a trailing ".0". For example, 1536
        /// gives 1.5 and "1.5 KB", and 1048576 gives "1 MB". Zero and negative counts stay "0
        /// Bytes".
        /// </summary>
        public static string GetFileSize(long byteCount)
        {
            string size = "0 Bytes";
            if (byteCount >= 1073741824.0)
                size = String.Format("{0:##.#}", byteCount / 1073741824.0) + " GB";
            else if (byteCount >= 1048576.0)
                size = String.Format("{0:##.#}", byteCount / 1048576.0) + " MB";
            else if (byteCount >= 1024.0)
                size = String.Format("{0:##.#}", byteCount / 1024.0) + " KB";
            else if (byteCount > 0 && byteCount < 1024.0)
                size = byteCount.ToString() + " Bytes";

            return size;
        }
    }
}
