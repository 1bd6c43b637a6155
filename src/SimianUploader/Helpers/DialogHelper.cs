using System.Windows;

namespace SimianUploader.Helpers
{
    class DialogHelper
    {
        /// <summary>
        /// A message box. It has no owner, so worker threads may call it too.
        /// </summary>
        public static void ShowMessageDialog(string message)
        {
            MessageBox.Show(message);
        }
    }
}
