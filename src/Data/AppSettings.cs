/*
 * Holds app-wide settings in one lazily created shared instance. Username, password and the setup
 * flag are read from and written to the platform settings store through CrossSettings on every
 * access. Schema, hostname, instance id and registration token are plain properties held only in
 * memory. Schema and hostname are taken from environment variables at construction, with fixed
 * fallbacks.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;


namespace EasyIoTCloud.Data
{
    public class AppSettings
    {
        #region Fields

        /// <summary>
        /// Volatile, so a thread that sees a non-null reference also sees the instance's
        /// constructor writes.
        /// </summary>
        private static volatile AppSettings instance;
        private static object syncRoot = new object();

        #endregion

        #region Settings

        private const string SettingsUsernameKey = "settings_username";
        private static readonly string SettingsUsernameDefault = string.Empty;

        private const string SettingsPasswordKey = "settings_password";
        private static readonly string SettingsPasswordDefault = string.Empty;

        private const string SettingsSetupfinishedKey = "settings_setupfinished";
        private static readonly bool SettingsSetupfinishedDefault = false;

        public string Schema { get; set; }

        public string Hostname { get; set; }

        public string InstanceId { get; set; }

        public string InstantRegistrationToken { get; set; }
    
        #endregion

        /// <summary>
        /// Every get and set goes straight to the settings store, so a change is visible to any
        /// AppSettings object and persists across launches.
        /// </summary>
        public string Username
        {
            get { return AppSettingsPlatform.GetValueOrDefault(SettingsUsernameKey, SettingsUsernameDefault); }
            set { AppSettingsPlatform.AddOrUpdateValue(SettingsUsernameKey, value); }
        }

        public string Password
        {
            get { return AppSettingsPlatform.GetValueOrDefault(SettingsPasswordKey, SettingsPasswordDefault); }
            set { AppSettingsPlatform.AddOrUpdateValue(SettingsPasswordKey, value); }
        }

        public bool SetupFinished
        {
            get { return AppSettingsPlatform.GetValueOrDefault(SettingsSetupfinishedKey, SettingsSetupfinishedDefault); }
            set { AppSettingsPlatform.AddOrUpdateValue(SettingsSetupfinishedKey, value); }
        }

        public static AppSettings Instance
        {
            get
            {
                // Double-checked locking: the outer check skips the lock once the instance exists.
                // The inner check stops two threads that both passed the outer check from each
                // creating an instance.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new AppSettings();
                        }
                    }
                }

                return instance;
            }
        }

        private static ISettings AppSettingsPlatform
        {
            get
            {
                    return CrossSettings.Current;
            }
        }

        #region Constructors

        public AppSettings()
        {
            Schema = System.Environment.GetEnvironmentVariable("APP_SCHEMA") ?? "https";
            Hostname = System.Environment.GetEnvironmentVariable("APP_HOSTNAME") ?? "api-host.example";
        }

        #endregion
    }
}
