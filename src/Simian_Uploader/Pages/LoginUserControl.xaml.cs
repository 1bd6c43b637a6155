/*
 * Runs the sign-in form. It points the shared server constants at the address the user enters,
 * sends a sign-in request, and on success stores the returned user in the shared data manager
 * before swapping in the selection screen. LogInClick starts the request, and
 * FinishedDownloadingData receives the result, matching it by the id written into
 * HttpRequestIdConstants.LoginFinishedId. On a first connection error it appends "/v2/" to the
 * address and retries once, and it strips that suffix again if the attempt finally fails. When
 * built with isSettings true, the same control serves as a settings panel filled in from the
 * current user.
 */
using Simian_Uploader.Utils;
using SimianUploader.Constants;
using SimianUploader.DTO;
using SimianUploader.Helpers;
using SimianUploader.Managers.DataManager;
using SimianUploader.Managers.NetworkManager;
using SimianUploader.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Simian_Uploader.Pages
{
    public partial class LoginUserControl : UserControl
    {
        /// <summary>
        /// When true, the Loaded handler switches the form to its settings layout and fills in the
        /// stored address and user name.
        /// </summary>
        private Boolean isSettings;
        /// <summary>
        /// Allows one automatic "/v2/" retry; Button_Click_2 sets it again and the retry clears it.
        /// </summary>
        private Boolean HaveToStartAgain = true;
        private MainWindow mainWindow;
        /// <summary>
        /// Records that "/v2/" was appended so the four characters can be removed if the retried
        /// request also fails.
        /// </summary>
        private Boolean isV2Added = false;
       
        /// <summary>
        /// This constructor leaves mainWindow null, so a successful login replaces this control's
        /// own Content instead of a window's.
        /// </summary>
        public LoginUserControl()
        {
            try { InitializeComponent(); } catch (Exception ex) { LoggingUtils.WriteLogToFile("LoginUserControl constructor exception: " + ex.Message); }
        }

        public LoginUserControl(Boolean isSettings, MainWindow mw)
        {
            try { InitializeComponent();
            this.isSettings = isSettings;
            mainWindow = mw;
            } catch (Exception ex) { LoggingUtils.WriteLogToFile("LoginUserControl(bool isSettings,MainWindow mw) constructor exception: " + ex.Message); }
        }

        /// <summary>
        /// Shows the progress ring while a sign-in request is outstanding; during the automatic
        /// retry it is already active and stays on.
        /// </summary>
        private void LockScreen()
        {

            if (!LogInProgressRing.IsActive)
            {
                LogInProgressRing.IsActive = true;
            }
        }

        private void UnlockScreen()
        {

             if (LogInProgressRing.IsActive)
             {
                 LogInProgressRing.IsActive = false;
             }
        }

        /// <summary>
        /// Sets HaveToStartAgain again so every press of this button gets its own single "/v2/"
        /// retry.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            HaveToStartAgain = true;
            LogInClick();
        }

        private void LogInClick()
        {
            try
            {
                // All three fields must be non-empty; otherwise no request is sent and a dialog
                // asks for them.
                if (UsernameEditField.Text.Length > 0 && PasswordField.Password.Length > 0 && SimianURLEditField.Text.Length > 0)
                {
                    LockScreen();
                    // These constants are static, so the address written here applies to every
                    // later request; entered text "host" gives BASE_SIMIAN_URL = BASE_HTTPS_PREFIX
                    // + "host".
                    ServerConstants.BASE_HTTP_USER_URL = SimianURLEditField.Text;
                    ServerConstants.BASE_SIMIAN_URL = ServerConstants.BASE_HTTPS_PREFIX + ServerConstants.BASE_HTTP_USER_URL;
                    // The id of the new request is written into the shared LoginFinishedId through
                    // the out parameter, so only this request's response passes the check in
                    // FinishedDownloadingData.
                    ServerManager.LaunchSignInRequest(UsernameEditField.Text, PasswordField.Password, FinishedDownloadingData, this, out HttpRequestIdConstants.LoginFinishedId);
                }
                else
                {
                    DialogHelper.ShowMessageDialog("Please fill out all required fields.");
                }
            }
            catch (Exception ex) { LoggingUtils.WriteLogToFile("LogInClick exception: " + ex.Message); }
        }

        private void FinishedDownloadingData(ResponseReceivedEventArgs e)
        {
            try
            {
                // Responses carrying any other request id are ignored.
                if (HttpRequestIdConstants.LoginFinishedId == e.requestId)
                {
                    if (!e.isError)
                    {
                        UnlockScreen();
                        // A successful response that is not a UserObject only hides the progress
                        // ring and leaves the form in place.
                        if (e.responseObject is UserObject)
					    {
							ServerManager.SaveCookies();
							DataManager.Instance.ShouldReloadPermission = true;
                            DataManager.Instance.CurrentUser = (UserObject)e.responseObject;
                            DataManager.Instance.CurrentUser.SimianUrl = ServerConstants.BASE_HTTP_USER_URL;
                            DataManager.Instance.CurrentUser.UserName = UsernameEditField.Text;
                            // With remember-me checked the user is saved to isolated storage;
                            // otherwise storage is cleared, so a user saved earlier is forgotten.
                            if (RememberMePictureBox.IsChecked == true && RememberMePictureBox.IsChecked.HasValue)
                            {
                                IsolatedStorageUtils.SaveUserObject(DataManager.Instance.CurrentUser);
                            }
                            else
                            {
                                IsolatedStorageUtils.ClearIsolatedStorage();
                            }
                            // In the settings case the owning window gets the selection screen and
                            // this control's window is hidden; without a window only this
                            // control's content is replaced.
                            if (mainWindow != null)
                            {
                                mainWindow.Content = new SelectionUserControl(); 
                                Window myWindow = Window.GetWindow(this);
                                if (myWindow != null)
                                {
                                    myWindow.Hide();
                                }
                            }
                            else
                            {
                                Content = new SelectionUserControl();
                            }
                        }
                    }
                    else
                    {
                        // Only a connection error triggers the retry, and only once per button
                        // press.
                        if (HaveToStartAgain && e.isConnectionError)
                        {
                            // For example "host" becomes "host/v2/", and LogInClick runs again
                            // with that address.
                            SimianURLEditField.Text = SimianURLEditField.Text + "/v2/";
                            HaveToStartAgain = false;
                            isV2Added = true;
                            LogInClick();
                        }
                        else
                        {
                            UnlockScreen();
                            if (isV2Added)
                            {
                                // Removes the four characters "/v2/", turning "host/v2/" back into
                                // "host" before the error is shown.
                                SimianURLEditField.Text = SimianURLEditField.Text.Substring(0, SimianURLEditField.Text.Length - 4);
                                isV2Added = false;
                            }
                            DialogHelper.ShowMessageDialog(e.responseObject.ToString());
                        }
                    }
                }
            }
            catch (Exception ex) { LoggingUtils.WriteLogToFile("FinishedDownloadingData exception: " + ex.Message); }
        }

        private void PasswordField_GotFocus_1(object sender, RoutedEventArgs e)
        {
            PasswordHint.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// The hint comes back only when the user leaves the field with it still empty.
        /// </summary>
        private void PasswordField_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if (PasswordField.Password.Length > 0)
            {
                PasswordHint.Visibility = System.Windows.Visibility.Hidden;
            }

            else
            {
                PasswordHint.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Settings mode reads DataManager.Instance.CurrentUser, so it needs a signed-in user; any
        /// exception here is only logged.
        /// </summary>
        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            try
            {
                VersionTextBox.Focus();
                if (isSettings)
                {
                    SettingHeader.Visibility = System.Windows.Visibility.Visible;
                    LogInButton.Visibility = System.Windows.Visibility.Hidden;
                    SettingsButton.Visibility = System.Windows.Visibility.Visible;
                    SimianURLEditField.Text = DataManager.Instance.CurrentUser.SimianUrl;
                    UsernameEditField.Text = DataManager.Instance.CurrentUser.UserName;
                }
                // Remember-me starts checked exactly when a saved user object exists in isolated
                // storage.
                if (IsolatedStorageUtils.GetUserObject() != null)
                {
                    RememberMePictureBox.IsChecked = true;
                }
                else
                {
                    RememberMePictureBox.IsChecked = false;
                }
            }
            catch (Exception ex) { LoggingUtils.WriteLogToFile("LoginUserControl - UserControl_Loaded_1 exception: " + ex.Message); }
        }

        /// <summary>
        /// Logs out, puts a fresh login form into the window given to the two-argument constructor,
        /// and hides the window that holds this control.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            LogoutHelper.PerformLogout();
            mainWindow.Content = new LoginUserControl();
            Window myWindow = Window.GetWindow(this);
            if (myWindow != null)
            {
                myWindow.Hide();
            }
        }

        /// <summary>
        /// Closes the settings view by hiding its window rather than closing it.
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            Window myWindow = Window.GetWindow(this);
            if (myWindow != null)
            {
                myWindow.Hide();
            }
        }

        /// <summary>
        /// Runs the action only for the Return key; every other key is passed over.
        /// </summary>
        public static void isEnter(Action action, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                action();
            }
        }

        private void PasswordField_KeyDown_1(object sender, KeyEventArgs e)
        {
            isEnter(() => {
                this.LogInClick();
            }, e);
        }

        /// <summary>
        /// Enter moves focus from the address field to the user name field, from there to the
        /// password field, and in the password field it submits.
        /// </summary>
        private void SimianURLEditField_KeyDown_1(object sender, KeyEventArgs e)
        {
            isEnter(() => {
                UsernameEditField.Focus();

            }, e);
        }

        private void UsernameEditField_KeyDown_1(object sender, KeyEventArgs e)
        {
            isEnter(() => {
                PasswordField.Focus();

            }, e);
        }
    }
}
