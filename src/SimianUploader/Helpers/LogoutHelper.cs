using System.Net;
using Simian_Uploader.Properties;
using SimianUploader.Managers.NetworkManager;
using SimianUploader.Utils;

namespace SimianUploader.Helpers
{
    class LogoutHelper
    {
        /// <summary>
        /// Forgets the user, the remembered user and the session cookies, and saves the emptied
        /// session so the next start opens the login page.
        /// </summary>
        public static void PerformLogout()
        {
            Managers.DataManager.DataManager.DeleteAllData();
            IsolatedStorageUtils.ClearIsolatedStorage();
            ServerManager.cookieContainer = new CookieContainer();
            Settings.Default.Session = "";
            Settings.Default.Save();
        }
    }
}
