/*
 * Keeps app-wide session state (current user, permission, storage figures, previous selections) in
 * one shared instance, and builds encoding profiles from JSON stored as embedded resources.
 * LoadDefaultProfiles must run before GetProfileNames or GetSelectedProfile, because both loop
 * over EncodingProfiles, which is null until it is loaded. Each profile resource is read as bytes
 * and decoded to text. It is then parsed, and its 16:9, 4:3 and dynamic bitrate arrays are copied
 * into lists on a Profile. DeleteAllData resets only the user and the permission, leaving profiles
 * and the other fields as they were.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using SimianUploader.DTO;
using Simian_Uploader;
using Simian_Uploader.DTO;
using Simian_Uploader.Utils;
using Simian_Uploader.Properties;
using Newtonsoft.Json.Linq;

namespace SimianUploader.Managers.DataManager
{
    class DataManager
    {
        private static DataManager _instance = null;

        public List<Profile> EncodingProfiles;
        public UserObject CurrentUser { get; set; }
        public MainWindow SettingsWindows { get; set; }
        public int ExitCounter { get; set; }
        public double CurrentPermission { get; set; }
        public bool ShouldReloadPermission { get; set; }
        public bool IsManagedTagging { get; set; }
        public String previousProject { get; set; }
        public String previousFolder { get; set; }
        public String previousCategory { get; set; }
        public double storageQuota { get; set; }
        public double storageUsed { get; set; }
        public bool processingInProgress { get; set; }

        public DataManager()
        {
            CurrentUser = null;
            // NaN marks the permission as not yet known. NaN never equals anything, itself
            // included, so callers must test it with double.IsNaN.
            CurrentPermission = double.NaN;
        }

        public void LoadDefaultProfiles()
        {
            // Builds a new list each time, so a second call reloads the profiles instead of
            // appending duplicates.
            EncodingProfiles = new List<Profile>();
            // Each name must match a resource key. A missing key yields null bytes, and the
            // MemoryStream constructor then throws.
            string[] profileNames = { "SimianRecommended", "High", "Ultra" };
            foreach ( string name in profileNames )
            {
                string jsonString = _ReadProfileJsonFromResource(name);
                LoggingUtils.WriteLogToFile("Loading " + name);

                JObject profileJson = JObject.Parse(jsonString);
                Profile profile = new Profile();
                profile.name = (string)profileJson["profileName"];

                JArray presets16_9 = (JArray)profileJson["encodePresets"]["16_9"];
                JArray presets4_3 = (JArray)profileJson["encodePresets"]["4_3"];
                JArray dynamicBitrates = (JArray)profileJson["dynamicBitrates"];

                // The four lists are filled in step, so index i in height, width, min and max
                // bitrate describes one preset. For example, the second preset lands at index 1 in
                // all four.
                foreach (JObject preset in presets16_9.Children())
                {
                    profile.Decoding16_9Height.Add((int)preset["height"]);
                    profile.Decoding16_9Width.Add((int)preset["width"]);
                    profile.Decoding16_9MinBitrates.Add((string)preset["minBitrate"]);
                    profile.Decoding16_9MaxBitrates.Add((string)preset["maxBitrate"]);
                }

                foreach (JObject preset in presets4_3.Children())
                {
                    profile.Decoding4_3Height.Add((int)preset["height"]);
                    profile.Decoding4_3Width.Add((int)preset["width"]);
                    profile.Decoding4_3MinBitrates.Add((string)preset["minBitrate"]);
                    profile.Decoding4_3MaxBitrates.Add((string)preset["maxBitrate"]);
                }

                foreach ( JObject bitrate in dynamicBitrates.Children() )
                {
                    // Each entry pairs a minimum size with the min and max bitrate used from that
                    // size upward in the list.
                    DynamicBitrate dynaBitrate = 
                        new DynamicBitrate( (int)bitrate["minSize"],
                                            (string)bitrate["minBitrate"],
                                            (string)bitrate["maxBitrate"] );
                    profile.DynamicBitrates.Add(dynaBitrate);
                }

                EncodingProfiles.Add(profile);
            }
            LoggingUtils.WriteLogToFile("Loaded default profiles");
        }

        public List<String> GetProfileNames()
        {
            List<String> profileNames = new List<string>();
            foreach (Profile profile in EncodingProfiles)
            {
                profileNames.Add(profile.name);
            }
            return profileNames;
        }

        public Profile GetSelectedProfile()
        {
            // If no name matches the saved setting, an empty Profile is returned rather than null.
            Profile selectedProfile = new Profile();
            string selectedProfileName = Settings.Default.SelectedProfile;
            // The loop never breaks, so if two profiles share the selected name, the last one
            // wins.
            foreach (Profile profile in EncodingProfiles)
            {
                if (profile.name == selectedProfileName)
                {
                    selectedProfile = profile;
                }
            }
            return selectedProfile;
        }

        public static void DeleteAllData()
        {
            if (Instance != null)
            {
                Instance.CurrentUser = null;
                Instance.CurrentPermission = double.NaN;
            }
        }

        // private methods
        private static string _ReadProfileJsonFromResource(string name)
        {
            // The resource is stored as a byte array. StreamReader decodes it, detecting a byte
            // order mark or else reading it as UTF-8.
            byte[] byteArray = (byte[]) Simian_Uploader.Properties.Resources.ResourceManager.GetObject(name, Simian_Uploader.Properties.Resources.Culture);
            using (Stream stream = new MemoryStream(byteArray))
            {
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Created lazily on first read, without locking. The setter lets callers replace the
        /// instance or clear it, and the next read after a null assignment builds a fresh one.
        /// </summary>
        public static DataManager Instance
        {
            get
            {
                if ( _instance == null)
                {
                    _instance = new DataManager();
                }
                return _instance;
            }
            set
            {
                _instance = value;
            }
        }
    } // end of DataManager class
} // end of namespace
