using System;
using Microsoft.Win32;

namespace Messenger.Commons
{
    /// <summary>
    /// Facts about the machine reported by SystemInfo, read from the registry.
    /// </summary>
    public static class SystemInfoCheck
    {
        public static bool Is64Bit()
        {
            return Environment.Is64BitOperatingSystem;
        }

        /// <summary>
        /// The installed .NET Framework 4.x version, e.g. "4.8", from the Release value of
        /// HKLM\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full (Microsoft's documented minimum
        /// Release numbers). An older Release gives the key's Version value; an empty string when
        /// the key is missing.
        /// </summary>
        public static string NETInstalled
        {
            get
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
                {
                    if (key == null)
                    {
                        return string.Empty;
                    }

                    object release = key.GetValue("Release");
                    if (release is int)
                    {
                        int releaseKey = (int)release;
                        if (releaseKey >= 533320) return "4.8.1";
                        if (releaseKey >= 528040) return "4.8";
                        if (releaseKey >= 461808) return "4.7.2";
                        if (releaseKey >= 461308) return "4.7.1";
                        if (releaseKey >= 460798) return "4.7";
                        if (releaseKey >= 394802) return "4.6.2";
                        if (releaseKey >= 394254) return "4.6.1";
                        if (releaseKey >= 393295) return "4.6";
                        if (releaseKey >= 379893) return "4.5.2";
                        if (releaseKey >= 378675) return "4.5.1";
                        if (releaseKey >= 378389) return "4.5";
                    }

                    return key.GetValue("Version") as string ?? string.Empty;
                }
            }
        }

        /// <summary>
        /// The major version of Internet Explorer, e.g. "11". svcVersion is read first, because
        /// from IE10 on Version holds "9.x". An empty string when neither value exists.
        /// </summary>
        public static string GetInternetExplorerMajorVersion()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer"))
            {
                if (key == null)
                {
                    return string.Empty;
                }

                string version = key.GetValue("svcVersion") as string ?? key.GetValue("Version") as string;
                if (string.IsNullOrEmpty(version))
                {
                    return string.Empty;
                }

                return version.Split('.')[0];
            }
        }
    }
}
