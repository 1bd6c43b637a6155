using System.IO;
using System.IO.IsolatedStorage;
using Newtonsoft.Json;
using SimianUploader.DTO;

namespace SimianUploader.Utils
{
    /// <summary>
    /// Keeps the remembered user as JSON in the user's isolated store.
    /// </summary>
    class IsolatedStorageUtils
    {
        private const string USER_FILE = "user.json";

        public static void SaveUserObject(UserObject user)
        {
            // CreateFile truncates any earlier user.json, so each save replaces the remembered
            // user instead of adding to it.
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForAssembly())
            using (StreamWriter writer = new StreamWriter(store.CreateFile(USER_FILE)))
            {
                writer.Write(JsonConvert.SerializeObject(user));
            }
        }

        /// <summary>
        /// Null when no user is stored.
        /// </summary>
        public static UserObject GetUserObject()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                // Checked first so a first start returns null instead of OpenFile throwing.
                if (!store.FileExists(USER_FILE))
                {
                    return null;
                }
                using (StreamReader reader = new StreamReader(store.OpenFile(USER_FILE, FileMode.Open)))
                {
                    // A file holding the JSON literal null also comes back as null.
                    return JsonConvert.DeserializeObject<UserObject>(reader.ReadToEnd());
                }
            }
        }

        public static void ClearIsolatedStorage()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                // Checked first so logging out with no remembered user does nothing.
                if (store.FileExists(USER_FILE))
                {
                    store.DeleteFile(USER_FILE);
                }
            }
        }
    }
}
