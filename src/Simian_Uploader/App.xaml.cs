using System.Windows;
using Simian_Uploader.Properties;

namespace Simian_Uploader
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// ServerManager.SaveCookies only sets the session setting, so the settings are written
        /// here, once the main window has closed.
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            Settings.Default.Save();
        }
    }
}
