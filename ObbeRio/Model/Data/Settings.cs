using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace ObbeRio.Model.Data
{
    public static class Settings
    {
        /// <summary>
        /// Every value is read and written under this settings file name.
        /// </summary>
        private const string FileName = "HsMobileSettings";

        /**
         * Member variables that store settings keys.
         *  Use these keys with ISettings to store and retrieve app preferences for the user.
         **/
        private const string UsernameId = "pref_username";
        private const string PasswordId = "pref_password";
        private const string DefaultSystemLicenseId = "pref_default_system_license";
        /// <summary>
        /// The key string says static ip but holds a hostname or IP; changing a key string orphans
        /// values already stored.
        /// </summary>
        private const string HostnameOrIpId = "pref_static_ip";
        private const string HttpsId = "pref_https";
        private const string AutoLoginId = "pref_stay_logged_in";

        //// CrossSetting offers the (preferred) Current pattern for accessing app settings.
        private static ISettings AppSettings => CrossSettings.Current;

        // user credentials
        public static string Username
        {
            // An unset key reads back as an empty string.
            get => AppSettings.GetValueOrDefault(UsernameId, string.Empty, FileName);
            set => AppSettings.AddOrUpdateValue(UsernameId, value, FileName);
        }
        public static string Password
        {
            get => AppSettings.GetValueOrDefault(PasswordId, string.Empty, FileName);
            set => AppSettings.AddOrUpdateValue(PasswordId, value, FileName);
        }

        // Last selected system's license.
        public static string DefaultSystemLicense
        {
            get => AppSettings.GetValueOrDefault(DefaultSystemLicenseId, string.Empty, FileName);
            set => AppSettings.AddOrUpdateValue(DefaultSystemLicenseId, value, FileName);
        }

        // hostname/ip address and Https Preferences
        public static string HostnameOrIp
        {
            get => AppSettings.GetValueOrDefault(HostnameOrIpId, string.Empty, FileName);
            set => AppSettings.AddOrUpdateValue(HostnameOrIpId, value, FileName);
        }
        public static bool Https
        {
            // Https and AutoLogin read as false until set.
            get => AppSettings.GetValueOrDefault(HttpsId, false, FileName);
            set => AppSettings.AddOrUpdateValue(HttpsId, value, FileName);
        }

        //auto-login preference
        public static bool AutoLogin
        {
            get => AppSettings.GetValueOrDefault(AutoLoginId, false, FileName);
            set => AppSettings.AddOrUpdateValue(AutoLoginId, value, FileName);
        }

        //Convenience method to determine if preferences exist and are non-empty
        public static bool AreCredentialsStored()
        {
            // Each property reads the store again, so this does two lookups; whitespace-only
            // values count as stored.
            return !string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password);
        }

    }
}
