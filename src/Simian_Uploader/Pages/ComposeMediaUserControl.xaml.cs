/*
 * Hosts an upload screen with three tabs (projects, media library and local encode) and sends the
 * chosen files on to a new UploadUserControl. The tab handlers set the shared isProject/isLocal
 * flags and show one grid, and UploadClick reads those flags to pick which panels to validate and
 * which UploadUserControl overload to build. On load, the two server tabs are disabled and then
 * re-enabled by the current permission, while the local tab is not touched. The settings window is
 * a single instance kept on DataManager, created on first use, reused after that, and hidden again
 * when an upload starts.
 */
using Simian_Uploader.Utils;
using SimianUploader.Constants;
using SimianUploader.Helpers;
using SimianUploader.Managers.DataManager;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Simian_Uploader.Pages
{
    /// <summary>
    /// Interaction logic for ComposeMediaUserControl.xaml
    /// </summary>
    public partial class ComposeMediaUserControl : UserControl
    {
        /// <summary>
        /// Set only by the tab handlers; true together with a false isLocal means the projects tab
        /// is active.
        /// </summary>
        private Boolean isProject = false;
        /// <summary>
        /// When both flags are false, the media library tab is active.
        /// </summary>
        private Boolean isLocal = false;

        public ComposeMediaUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The parameters hide the fields, so the fields are set only through the tab handler this
        /// calls; isLocal wins when both are true. The handlers ignore their sender and event
        /// arguments, so passing null is fine.
        /// </summary>
        public ComposeMediaUserControl(Boolean isProject, Boolean isLocal)
        {
            InitializeComponent();
            if (isLocal)
                LocalImageButton_MouseUp_1 (null, null);
            else if (isProject)
                ProjectsImageButton_MouseUp_1 (null, null);
            else
                MediaLibraryImageButton_MouseUp_1 (null, null);
        }

        /// <summary>
        /// Runs after either constructor has chosen a tab, so it changes which tab buttons are
        /// enabled but not which grid is visible.
        /// </summary>
        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            UserNameTextBox.Text = (DataManager.Instance.CurrentUser.UserName);
            MediaLibraryRightPanel.AddClickListener(UploadClick);
            ProjectsRightPanel.AddClickListener(UploadClick);
            LocalEncodePanel.AddClickListener(UploadClick);
            // Both server tabs start disabled so that only UpdateScreenByPermission can enable
            // them.
            MediaLibraryImageButton.IsEnabled = false;
            ProjectsImageButton.IsEnabled = false;
            UpdateScreenByPermission((int)DataManager.Instance.CurrentPermission);
        }

        /// <summary>
        /// Full unlocks both tabs, MediaLibraryOnly only the media library, ProjectsOnly only
        /// projects. PermissionDenied shows a dialog and unlocks nothing, and any other value
        /// silently unlocks nothing.
        /// </summary>
        private void UpdateScreenByPermission(int permission)
        {
            if (permission == (int)PermissionConstants.PermissionCode.Full)
            {
                MediaLibraryImageButton.IsEnabled = true;
                ProjectsImageButton.IsEnabled = true;
            }
            else if (permission == (int)PermissionConstants.PermissionCode.MediaLibraryOnly)
            {
                MediaLibraryImageButton.IsEnabled = true;
            }
            else if (permission == (int)PermissionConstants.PermissionCode.ProjectsOnly)
            {
                ProjectsImageButton.IsEnabled = true;
            }
            else if (permission == (int)PermissionConstants.PermissionCode.PermissionDenied)
            {
                DialogHelper.ShowMessageDialog("Sorry, you don't have permission to access this feature.");
            }
        }

        /// <summary>
        /// Shared by all three right-hand panels' upload buttons, so it reads the flags to tell
        /// which tab the click came from.
        /// </summary>
        private void UploadClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any error while hiding the settings window is swallowed, so the upload still
                // goes ahead.
                if (DataManager.Instance.SettingsWindows != null)
                {
                    DataManager.Instance.SettingsWindows.Hide();
                }
            }
            catch (Exception)
            {

            }
            // Each branch tests only its own tab and requires that tab's data to be valid, so
            // invalid data on the active tab ends in the message below.
            if (isLocal && LocalEncodePanel.isDataFilledCorrectly())
            {
                // Replacing this control's Content swaps the whole screen for the upload view, and
                // the tab panels are dropped with it.
                this.Content = new UploadUserControl(LocalEncodePanel.FilePathsList, LocalEncodePanel.outputPath);
            }
            else if (isProject && ProjectsLeftPanel.isDataFilledCorrectly() && ProjectsRightPanel.isDataFilledCorrectly())
            {

                // Both values are cast with as, so a selection that is not a string is logged and
                // stored as null.
                string selectedProject = ProjectsLeftPanel.ProjectsComboBox.SelectedValue as String;
                string selectedFolder = ProjectsLeftPanel.FoldersComboBox.SelectedValue as String;
                LoggingUtils.WriteLogToFile("selected project: " + selectedProject);
                LoggingUtils.WriteLogToFile("selected folder: " + selectedFolder);
                // Stored on the shared DataManager, where the selection outlives this control.
                DataManager.Instance.previousProject = selectedProject;
                DataManager.Instance.previousFolder = selectedFolder;
                // Uses the file list from the right panel and the folder, description, tags and
                // project id from the left panel.
                this.Content = new UploadUserControl( ProjectsRightPanel.FilePathsList, ProjectsLeftPanel.GetFolderId(), ProjectsLeftPanel.GetDescription(), ProjectsLeftPanel.GetTags(), ProjectsLeftPanel.GetProjectId () );
             }
            else if (!isProject && !isLocal && MediaLibraryLeftPanel.isDataFilledCorrectly() && MediaLibraryRightPanel.isDataFilledCorrectly())
            {

                // As with projects, the category is stored on DataManager and is logged as null
                // when the selected value is not a string.
                String selectedCategory = MediaLibraryLeftPanel.CategoryComboBox.SelectedValue as String;
                LoggingUtils.WriteLogToFile("selected category: " + selectedCategory);
                DataManager.Instance.previousCategory = selectedCategory;
                this.Content = new UploadUserControl(MediaLibraryRightPanel.FilePathsList, MediaLibraryLeftPanel.getSelectedCategoryId(), MediaLibraryLeftPanel.GetMediaLibraryAttributes(), MediaLibraryLeftPanel.GetTags());

            }
            else
                DialogHelper.ShowMessageDialog("No file selected!");
        }

        /// <summary>
        /// Each tab handler resets both flags and all three tab images and hides the other two
        /// grids, so only one grid is visible.
        /// </summary>
        private void ProjectsImageButton_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            isProject = true;
            isLocal = false;
            ProjectsImageButton.Source = new BitmapImage(new Uri("/Images/projects_tab_.png", UriKind.Relative));
            MediaLibraryImageButton.Source = new BitmapImage(new Uri("/Images/media_library_tab_.png", UriKind.Relative));
            LocalImageButton.Source = new BitmapImage(new Uri("/Images/tab_desktop_.png", UriKind.Relative));
            ProjectsGrid.Visibility = Visibility.Visible;
            MediaLibraryGrid.Visibility = Visibility.Hidden;
            LocalEncodeGrid.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Used by the parameterised constructor when neither flag is set.
        /// </summary>
        private void MediaLibraryImageButton_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            isProject = false;
            isLocal = false;
            ProjectsImageButton.Source = new BitmapImage(new Uri("/Images/projects_tab.png", UriKind.Relative));
            MediaLibraryImageButton.Source = new BitmapImage(new Uri("/Images/media_library_tab.png", UriKind.Relative));
            LocalImageButton.Source = new BitmapImage(new Uri("/Images/tab_desktop_.png", UriKind.Relative));
            ProjectsGrid.Visibility = Visibility.Hidden;
            MediaLibraryGrid.Visibility = Visibility.Visible;
            LocalEncodeGrid.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The local tab's button is never disabled in Loaded, so this tab stays reachable whatever
        /// the permission.
        /// </summary>
        private void LocalImageButton_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            isProject = false;
            isLocal = true;
            ProjectsImageButton.Source = new BitmapImage(new Uri("/Images/projects_tab.png", UriKind.Relative));
            MediaLibraryImageButton.Source = new BitmapImage(new Uri("/Images/media_library_tab_.png", UriKind.Relative));
            LocalImageButton.Source = new BitmapImage(new Uri("/Images/tab_desktop.png", UriKind.Relative));
            ProjectsGrid.Visibility = Visibility.Hidden;
            MediaLibraryGrid.Visibility = Visibility.Hidden;
            LocalEncodeGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Opens the settings screen in the shared window and passes it the window that hosts this
        /// control.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {

                if (DataManager.Instance.SettingsWindows == null)
                {
                    // Created only once; later clicks reuse the same window.
                    DataManager.Instance.SettingsWindows = new MainWindow();
                }
                // A new LoginUserControl replaces the content on every click, so earlier settings
                // content is not kept.
                DataManager.Instance.SettingsWindows.Content = new LoginUserControl(true, (MainWindow)Window.GetWindow(this));
                DataManager.Instance.SettingsWindows.Owner = Application.Current.MainWindow;
                DataManager.Instance.SettingsWindows.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                DataManager.Instance.SettingsWindows.Left = Application.Current.MainWindow.Left;
                DataManager.Instance.SettingsWindows.Top = Application.Current.MainWindow.Top;
                DataManager.Instance.SettingsWindows.Show();
                // Setting Normal after Show restores the window if it was left minimised.
                DataManager.Instance.SettingsWindows.WindowState = WindowState.Normal;
                DataManager.Instance.SettingsWindows.Focus();
            }
            catch (Exception ex)
            {
                // The error is only logged and the user sees no message.
                LoggingUtils.WriteLogToFile("Exception starting settings screen: " + ex.Message);
            }


        }

        private void PrefsButton_Click(object sender, RoutedEventArgs e)
        {
            // A new modeless preferences window is created on every click, so repeated clicks open
            // several windows.
            PreferencesWindow w = new PreferencesWindow();
            w.Show();
        }

     }
}
