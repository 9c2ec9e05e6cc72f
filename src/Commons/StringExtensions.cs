using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Messenger.Commons
{
    public static class StringExtensions
    {
        /// <summary>
        /// Rewrites JSON text on one line without indentation, for the log. Example:
        /// "{\r\n  \"a\": 1\r\n}" becomes "{\"a\":1}". Values are kept as written (date strings are
        /// not reformatted). Text that is not JSON throws JsonReaderException.
        /// </summary>
        public static string JsonToSimpleString(this string json)
        {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                return JToken.ReadFrom(reader).ToString(Formatting.None);
            }
        }
    }
}
