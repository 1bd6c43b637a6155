/*
 * Shows and edits user preferences. The constructor fills the encoding-profile menu with names
 * from the data manager and selects the stored values, and each control handler writes its new
 * value to the application settings and saves right away. No separate apply step is needed.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Simian_Uploader.Properties;
using SimianUploader.Managers.DataManager;

namespace Simian_Uploader
{
    public partial class PreferencesWindow : Window
    {
        public PreferencesWindow()
        {
            InitializeComponent();

            List<string> profileNames = DataManager.Instance.GetProfileNames();
            foreach (string profileName in profileNames)
            {
                encodingProfileMenu.Items.Add(profileName);
            }

            // The stored profile is selected only if it matches one of the names just added, so
            // the menu must be filled first.
            encodingProfileMenu.SelectedItem = Settings.Default.SelectedProfile;
            audioFormatMenu.SelectedValue = Settings.Default.AudioFormat;

            if (Settings.Default.AlwaysPreserveOriginal)
            {
                preserveOriginalCheckbox.IsChecked = true;
                return;
            }
            preserveOriginalCheckbox.IsChecked = false;
        }

        private void encodingProfileMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is assumed non-null here, since ToString on a cleared selection would
            // throw.
            Settings.Default.SelectedProfile = encodingProfileMenu.SelectedItem.ToString();
            Settings.Default.Save();
            SummaryView.NavigateToString(DataManager.Instance.GetSelectedProfile().summary());
        }

        private void preserveOriginalCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            Settings.Default.AlwaysPreserveOriginal = true;
            Settings.Default.Save();
        }

        private void preserveOriginalCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            Settings.Default.AlwaysPreserveOriginal = false;
            Settings.Default.Save();
        }

        private void audioFormatMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Each audio menu item is expected to be a ComboBoxItem, and its content text is the
            // value stored.
            Settings.Default.AudioFormat = ((ComboBoxItem)audioFormatMenu.SelectedItem).Content.ToString();
            Settings.Default.Save();
        }
    }
}
