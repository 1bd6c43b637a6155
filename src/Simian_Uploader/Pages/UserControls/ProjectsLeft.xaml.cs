using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Simian_Uploader.DTO;
using SimianUploader.Constants;
using SimianUploader.Helpers;
using SimianUploader.Managers.DataManager;
using SimianUploader.Managers.NetworkManager;

namespace Simian_Uploader.Pages.UserControls
{
    /// <summary>
    /// The project tab's form: the project, the folder within it, and the description and tags
    /// sent with each file.
    /// </summary>
    public partial class ProjectsLeft : UserControl
    {
        public ProjectsLeft()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The compose screen holds this panel whatever the permission, so the projects are asked
        /// for only when the user may open the project tab.
        /// </summary>
        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            double permission = DataManager.Instance.CurrentPermission;
            if (permission == (int)PermissionConstants.PermissionCode.Full || permission == (int)PermissionConstants.PermissionCode.ProjectsOnly)
            {
                ServerManager.LaunchProjectListRequest(DataManager.Instance.CurrentUser.ApiToken, FinishedDownloadingData, this,
                    out HttpRequestIdConstants.ProjectListFinishedId);
            }
        }

        private void FinishedDownloadingData(ResponseReceivedEventArgs e)
        {
            bool isProjects = e.requestId == HttpRequestIdConstants.ProjectListFinishedId;
            if (!isProjects && e.requestId != HttpRequestIdConstants.ProjectFoldersFinishedId)
            {
                return;
            }
            if (e.isError)
            {
                DialogHelper.ShowMessageDialog(e.responseObject.ToString());
            }
            else if (isProjects)
            {
                ProjectsComboBox.ItemsSource = (List<Project>)e.responseObject;
                ProjectsComboBox.SelectedValue = DataManager.Instance.previousProject;
            }
            else
            {
                // Folder.ToString indents each folder by its depth in the tree.
                FoldersComboBox.ItemsSource = (List<Folder>)e.responseObject;
                FoldersComboBox.SelectedValue = DataManager.Instance.previousFolder;
            }
        }

        private void ProjectsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FoldersComboBox.ItemsSource = null;
            string projectId = GetProjectId();
            if (projectId != null)
            {
                ServerManager.LaunchProjectFolderListRequest(DataManager.Instance.CurrentUser.ApiToken, projectId, FinishedDownloadingData, this,
                    out HttpRequestIdConstants.ProjectFoldersFinishedId);
            }
        }

        /// <summary>
        /// The chosen project's id, or null when none is chosen.
        /// </summary>
        public string GetProjectId()
        {
            Project project = ProjectsComboBox.SelectedItem as Project;
            return project == null ? null : project.Id;
        }

        public double GetFolderId()
        {
            return ((Folder)FoldersComboBox.SelectedItem).Id;
        }

        public string GetDescription()
        {
            return DescriptionTextBox.Text;
        }

        /// <summary>
        /// The tags typed in, separated by commas.
        /// </summary>
        public List<String> GetTags()
        {
            return TagsTextBox.Text.Split(',').Select(tag => tag.Trim()).Where(tag => tag.Length > 0).ToList();
        }

        public bool isDataFilledCorrectly()
        {
            return ProjectsComboBox.SelectedItem != null && FoldersComboBox.SelectedItem != null;
        }
    }
}
