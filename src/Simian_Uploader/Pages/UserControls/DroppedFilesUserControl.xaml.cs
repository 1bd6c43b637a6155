using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Simian_Uploader.DTO;
using Simian_Uploader.Properties;
using Simian_Uploader.Utils;
using SimianUploader.Managers.DataManager;

namespace Simian_Uploader.Pages.UserControls
{
    /// <summary>
    /// One row of a files panel: the file, its encode size for a video, and a remove image whose
    /// Tag is this row.
    /// </summary>
    public partial class DroppedFilesUserControl : UserControl
    {
        public FileToUpload FullFileUrl { get; set; }

        public DroppedFilesUserControl(string filePath, MouseButtonEventHandler removeClick, bool isMediaLibrary, bool isFolderEntry, string relativePath, bool canPreserveOriginal)
        {
            InitializeComponent();
            FullFileUrl = new FileToUpload();
            FullFileUrl.FilePath = filePath;
            FullFileUrl.FileSize = new FileInfo(filePath).Length;
            FullFileUrl.IsFolderEntry = isFolderEntry;
            FullFileUrl.RelativePath = relativePath;

            // Without ffprobe's answer the file stays a plain file and is sent as it is.
            string probeJson = RunFfprobe(filePath);
            if (probeJson != null)
            {
                bool isVideo, isAudioOnly;
                FullFileUrl.VideoDetail = new VideoDetail(probeJson, out isVideo, out isAudioOnly);
                FullFileUrl.IsVideo = isVideo;
                FullFileUrl.IsAudioOnly = isAudioOnly;
            }

            FileNameTextBlock.Text = FullFileUrl.GetFileName();
            RemoveImage.Tag = this;
            RemoveImage.MouseUp += removeClick;

            if (FullFileUrl.IsVideo)
            {
                DecodingComboBox.ItemsSource = GetDecodingOptions(FullFileUrl.VideoDetail);
                DecodingComboBox.Visibility = Visibility.Visible;
                // The first size, right after "Do not encode".
                DecodingComboBox.SelectedIndex = 1;
                if (canPreserveOriginal)
                {
                    PreserveOriginalCheckBox.IsChecked = Settings.Default.AlwaysPreserveOriginal;
                    PreserveOriginalCheckBox.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// "Do not encode", then the selected profile's sizes for the source's ratio that are no
        /// wider than the source; a source of another ratio, or smaller than every size, is offered
        /// its own size.
        /// </summary>
        private static List<DecodingOption> GetDecodingOptions(VideoDetail detail)
        {
            List<DecodingOption> options = new List<DecodingOption>();
            options.Add(new DecodingOption());
            Profile profile = DataManager.Instance.GetSelectedProfile();
            List<int> widths = null, heights = null;
            if (detail.VideoWidth / detail.VideoHeight == 16.0 / 9.0)
            {
                widths = profile.Decoding16_9Width;
                heights = profile.Decoding16_9Height;
            }
            else if (detail.VideoWidth / detail.VideoHeight == 4.0 / 3.0)
            {
                widths = profile.Decoding4_3Width;
                heights = profile.Decoding4_3Height;
            }
            for (int i = 0; widths != null && i < widths.Count; i++)
            {
                if (widths[i] <= detail.VideoWidth)
                {
                    options.Add(new DecodingOption(widths[i], heights[i]));
                }
            }
            if (options.Count == 1)
            {
                options.Add(new DecodingOption(detail.VideoWidth, detail.VideoHeight));
            }
            return options;
        }

        /// <summary>
        /// ffprobe's JSON for the file, or null when ffprobe is missing or cannot be run.
        /// </summary>
        private static string RunFfprobe(string filePath)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("FFMPEG\\ffprobe.exe",
                "-v quiet -print_format json -show_format -show_streams \"" + filePath + "\"");
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.CreateNoWindow = true;
            try
            {
                using (Process probe = Process.Start(startInfo))
                {
                    string output = probe.StandardOutput.ReadToEnd();
                    probe.WaitForExit();
                    return output;
                }
            }
            catch (Exception ex)
            {
                LoggingUtils.WriteLogToFile("ffprobe failed for " + filePath + ": " + ex.Message);
                return null;
            }
        }

        private void DecodingComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DecodingOption option = (DecodingOption)DecodingComboBox.SelectedItem;
            // "Do not encode" carries -1 for both sizes.
            FullFileUrl.VideoDetail.DoNotEncode = option.Width < 0;
            if (!FullFileUrl.VideoDetail.DoNotEncode)
            {
                FullFileUrl.VideoDetail.DesiredWidth = option.Width;
                FullFileUrl.VideoDetail.DesiredHeight = option.Height;
            }
        }

        private void PreserveOriginalCheckBox_Changed(object sender, RoutedEventArgs e)
        {
            FullFileUrl.VideoDetail.PreserveOriginal = PreserveOriginalCheckBox.IsChecked == true;
        }
    }
}
