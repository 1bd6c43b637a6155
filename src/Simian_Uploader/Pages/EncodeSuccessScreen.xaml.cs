using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Simian_Uploader.DTO;
using Simian_Uploader.Utils;

namespace Simian_Uploader.Pages
{
    /// <summary>
    /// The local tab's result: how many files were encoded into the output folder, and which
    /// were not.
    /// </summary>
    public partial class EncodeSuccessScreen : UserControl
    {
        private List<FileToUpload> failedFiles;
        private string outputDir;
        private int encodedCount;

        public EncodeSuccessScreen(List<FileToUpload> failedFiles, string outputDir, int encodedCount)
        {
            InitializeComponent();
            this.failedFiles = failedFiles;
            this.outputDir = outputDir;
            this.encodedCount = encodedCount;
        }

        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            EncodedFilesCounterText.Text = encodedCount + " file(s) successfully encoded";
            if (failedFiles != null && failedFiles.Count > 0)
            {
                foreach (FileToUpload file in failedFiles)
                {
                    FailedFilesContainer.Children.Add(new TextBlock()
                    {
                        Text = file.GetFileName(),
                        HorizontalAlignment = HorizontalAlignment.Center,
                        Foreground = ColorUtils.getColorFromRGB(0, 168, 235)
                    });
                }
            }
            else
            {
                EncodeFailedListParent.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The folder is made only by the first copy into it, so it may not exist yet when every
        /// file failed.
        /// </summary>
        private void OpenFolderButton_Click(object sender, RoutedEventArgs e)
        {
            Directory.CreateDirectory(outputDir);
            Process.Start(outputDir);
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            this.Content = new ComposeMediaUserControl(false, true);
        }
    }
}
