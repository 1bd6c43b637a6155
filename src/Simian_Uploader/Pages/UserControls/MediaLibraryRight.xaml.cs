using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using Simian_Uploader.DTO;
using Simian_Uploader.Utils;

namespace Simian_Uploader.Pages.UserControls
{
    /// <summary>
    /// The files panel of the media library and project tabs. Every file is kept: videos and
    /// audio are encoded before upload, anything else is sent as it is.
    /// </summary>
    public partial class MediaLibraryRight : UserControl
    {
        public List<FileToUpload> FilePathsList { get; set; }

        public MediaLibraryRight()
        {
            InitializeComponent();
            FilePathsList = new List<FileToUpload>();
        }

        private void Grid_DragEnter_1(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effects = DragDropEffects.Copy;
        }

        private void Grid_Drop_1(object sender, DragEventArgs e)
        {
            string[] droppedFiles = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (droppedFiles != null)
            {
                AddFilesByPathArray(droppedFiles);
            }
        }

        private void AddFilesByPathArray(string[] files)
        {
            foreach (string file in files)
            {
                // The path is trimmed of a trailing backslash before GetDirectoryName. Otherwise
                // "C:\Media\Shoot\" would give the folder itself as the parent, and its name would
                // drop out of the relative paths.
                if ((File.GetAttributes(file) & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    // Paths inside the folder start at the folder's own name.
                    WalkDirectory(new DirectoryInfo(file), Path.GetDirectoryName(file.TrimEnd('\\')));
                }
                else
                {
                    AddFileToContainer(file, false, "");
                }
            }
            // Recomputed after every batch, including an empty one: the placeholder shows only
            // while no file is listed.
            FilesPlaceHolder.Visibility = FilesContainerStackPanel.Children.Count > 0 ? Visibility.Hidden : Visibility.Visible;
        }

        private void WalkDirectory(DirectoryInfo directory, string rootParent)
        {
            // Each level of the walk catches its own failure. An unreadable subfolder skips only
            // its own subtree, but if GetFiles fails, this folder's subfolders are skipped too.
            try
            {
                // A folder's own files are listed before those of its subfolders.
                foreach (FileInfo file in directory.GetFiles())
                {
                    // Example: dropping C:\Media\Shoot gives rootParent C:\Media, so
                    // C:\Media\Shoot\a\b.mp4 becomes "Shoot/a/b.mp4".
                    string relativePath = file.FullName.Substring(rootParent.Length).TrimStart('\\').Replace('\\', '/');
                    AddFileToContainer(file.FullName, true, relativePath);
                }
                foreach (DirectoryInfo sub in directory.GetDirectories())
                {
                    WalkDirectory(sub, rootParent);
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // A folder the user may not read, such as a protected folder or junction, is
                // skipped and the rest of the batch is still added.
                LoggingUtils.WriteLogToFile("Skipping folder " + directory.FullName + ": " + ex.Message);
            }
        }

        private void AddFileToContainer(string filepath, bool isFolderEntry, string relativePath)
        {
            // Paths ContainsFilePath finds in FilePathsList are skipped, so a file dropped twice
            // is listed once.
            if (!FileToUpload.ContainsFilePath(FilePathsList, filepath))
            {
                DroppedFilesUserControl viewcontrol = new DroppedFilesUserControl(filepath, Image_MouseUp_1, true, isFolderEntry, relativePath, true);
                // FilePathsList and the panel's children are always added to and removed from
                // together.
                FilePathsList.Add(viewcontrol.FullFileUrl);
                FilesContainerStackPanel.Children.Add(viewcontrol);
            }
        }

        private void Image_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            // The cast holds only while the remove icon's Tag is its DroppedFilesUserControl;
            // anything else throws here.
            DroppedFilesUserControl control = (DroppedFilesUserControl)((Image)sender).Tag;
            FilesContainerStackPanel.Children.Remove(control);
            FilePathsList.Remove(control.FullFileUrl);
            FilesPlaceHolder.Visibility = FilesContainerStackPanel.Children.Count > 0 ? Visibility.Hidden : Visibility.Visible;
        }

        private void AddFilesButton_Click(object sender, RoutedEventArgs e)
        {
            var fileDialog = new OpenFileDialog();
            fileDialog.Multiselect = true;
            // Any file type is accepted, since files that are not video or audio are uploaded
            // unchanged.
            fileDialog.Filter = "All Files|*.*";
            if (fileDialog.ShowDialog() == true)
            {
                AddFilesByPathArray(fileDialog.FileNames);
            }
        }

        private void AddFolderButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
            folderDialog.Description = "Select a folder to upload with its subfolders.";
            if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                AddFilesByPathArray(new string[] { folderDialog.SelectedPath });
            }
        }

        public void AddClickListener(RoutedEventHandler buttonClick)
        {
            // Removing first means that calling this again with the same handler leaves it
            // attached once, so one click starts one upload.
            UploadButton.Click -= buttonClick;
            UploadButton.Click += buttonClick;
        }

        /// <summary>
        /// An upload may start only once at least one file is listed.
        /// </summary>
        public bool isDataFilledCorrectly()
        {
            return FilePathsList.Count > 0;
        }
    }
}
