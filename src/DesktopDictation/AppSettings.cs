using System.Configuration;

namespace DesktopDictation
{
    public static class AppSettings
    {
        public static string get(string key, string defaultValue)
        {
            return ConfigurationManager.AppSettings[key] ?? defaultValue;
        }

        /// <summary>
        /// "Y" and "true" read as true, as the other settings use Y/N.
        /// </summary>
        public static bool get(string key, bool defaultValue)
        {
            string value = ConfigurationManager.AppSettings[key];
            if (value == null)
                return defaultValue;
            return value == "Y" || value.ToLowerInvariant() == "true";
        }
    }
}
