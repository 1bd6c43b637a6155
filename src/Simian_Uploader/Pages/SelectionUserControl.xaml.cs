/*
 * A WPF page shown with the user's name that lets them open compose views, a settings window and a
 * preferences window, and enables its media library and projects buttons according to the user's
 * permission. On load it checks for an update, fetches the storage quota and the managed-tagging
 * flag, then either reuses the permission cached in DataManager or requests it from the server. A
 * requested permission comes back through FinishedDownloadingData, which matches the request id
 * before applying it. UpdateScreenByPermission then enables the allowed buttons and stops the
 * progress ring.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using Newtonsoft.Json;
using Simian_Uploader.Utils;
using SimianUploader;
using SimianUploader.Constants;
using SimianUploader.Helpers;
using SimianUploader.Managers.DataManager;
using SimianUploader.Managers.NetworkManager;

namespace Simian_Uploader.Pages
{
    /// <summary>
    /// Interaction logic for SelectionUserControl.xaml
    /// </summary>
    public partial class SelectionUserControl : UserControl
    {
        public SelectionUserControl()
        {
            InitializeComponent();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Replacing Content swaps this control's visual tree for the compose view. The flag
            // pair (true, false) differs from those used by Button_Click_2 and LocalButton_Click.
            Content = new ComposeMediaUserControl(true, false);
        }

        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            UserNameTextBox.Text = DataManager.Instance.CurrentUser.UserName;

            // Both buttons start disabled, so neither can be used until a permission is applied.
            // UpdateScreenByPermission only ever enables them.
            MediaLibraryButton.IsEnabled = false;
            ProjectsButton.IsEnabled = false;

            // The update banner appears only when the check returns true. Clicking its image opens
            // the download URL.
            if (ServerManager.CheckForRtveUpdates())
            {
                updateCheckPanel.Visibility = Visibility.Visible;
            }

            // The logged quota and used values are read from DataManager after the call returns
            // true.
            if (ServerManager.getQuota(DataManager.Instance.CurrentUser.ApiToken))
            {
                LoggingUtils.WriteLogToFile("Got storage info: quota " + DataManager.Instance.storageQuota + ", used " + DataManager.Instance.storageUsed);
            }
            else
            {
                LoggingUtils.WriteLogToFile("Failed to retrieve quota info");
            }

            // Determine if the current server has the option of managed tagging enabled
            DataManager.Instance.IsManagedTagging = ServerManager.CheckTaggingOption(DataManager.Instance.CurrentUser.ApiToken);

            // The permission is fetched when a reload is flagged or no value is cached yet (NaN).
            // Otherwise the cached value is applied at once, without the spinner.
            if (DataManager.Instance.ShouldReloadPermission || Double.IsNaN(DataManager.Instance.CurrentPermission))
            {
                SelectionProgressRing.IsActive = true;
                // The request id is written through out into the shared constant, and
                // FinishedDownloadingData acts only on a response carrying that same id.
                ServerManager.GetUserPermissionsRequest(DataManager.Instance.CurrentUser.ApiToken,
                    DataManager.Instance.CurrentUser.UserId, FinishedDownloadingData, this,
                   out HttpRequestIdConstants.GetPermissionsFinishedId);
            }
            else
            {
                UpdateScreenByPermission((int)DataManager.Instance.CurrentPermission);
            }
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            Content = new ComposeMediaUserControl(false, false);
        }

        private void FinishedDownloadingData(ResponseReceivedEventArgs e)
        {
            // An exception in handling the response is logged and told, and the ring stops.
            try
            {
                if (!e.isError)
                {
                    // A response with another id or a non-int payload is ignored, leaving both
                    // buttons disabled.
                    if (HttpRequestIdConstants.GetPermissionsFinishedId == e.requestId && e.responseObject is int)
                    {
                        DataManager.Instance.CurrentPermission = (int)e.responseObject;
                        UpdateScreenByPermission((int)DataManager.Instance.CurrentPermission);
                    }
                }
                else
                {
                    // For an error response, the payload's text is shown as the message.
                    DialogHelper.ShowMessageDialog(e.responseObject.ToString());
                }
            } catch(Exception ex)
            {
                SelectionProgressRing.IsActive = false;
                LoggingUtils.WriteLogToFile("Exception in SelectionUserControl.FinishedDownloadingData: " + ex.Message);
                DialogHelper.ShowMessageDialog(ex.Message);
            }
        }
        
        private void UpdateScreenByPermission(int permission)
        {
            // Each known code enables its own set of buttons: Full enables both, and ProjectsOnly
            // enables only ProjectsButton. PermissionDenied enables none and shows a message. Any
            // other value enables nothing, but the ring still stops below.
            if (permission == (int)PermissionConstants.PermissionCode.Full)
            {
                MediaLibraryButton.IsEnabled = true;
                ProjectsButton.IsEnabled = true;
            }
            else if (permission == (int)PermissionConstants.PermissionCode.MediaLibraryOnly)
            {
                MediaLibraryButton.IsEnabled = true;
            }
            else if (permission == (int)PermissionConstants.PermissionCode.ProjectsOnly)
            {
                ProjectsButton.IsEnabled = true;
            }
            else if (permission == (int)PermissionConstants.PermissionCode.PermissionDenied)
            {
                DialogHelper.ShowMessageDialog("Sorry, you don't have permission to access this feature.");
            }

            SelectionProgressRing.IsActive = false;
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            // The settings window is created once and kept in DataManager, so later clicks reuse
            // the same MainWindow.
            if (DataManager.Instance.SettingsWindows == null)
            {
                DataManager.Instance.SettingsWindows = new MainWindow();
            }

            // The content is replaced on every click with a new LoginUserControl, which is given
            // the window hosting this page.
            DataManager.Instance.SettingsWindows.Content = new LoginUserControl(true, (MainWindow)Window.GetWindow(this));
            DataManager.Instance.SettingsWindows.Owner = Application.Current.MainWindow;
            DataManager.Instance.SettingsWindows.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            DataManager.Instance.SettingsWindows.Left = Application.Current.MainWindow.Left;
            DataManager.Instance.SettingsWindows.Top = Application.Current.MainWindow.Top;
            DataManager.Instance.SettingsWindows.Show();
            // Setting the state to Normal restores a reused window that was minimized before it
            // takes focus.
            DataManager.Instance.SettingsWindows.WindowState = WindowState.Normal;
            DataManager.Instance.SettingsWindows.Focus();
          
        }

        private void updateCheckImage_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Process.Start(ServerConstants.UPDATE_DOWNLOAD_URL);
        }

        private void LocalButton_Click(object sender, RoutedEventArgs e)
        {
            Content = new ComposeMediaUserControl(false, true);
        }

        private void PrefsButton_Click(object sender, RoutedEventArgs e)
        {
            // Each click opens a new, unowned preferences window, shown without blocking this
            // page.
            PreferencesWindow preferences = new PreferencesWindow();
            preferences.Show();
        }
    }
}
