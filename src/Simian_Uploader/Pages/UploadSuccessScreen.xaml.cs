/*
 * Shows the result of an upload batch: how many files succeeded, the names of any that failed, and
 * a refresh of the storage quota. It keeps the parameters of the original upload so that the
 * try-again handler can rebuild an upload screen for just the failed files. The handler picks the
 * folder-based or media-type-based form according to which of those parameters are set. The other
 * buttons return to the compose screen, open the server address in the browser, or show the shared
 * settings window.
 */
using SimianUploader.Constants;
using Simian_Uploader.DTO;
using SimianUploader.Managers.DataManager;
using SimianUploader.Managers.NetworkManager;
using Simian_Uploader.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Simian_Uploader.Pages
{
    public partial class UploadSuccessScreen : UserControl
    {
        List<FileToUpload> unUploadedFiles;
        /// <summary>
        /// NaN stands for "no folder"; the try-again handler checks it with Double.IsNaN.
        /// </summary>
        private double folderID = Double.NaN;
        private string projectID;
        private string description;
        private List<string> tags;
        private List<MediaAttributeType> MediaAttributes;
        private string MediaTypeId;
        private int FileUploadCounter;
        private Boolean IsProjects;
        public UploadSuccessScreen(List<FileToUpload> unUploadedFiles, double folderID, string description, List<String> tags, string MediaTypeId, List<MediaAttributeType> MediaAttributes, int FileUploadCounter, Boolean IsProjects, string projectID)
        {
            InitializeComponent();
            this.unUploadedFiles = unUploadedFiles;
            this.projectID = projectID;
            this.folderID = folderID;
            this.description = description;
            this.tags = tags;
            this.MediaAttributes = MediaAttributes;
            this.MediaTypeId = MediaTypeId;
            this.FileUploadCounter = FileUploadCounter;
            this.IsProjects = IsProjects;
        }

		private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
		{
			UploadedFilesCounterText.Text = FileUploadCounter + " file(s) successfully uploaded";
			UserNameTextBox.Text = DataManager.Instance.CurrentUser.UserName;
			// With no failed files, both the failure list and the try-again button are hidden.
			if (unUploadedFiles != null && unUploadedFiles.Count > 0)
			{
				for (int i = 0; i < unUploadedFiles.Count; i++)
				{
					CorruptFilesContainer.Children.Add(CreateTBByName(unUploadedFiles[i].GetFileName()));
				}
			}
			else
			{
				UploadFailedListParent.Visibility = System.Windows.Visibility.Hidden;
				TryAgainButton.Visibility = System.Windows.Visibility.Hidden;
			}
			LoggingUtils.WriteLogToFile("Reloading quota info");
			// getQuota reports success as a bool; the fetched values are read back from
			// DataManager and only written to the log here.
			if (ServerManager.getQuota(DataManager.Instance.CurrentUser.ApiToken))
			{
				LoggingUtils.WriteLogToFile("Got storage info: quota " + DataManager.Instance.storageQuota + ", used " + DataManager.Instance.storageUsed);
			}
			else
			{
				LoggingUtils.WriteLogToFile("Failed to retrieve quota info");
			}
		}

        /// <summary>
        /// Each failed file name is shown as a centred 16-point Arial line in the RGB colour
        /// (0,168,235).
        /// </summary>
        private TextBlock CreateTBByName(String name)
        {
            return new TextBlock()
            {
                Text = name,
                FontSize = 16,
                FontFamily = new FontFamily("Arial"),
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 4, 0, 0),
                Foreground = ColorUtils.getColorFromRGB(0,168,235)
            };
        }

        private void BackToHomeButton_Click_1(object sender, RoutedEventArgs e)
        {
            // IsProjects chooses the first flag passed to the compose screen; the second flag is
            // always false.
            if (IsProjects)
            {
                this.Content = new ComposeMediaUserControl(true, false);
            }
            else
            {
                this.Content = new ComposeMediaUserControl(false, false);
            }
        }

        private void SimianAccountButton_Click_1(object sender, RoutedEventArgs e)
        {
            // Opens the server address set during sign-in.
            Process.Start(ServerConstants.BASE_SIMIAN_URL);
        }

        /// <summary>
        /// The settings window is kept in DataManager, created on first use and reused after that.
        /// Its content is replaced each time with a settings-mode login form whose mainWindow is
        /// this control's window, so logging out from settings resets this window.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if(DataManager.Instance.SettingsWindows == null)
            {
                DataManager.Instance.SettingsWindows = new MainWindow();
            }
            DataManager.Instance.SettingsWindows.Content = new LoginUserControl(true, (MainWindow)Window.GetWindow(this)); 
            DataManager.Instance.SettingsWindows.Show();
            DataManager.Instance.SettingsWindows.WindowState = WindowState.Normal;
            DataManager.Instance.SettingsWindows.Focus();
        }

        /// <summary>
        /// Hides an open settings window before leaving this screen.
        /// </summary>
        private void TryAgainButton_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            if(DataManager.Instance.SettingsWindows != null && DataManager.Instance.SettingsWindows.IsVisible)
            {
                DataManager.Instance.SettingsWindows.Hide();
            }

            if (unUploadedFiles != null && unUploadedFiles.Count > 0)
            {
                // Folder route: no attributes, no media type, and a folder id. Media route: a
                // non-empty attribute list and a media type. Any other mix, such as an empty
                // attribute list, falls back to the selection screen.
                if (MediaAttributes == null && string.IsNullOrEmpty(MediaTypeId) && !Double.IsNaN(folderID))
                {
                    this.Content = new UploadUserControl(unUploadedFiles, folderID, description, tags, projectID);
                }
                else if(MediaAttributes != null && MediaAttributes.Count > 0 && !string.IsNullOrEmpty(MediaTypeId))
                {
                    this.Content = new UploadUserControl(unUploadedFiles, MediaTypeId, MediaAttributes, tags);
                }
                else
                {
                    this.Content = new SelectionUserControl();
                }
            }
            else
            {
                this.Content = new SelectionUserControl();
            }
        }
    }
}
