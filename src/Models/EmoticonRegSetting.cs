/*
 * Keeps emoticon data per type under an Emoticon subkey of the messenger registry key. Each value
 * is named by the logged-in user's UserSeq, so users on one machine keep separate values under the
 * same key.
 */
namespace Messenger.Models
{
    using Commons;
    using Microsoft.Win32;

    public class EmoticonRegSetting
    {
        public static EmoticonRegSetting Instance()
        {
            return Singleton<EmoticonRegSetting>.Instance;
        }

        public string EmoticonCategory;
        public string RecentEmoticon;

        private string regSubkey;

        private EmoticonRegSetting()
        {
            regSubkey = CommonRegSetting.SUBKEY_MESSENGER + "\\Emoticon";
        }


        /// <summary>
        /// Creates the subkey on the first save and returns data as given.
        /// </summary>
        public string Save(string type, string data)
        {
            string subKey = regSubkey + "\\" + type;

            var regKey = Registry.CurrentUser.OpenSubKey(subKey, true);
            if (regKey == null)
            {
                regKey = Registry.CurrentUser.CreateSubKey(subKey);
            }

            regKey.SetValue(Auth.Instance().UserSeq, data);
            return data;
        }

        /// <summary>
        /// A missing subkey is created and null is returned. A value that is absent or is not a
        /// string also gives null.
        /// </summary>
        public string Load(string type)
        {
            string subKey = regSubkey + "\\" + type;

            var regKey = Registry.CurrentUser.OpenSubKey(subKey, true);
            if (regKey == null)
            {
                Registry.CurrentUser.CreateSubKey(subKey);
                return null;
            }

            return regKey.GetValue(Auth.Instance().UserSeq) as string;
        }
    }
}
