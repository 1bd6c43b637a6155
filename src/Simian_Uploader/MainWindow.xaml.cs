/*
 * Main application window that picks the first screen at start-up and controls shutdown. The
 * constructor restores saved cookies and the stored user; it shows the login screen when there is
 * no user and otherwise points the server URLs at that user's address. Closing the window runs
 * through a guarded exit sequence: it confirms when work is running, saves cookies, stops the
 * encoder and shuts the application down.
 */
using System;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SimianUploader.Constants;
using SimianUploader.Helpers;
using SimianUploader.Managers;
using SimianUploader.Managers.DataManager;
using Simian_Uploader.Pages;
using Simian_Uploader.Utils;
using SimianUploader.Managers.NetworkManager;
using Simian_Uploader.Properties;
using SimianUploader.Utils;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;


namespace Simian_Uploader
{
	public partial class MainWindow : Window
	{
		public UploadUserControl currentUploadUserControl { get; set; }

        public MainWindow()
        {
			// The counter is reset here so the first Closing event runs the full exit sequence.
			DataManager.Instance.ExitCounter = 0;
			InitializeComponent();

			DataManager.Instance.LoadDefaultProfiles();

		    try
		    {
			    if (!string.IsNullOrEmpty(Settings.Default.Session))
		            ServerManager.LoadCookies();

		        if (DataManager.Instance.CurrentUser == null)
		            DataManager.Instance.CurrentUser = IsolatedStorageUtils.GetUserObject();

		        if (DataManager.Instance.CurrentUser == null)
		        {
		            Content = new LoginUserControl();
		        }
		        else
		        {
		            // The base URLs must be set before the selection screen makes any request.
		            ServerConstants.BASE_HTTP_USER_URL = DataManager.Instance.CurrentUser.SimianUrl;
		            ServerConstants.BASE_SIMIAN_URL = ServerConstants.BASE_HTTPS_PREFIX +
		                                              ServerConstants.BASE_HTTP_USER_URL;

		            Content = new SelectionUserControl();
		        }
            }
		    catch (Exception err)
		    {
		        LoggingUtils.WriteLogToFile("Main window constructor exception: " + err.Message);
		        LogoutHelper.PerformLogout();
		    }

        }

		private void Window_Closing_1(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				// When the settings window is open, closing the main window only hides settings
				// and keeps the app running.
				if (DataManager.Instance.SettingsWindows != null && DataManager.Instance.SettingsWindows.IsVisible == true)
				{
					DataManager.Instance.SettingsWindows.Hide();
					DataManager.Instance.SettingsWindows = null;
					e.Cancel = true;
				}
				else if (DataManager.Instance.ExitCounter == 0)
				{
					if (DataManager.Instance.processingInProgress)
					{
						MessageBoxResult result = MessageBox.Show("You have encodes / uploads in progress. Do you really want to exit?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Question);
						if (result == MessageBoxResult.No)
						{
							e.Cancel = true;
							return;
						}
					}

					// The counter is raised before Shutdown, so any later Closing event skips the
					// prompt and cleanup.
					DataManager.Instance.ExitCounter++;
					ServerManager.SaveCookies();
					try
					{
						if (currentUploadUserControl != null)
						{
							currentUploadUserControl.KillFFmpeg();
						}
					}
					catch (Exception)
					{
					}


					Application.Current.Shutdown();
				}
			}
			catch (Exception err)
			{
				LoggingUtils.WriteLogToFile("Main window exit exception: " + err.Message);
			}
		}

		private void CommandBinding_Executed_1(object sender, ExecutedRoutedEventArgs e)
		{
			Process.Start(ServerConstants.SIMIAN_HELP_URL);
		}
	}
}
