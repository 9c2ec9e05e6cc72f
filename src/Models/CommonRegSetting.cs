/*
 * Reads and writes named values under subkeys of the current user's registry hive through one
 * shared instance, creating a subkey the first time a value is saved to it.
 */
namespace Messenger.Models
{
    using Commons;
    using Microsoft.Win32;
    using System.Windows;

    public class CommonRegSetting
    {
        public const string SUBKEY_MESSENGER = "Software\\Zenvoza\\Messenger";
        public const string SUBKEY_AUTO_LOGIN_INFO = CommonRegSetting.SUBKEY_MESSENGER + "\\AutoLoginInfo";

        public static CommonRegSetting Instance()
        {
            return Singleton<CommonRegSetting>.Instance;
        }

        private CommonRegSetting()
        {
        }

        /// <summary>
        /// Opens the key writable and creates it when absent, so Save works on a fresh profile.
        /// </summary>
        public object Save(string subKey, string name, object data)
        {
            var regKey = Registry.CurrentUser.OpenSubKey(subKey, true);
            if (regKey == null)
            {
                regKey = Registry.CurrentUser.CreateSubKey(subKey);
            }
            regKey.SetValue(name, data);
            return data;
        }

        /// <summary>
        /// Returns null when the subkey is missing, and GetValue also yields null when the name is
        /// absent. Unlike Save, it never creates the key.
        /// </summary>
        public object Load(string subKey, string name)
        {
            var regKey = Registry.CurrentUser.OpenSubKey(subKey, true);
            if (regKey == null)
            {
                return null;
            }

            return regKey.GetValue(name);
        }
    }
}
