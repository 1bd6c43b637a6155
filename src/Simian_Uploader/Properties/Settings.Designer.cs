namespace Simian_Uploader.Properties
{
    /// <summary>
    /// The user's settings, kept per user between runs.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// The serialized cookie container of the last session, in Base64.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Session
        {
            get
            {
                return ((string)(this["Session"]));
            }
            set
            {
                this["Session"] = value;
            }
        }

        /// <summary>
        /// The profileName of the encoding profile in use; the first profile by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Simian Recommended")]
        public string SelectedProfile
        {
            get
            {
                return ((string)(this["SelectedProfile"]));
            }
            set
            {
                this["SelectedProfile"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("MP3")]
        public string AudioFormat
        {
            get
            {
                return ((string)(this["AudioFormat"]));
            }
            set
            {
                this["AudioFormat"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AlwaysPreserveOriginal
        {
            get
            {
                return ((bool)(this["AlwaysPreserveOriginal"]));
            }
            set
            {
                this["AlwaysPreserveOriginal"] = value;
            }
        }
    }
}
