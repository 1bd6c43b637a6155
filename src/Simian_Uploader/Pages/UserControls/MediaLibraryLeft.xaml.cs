using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Simian_Uploader.DTO;
using SimianUploader.Constants;
using SimianUploader.DTO;
using SimianUploader.Helpers;
using SimianUploader.Managers.DataManager;
using SimianUploader.Managers.NetworkManager;

namespace Simian_Uploader.Pages.UserControls
{
    /// <summary>
    /// The media library tab's form: the category, its credits and the tags sent with each file.
    /// </summary>
    public partial class MediaLibraryLeft : UserControl
    {
        public MediaLibraryLeft()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The compose screen holds this panel whatever the permission, so the categories are
        /// asked for only when the user may open the media library.
        /// </summary>
        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            if (DataManager.Instance.IsManagedTagging)
            {
                TagsListBox.Visibility = Visibility.Visible;
                TagsTextBox.Visibility = Visibility.Collapsed;
            }
            double permission = DataManager.Instance.CurrentPermission;
            if (permission == (int)PermissionConstants.PermissionCode.Full || permission == (int)PermissionConstants.PermissionCode.MediaLibraryOnly)
            {
                ServerManager.LaunchMediaLibraryCategoriesRequest(DataManager.Instance.CurrentUser.ApiToken, FinishedDownloadingData, this,
                    out HttpRequestIdConstants.MediaLibraryCategoriesFinishedId);
            }
        }

        private void FinishedDownloadingData(ResponseReceivedEventArgs e)
        {
            bool isCategories = e.requestId == HttpRequestIdConstants.MediaLibraryCategoriesFinishedId;
            if (!isCategories && e.requestId != HttpRequestIdConstants.MediaLibraryCreditsFinishedId)
            {
                return;
            }
            if (e.isError)
            {
                DialogHelper.ShowMessageDialog(e.responseObject.ToString());
            }
            else if (isCategories)
            {
                CategoryComboBox.ItemsSource = (List<MediaLibraryCategory>)e.responseObject;
                CategoryComboBox.SelectedValue = DataManager.Instance.previousCategory;
            }
            else
            {
                // A labelled box for each active credit; the box's Tag is its attribute.
                foreach (MediaAttributeType credit in (List<MediaAttributeType>)e.responseObject)
                {
                    if ("Active".Equals(credit.Status))
                    {
                        CreditsStackPanel.Children.Add(new TextBlock() { Text = credit.AttributeName, Margin = new Thickness(0, 8, 0, 0) });
                        CreditsStackPanel.Children.Add(new TextBox() { Tag = credit });
                    }
                }
            }
        }

        private void CategoryComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CreditsStackPanel.Children.Clear();
            string categoryId = getSelectedCategoryId();
            if (categoryId == null)
            {
                return;
            }
            string token = DataManager.Instance.CurrentUser.ApiToken;
            ServerManager.LaunchMediaLibraryCreditListRequest(token, categoryId, FinishedDownloadingData, this,
                out HttpRequestIdConstants.MediaLibraryCreditsFinishedId);
            if (DataManager.Instance.IsManagedTagging)
            {
                TagsListBox.ItemsSource = ServerManager.GetTagsForCategory(token, categoryId);
            }
        }

        /// <summary>
        /// The chosen category's id, or null when none is chosen.
        /// </summary>
        public string getSelectedCategoryId()
        {
            MediaLibraryCategory category = CategoryComboBox.SelectedItem as MediaLibraryCategory;
            return category == null ? null : category.Id;
        }

        /// <summary>
        /// The credits shown, each with the text typed into its box.
        /// </summary>
        public List<MediaAttributeType> GetMediaLibraryAttributes()
        {
            List<MediaAttributeType> attributes = new List<MediaAttributeType>();
            foreach (TextBox box in CreditsStackPanel.Children.OfType<TextBox>())
            {
                MediaAttributeType credit = (MediaAttributeType)box.Tag;
                credit.AttributeValue = box.Text;
                attributes.Add(credit);
            }
            return attributes;
        }

        /// <summary>
        /// The tags chosen from the managed list, or those typed in, separated by commas.
        /// </summary>
        public List<String> GetTags()
        {
            if (DataManager.Instance.IsManagedTagging)
            {
                return TagsListBox.SelectedItems.Cast<string>().ToList();
            }
            return TagsTextBox.Text.Split(',').Select(tag => tag.Trim()).Where(tag => tag.Length > 0).ToList();
        }

        public bool isDataFilledCorrectly()
        {
            return CategoryComboBox.SelectedItem != null;
        }
    }
}
