/*
 * Collects local video files for encoding and lets the user pick where the encoded output goes.
 * Drag-and-drop and the multi-select open dialog both feed AddFilesByPathArray, which walks
 * folders recursively through WalkDirectory and passes each file path to AddFileToContainer.
 * There, paths already in FilePathsList are skipped, videos get a DroppedFilesUserControl row, and
 * names of other files are gathered into errormessage, shown once per batch. FilePathsList and the
 * stack panel's children are added to and removed from together, and the placeholder shows only
 * while the panel is empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Simian_Uploader.DTO;
using Simian_Uploader.Utils;
using SimianUploader.Helpers;
using Microsoft.Win32;

namespace Simian_Uploader.Pages.UserControls
{
    /// <summary>
    /// Interaction logic for LocalEncodeUserControl.xaml
    /// </summary>
    public partial class LocalEncodeUserControl : UserControl
    {

        /// <summary>
        /// Set to a default folder under the user's Personal folder on load, and replaced when the
        /// user picks a folder.
        /// </summary>
        public string outputPath;



        public LocalEncodeUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stays null until the first batch is added; isDataFilledCorrectly treats null as empty.
        /// </summary>
        public List<FileToUpload> FilePathsList {get; set;} 

        private bool isMediaLibrary;

        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            // This runs on each Loaded event, so at that point the default replaces whatever value
            // the field held.
            outputPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Simian BRATEBEX Output";
            SelectOutPathLabel.Text = outputPath;
        }

        private void Grid_DragEnter_1(object sender, DragEventArgs e)
        {
            // Only file drops get the Copy effect; other dragged data keeps the default.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effects = DragDropEffects.Copy;
        }

        private void Grid_Drop_1(object sender, DragEventArgs e)
        {
            // The as cast gives null when the dropped data is not a string array, and then nothing
            // is added.
            string[] droppedFiles = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (droppedFiles != null)
            {
                AddFilesByPathArray(droppedFiles);
            }
        }

        /// <summary>
        /// Comma-separated names of rejected files, cleared at the start of each batch.
        /// </summary>
        private string errormessage = "";

        private void AddFilesByPathArray(string[] files)
        {
            if (FilePathsList == null)
            {
                FilePathsList = new List<FileToUpload>();
            }

            errormessage = "";


            foreach (string file in files)
            {
                FileAttributes fileAttr = File.GetAttributes(file);
                if ((fileAttr & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    WalkDirectory(new DirectoryInfo(file));
                }
                else
                {
                    AddFileToContainer(file);
                }
            }

            if (FilesContainerStackPanel.Children.Count > 0)
            {
                FilesPlaceHolder.Visibility = Visibility.Hidden;
            }
            else
            {
                FilesPlaceHolder.Visibility = Visibility.Visible;
            }

            // Appending stops once the text reaches 500 characters, so it can pass 500 by one
            // name. For example, at 490 characters a 20-character name plus ", " gives 512, later
            // names are dropped, and " and more..." is added.
            if (errormessage != null && errormessage.Length > 0)
            {
               DialogHelper.ShowMessageDialog("File type not supported: " + errormessage +(errormessage.Length>500 ? " and more..." : ""));
            }

        }

        private void AddFileToContainer(string filepath)
        {
            // The duplicate check runs before the row control is built, so a path dropped twice
            // keeps a single row.
            if (!FileToUpload.ContainsFilePath(FilePathsList, filepath))
            {
                DroppedFilesUserControl viewcontrol = new DroppedFilesUserControl(filepath, Image_MouseUp_1, isMediaLibrary, false, "", false);
                if (viewcontrol.FullFileUrl.IsVideo)
                {
                    FilePathsList.Add(viewcontrol.FullFileUrl);
                    this.FilesContainerStackPanel.Children.Add(viewcontrol);
                }else
                {
                    if(errormessage!=null && errormessage.Length<500){
                        errormessage = errormessage + viewcontrol.FullFileUrl.GetFileName() + ", ";
                    }
                }
            }
        }

        private void WalkDirectory(DirectoryInfo directory)
        {
            try
            {
                // Files are added before subfolders are visited. If access is denied partway, the
                // files already added stay and the rest of that folder is skipped.
                foreach (var e in directory.GetFiles())
                {
                    AddFileToContainer(e.FullName);
                }

                var subDirectories = directory.GetDirectories();
                foreach (var sub in subDirectories)
                {
                    WalkDirectory(sub);
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // A folder the user may not read, such as a protected folder or junction, is
                // skipped and the rest of the batch is still added.
                LoggingUtils.WriteLogToFile("Skipping folder " + directory.FullName + ": " + ex.Message);
            }
        }

        private void Image_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            // Each row's remove Image carries its DroppedFilesUserControl in Tag, which is how the
            // click finds the row and its list entry.
            DroppedFilesUserControl control = (DroppedFilesUserControl)((Image)sender).Tag;
            FilesContainerStackPanel.Children.Remove(control);
            FilePathsList.Remove(control.FullFileUrl);
            if (FilesContainerStackPanel.Children.Count > 0)
            {
                FilesPlaceHolder.Visibility = Visibility.Hidden;
            }
            else
            {
                FilesPlaceHolder.Visibility = Visibility.Visible;
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {

            var fileDialog = new OpenFileDialog();
            fileDialog.Multiselect = true;
            // Any file can be chosen here; non-video files are rejected later in
            // AddFileToContainer.
            fileDialog.Filter = "Media Files|*.*";

            bool? result = fileDialog.ShowDialog();

            if (result == true)
            {
                AddFilesByPathArray(fileDialog.FileNames);
            }
        }

        public void AddClickListener(RoutedEventHandler buttonClick)
        {
            // Detaching first means repeated calls with the same handler leave it attached only
            // once.
            UploadButton.Click -= buttonClick;
            UploadButton.Click += buttonClick;
        }



        public bool isDataFilledCorrectly()
        {

            // True only when at least one video is queued; the output folder is not checked.
            return FilePathsList != null && FilePathsList.Count > 0;
        }



        private void SelectOutPathButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();

            folderBrowserDialog1.Description = "Select the location where you want the encoded video files to be saved.";
            System.Windows.Forms.DialogResult result = folderBrowserDialog1.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // Only an OK result changes the path; cancelling keeps the previous folder.
                outputPath = folderBrowserDialog1.SelectedPath;

                SelectOutPathLabel.Text = outputPath;
            }
        }
    }
}
