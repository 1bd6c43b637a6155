/*
 * Runs a batch of files through optional ffmpeg encoding and then either posts each one to a
 * server as a hand-built multipart form or, in local mode, copies the encoded results to an output
 * folder. One of three constructors picks the mode: upload to a project, upload to the media
 * library, or encode locally. On load the control sums video durations and byte sizes, checks the
 * size against the remaining storage quota, then starts an encoding thread and an upload thread.
 * The threads share FilePathsList: the encoder fills each entry's EncodedVideoPath, and the
 * uploader polls every second, handles and nulls each ready entry, then makes one last pass once
 * StillEncoding is cleared. Failures collect in failedToUploadFiles and are passed, with the
 * success count, to the result screen.
 */
using Newtonsoft.Json.Linq;
using Simian_Uploader.DTO;
using Simian_Uploader.Pages.UserControls;
using Simian_Uploader.Utils;
using SimianUploader.Constants;
using SimianUploader.Helpers;
using SimianUploader.Managers.DataManager;
using SimianUploader.Managers.NetworkManager;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Simian_Uploader.Pages
{
    /// <summary>
    /// Interaction logic for UploadUserControl.xaml
    /// </summary>
    public partial class UploadUserControl : UserControl
    {
        /// <summary>
        /// NaN means "no folder": TryToUploadTheNextFile sends folder_id only when this is not NaN,
        /// and only the project constructor sets it.
        /// </summary>
        private double folderID = double.NaN;
        /// <summary>
        /// Sent as project_id, and only when in project mode and not empty.
        /// </summary>
        private string projectID = "";
        /// <summary>
        /// Work list shared by both threads. An entry is set to null once it has been handled,
        /// whether it was uploaded, copied or failed. KillFFmpeg nulls the whole list, and both
        /// loops check for that before they index into it.
        /// </summary>
        private List<FileToUpload> FilePathsList { get; set; }
        /// <summary>
        /// Collects the files that failed to encode, copy or upload. Every add is guarded by
        /// Contains, so a file appears at most once, and the list is handed to the result screen.
        /// </summary>
        private List<FileToUpload> failedToUploadFiles;
        private string description;
        private List<string> tags;
        /// <summary>
        /// Sum of VideoDuration over the video and audio entries that will be encoded. It is the
        /// denominator of the encode percentage and decides whether an encoding thread is started
        /// at all.
        /// </summary>
        private double videosLength = 0.0;
        /// <summary>
        /// Sum of FileSize over all entries, plus the on-disk length of the original for
        /// PreserveOriginal entries. It is compared with the free quota and is the denominator of
        /// the upload percentage.
        /// </summary>
        private double totalSizeToUpload = 0.0;
        /// <summary>
        /// Running total of the last ffmpeg time reported for each file that encoded successfully.
        /// Because of it, the encode bar keeps rising across files instead of restarting at zero
        /// for each one.
        /// </summary>
        private double EncodedLength;
        /// <summary>
        /// Grows by FullFile.FileSize once a file's bytes have been streamed, whatever the server
        /// then answers. It is the base that the current file's share is added to in the upload
        /// percentage.
        /// </summary>
        private double UploadedBytes = 0.0;
        /// <summary>
        /// Filled only by the outer catch blocks of the two upload methods, one line per failed
        /// file. It is shown as a single dialog after the last pass.
        /// </summary>
        private String UploadErrorMessages = "";
        /// <summary>
        /// Set true by the encoding thread when it starts and false when it ends or throws. The
        /// upload thread keeps polling while this is true.
        /// </summary>
        private bool StillEncoding = false;
        private List<MediaAttributeType> MediaAttributes;
        private String MediaTypeId;
        private String UploadUrl;
        /// <summary>
        /// Counts server-accepted uploads and, in local mode, successful copies. The result screen
        /// receives this count.
        /// </summary>
        private int FileUploadCounter = 0;
        private bool IsProjects = false;
        private bool IsLocalEncode = false;
        private string outputDir;
        /// <summary>
        /// Set to empty by the two upload constructors. It is replaced by the "session" value of
        /// each successful response and sent as restore_session with later requests.
        /// </summary>
        public string restoreSession;
        private Thread UploadFilesThread;
        private Thread VidEncThread;
        /// <summary>
        /// Holds the most recently started ffmpeg process, so KillFFmpeg can stop the encode that
        /// is running.
        /// </summary>
        private Process proc;

        /* Upload to Projects */
        public UploadUserControl(List<FileToUpload> FilePathsList, Double folderID, String description, List<String> tags, string projectID)
        {
            InitializeComponent();

            // Project mode: IsProjects also changes which compose screen Cancel and the quota
            // error return to.
            this.IsProjects = true;
            this.FilePathsList = FilePathsList;
            this.folderID = folderID;
            this.projectID = projectID;
            this.description = description;
            this.tags = tags;
            this.restoreSession = "";
            this.StillEncoding = false;
            this.failedToUploadFiles = new List<FileToUpload>();
            UploadUrl = ServerConstants.BASE_SIMIAN_URL + ServerConstants.URL_SERVICE_UPLOAD_PROJECT_FILES;
            ml_uploadingImage.Visibility = System.Windows.Visibility.Hidden;
            prj_uploadingImage.Visibility = System.Windows.Visibility.Visible;
            local_uploadingImage.Visibility = System.Windows.Visibility.Hidden;
        }
        /* Upload to Media Library */
        public UploadUserControl(List<FileToUpload> FilePathsList, String MediaTypeId, List<MediaAttributeType> MediaAttributes, List<String> tags)
        {
            InitializeComponent();

            // Media-library mode: folderID stays NaN and description stays null, so neither is
            // sent. The media type and attributes are sent instead.
            this.FilePathsList = FilePathsList;
            this.MediaAttributes = MediaAttributes;
            this.tags = tags;
            this.MediaTypeId = MediaTypeId;
            this.restoreSession = "";
            this.StillEncoding = false;
            this.failedToUploadFiles = new List<FileToUpload>();
            UploadUrl = ServerConstants.BASE_SIMIAN_URL + ServerConstants.URL_SERVICE_UPLOAD_TO_MEDIA_LIBRARY;
            ml_uploadingImage.Visibility = System.Windows.Visibility.Visible;
            prj_uploadingImage.Visibility = System.Windows.Visibility.Hidden;
            local_uploadingImage.Visibility = System.Windows.Visibility.Hidden;
        }
        /* Encode to local folder */
        public UploadUserControl(List<FileToUpload> FilePathsList, string outputDir)
        {
            InitializeComponent();

            // Local-encode mode sets no UploadUrl or restoreSession. It hides the upload progress
            // parts and moves the progress panel up to fill the gap.
            this.FilePathsList = FilePathsList;
            this.outputDir = outputDir;
            IsLocalEncode = true;
            this.StillEncoding = false;
            this.failedToUploadFiles = new List<FileToUpload>();
            ml_uploadingImage.Visibility = System.Windows.Visibility.Hidden;
            prj_uploadingImage.Visibility = System.Windows.Visibility.Hidden;
            local_uploadingImage.Visibility = System.Windows.Visibility.Visible;
            uploadedStackPanel.Visibility = System.Windows.Visibility.Hidden;
            UploadProgressBar.Visibility = System.Windows.Visibility.Hidden;
            ProgressStackPanel.Margin = new Thickness(-23.0, 40.0, 0.0, 0.0);
        }

        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {

            // Registers this control as the window's current upload control.
            MainWindow currentWindow = (MainWindow)Window.GetWindow(this);
            currentWindow.currentUploadUserControl = this;
            // Totals are reset here rather than only in the constructor, so a repeated Loaded
            // event does not add the files twice.
            videosLength = 0.0;
            totalSizeToUpload = 0.0;
            UserNameTextBox.Text = DataManager.Instance.CurrentUser.UserName;
            // Cleared again at the end of the run, on Cancel, or when the quota check below fails.
            DataManager.Instance.processingInProgress = true;

            if (IsLocalEncode)
            {
                this.uploadingText.Text = "Encoding your files";
                this.uploadingText.Margin = new Thickness(20.0, 40.0, 0.0, 0.0);
            }
            /* Calculate the total videos length */
            for (int i = 0; i < FilePathsList.Count; i++)
            {
                if (FilePathsList[i].IsVideo || FilePathsList[i].IsAudioOnly)
                {
                    if (!FilePathsList[i].VideoDetail.DoNotEncode)
                    {
                        videosLength += FilePathsList[i].VideoDetail.VideoDuration;
                    }
                }
                totalSizeToUpload += FilePathsList[i].FileSize;
                if (FilePathsList[i].VideoDetail != null && FilePathsList[i].VideoDetail.PreserveOriginal)
                {
                    LoggingUtils.WriteLogToFile("Adding original to total upload size: " + FilePathsList[i].FilePath);
                    double OriginalFileSize = new FileInfo(FilePathsList[i].FilePath).Length;
                    totalSizeToUpload += OriginalFileSize;
                }
            }
            // An upload that exactly equals the free space still passes, because the test is <=.
            double available_storage = DataManager.Instance.storageQuota - DataManager.Instance.storageUsed;
            if (totalSizeToUpload <= available_storage)
            {  // if storage limit exceeded we will not even start, video encoding or file upload
                // No encoding thread when nothing needs encoding. StillEncoding then stays false,
                // and the upload thread makes a single pass.
                if (videosLength > 0.0)
                {
                    VidEncThread = new Thread(new ParameterizedThreadStart(this.EncodeVideosInThread));
                    VidEncThread.Start();
                }
                // The upload thread always starts. It waits 500 ms before its first check, which
                // gives the encoding thread time to set StillEncoding.
                UploadFilesThread = new Thread(new ParameterizedThreadStart(this.UploadFilesInThread));
                UploadFilesThread.Start();
            }
            else
            {
                DataManager.Instance.processingInProgress = false;
                MessageBox.Show("Storage limit exceeded. Please contact System Administrator.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                // Returns to the compose screen in project form, or in the default form otherwise.
                // Local-encode mode also takes the default form here.
                if (IsProjects) { this.Content = new ComposeMediaUserControl(true, false); } else { this.Content = new ComposeMediaUserControl(); }
            }
        }

        /// <summary>
        /// Encodes the list in order, one ffmpeg run at a time, skipping entries that are null,
        /// need no encoding, or already have an encoded path. EncodeVideo's result drives the loop:
        /// -1 (disk full) ends it, -2 drops only that entry, and a positive value is added to
        /// EncodedLength. Since ffmpeg runs are sequential, only one temp output is being written
        /// at any time.
        /// </summary>
        private void EncodeVideosInThread(object data)
        {
            // Loop through all videos and convert those than needs encoding, also delete any image that is not in (FLV,MP4)
            StillEncoding = true;
            // Stays NaN when no file was encoded. In that case the bar is not forced to 100 at the
            // end.
            Double currentState = Double.NaN;
            try
            {
                if (FilePathsList != null)
                {
                    for (int i = 0; i < FilePathsList.Count; i++)
                    {
                        if (FilePathsList[i] != null)
                        {
                            if (FilePathsList[i].IsVideo || FilePathsList[i].IsAudioOnly)
                            {
                                if (!(FilePathsList[i].VideoDetail.DoNotEncode) && string.IsNullOrEmpty(FilePathsList[i].VideoDetail.EncodedVideoPath))
                                {
                                    currentState = EncodeVideo(FilePathsList[i]);

                                    // The entry is checked again here because the upload thread
                                    // nulls entries while this loop runs.
                                    if ((currentState == -1.0) && (FilePathsList[i] != null)) // Not enough space
                                    {
                                        // From the current index on, every remaining video or
                                        // audio entry is recorded as failed and nulled, including
                                        // ones that need no encoding. Images are left for the
                                        // uploader.
                                        for (int j = i; j < FilePathsList.Count; j++)
                                        {
                                            if (FilePathsList[j] != null && (FilePathsList[j].IsVideo || FilePathsList[j].IsAudioOnly))
                                            {
                                                if (!failedToUploadFiles.Contains(FilePathsList[j]))
                                                {
                                                    failedToUploadFiles.Add(FilePathsList[j]);
                                                }
                                                FilePathsList[j] = null;
                                            }
                                        }
                                        break;
                                    }
                                    else if ((currentState == -2.0) && (FilePathsList[i] != null)) // Encoding failed
                                    {
                                        // EncodeVideo has already added this file to
                                        // failedToUploadFiles. Nulling it stops the uploader from
                                        // sending the unencoded source.
                                        FilePathsList[i] = null;
                                    } else {
                                        EncodedLength += currentState;
                                    }
                                }
                            }
                        }
                    }
                }
                StillEncoding = false;
                if (!Double.IsNaN(currentState))
                {
                    UpdateEncodeProgressBar(100);
                }
            }
            catch (ThreadAbortException)
            {
                // Cancel and the end of the run abort this thread; nothing went wrong.
            }
            catch (Exception ex)
            {
                // A failure such as a missing ffmpeg is told, and the flag is cleared so the upload
                // thread makes its last pass and the result screen follows.
                LoggingUtils.WriteLogToFile("Exception in EncodeVideosInThread: " + ex.Message);
                new Thread(() => ShowMessageInThread("Ooops! Something went wrong while encoding: " + ex.Message + ". Encoding will be aborted.")).Start();
                StillEncoding = false;
            }
        }

        /// <summary>
        /// Builds and runs one ffmpeg command that writes into a fixed subfolder of the system temp
        /// path, then judges success from the progress lines on stderr. It returns the last parsed
        /// time in seconds on success, -1 when the disk filled, or -2 when the output fell short.
        /// Only on success does it set EncodedVideoPath, which is the signal the upload thread
        /// waits for.
        /// </summary>
        private double EncodeVideo(FileToUpload fileToEncode)
        {
            LoggingUtils.WriteLogToFile("Encoding: " + fileToEncode.FilePath + "    size: " + fileToEncode.FileSize);
            ProcessStartInfo startInfo = new ProcessStartInfo("FFMPEG\\ffmpeg.exe");
            startInfo.ErrorDialog = false;
            startInfo.UseShellExecute = false;
            // Both streams are redirected and both are read asynchronously below, so neither pipe
            // can fill and stall ffmpeg.
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.CreateNoWindow = true;
            String TmpPath = Path.GetTempPath() + "\\SimianTemp\\";
            if (!Directory.Exists(TmpPath))
            {
                Directory.CreateDirectory(TmpPath);
            }
            String OutputVideoPath;
            // The output name follows the source name. Audio gets .m4a or .mp3 according to the
            // AudioFormat setting, and a PreserveOriginal video gets a "_proxy.mp4" suffix so it
            // is kept apart from the original it is uploaded with.
            if (fileToEncode.IsAudioOnly)
            {
                if (Properties.Settings.Default.AudioFormat == "M4A")
                {
                    OutputVideoPath = TmpPath + fileToEncode.GetFileNameWithoutExtension() + ".m4a";
                }
                else
                {
                    OutputVideoPath = TmpPath + fileToEncode.GetFileNameWithoutExtension() + ".mp3";
                }
                LoggingUtils.WriteLogToFile("Audio only: " + OutputVideoPath);
            }
            else if (fileToEncode.VideoDetail.PreserveOriginal)
            {
                OutputVideoPath = TmpPath + fileToEncode.GetFileNameWithoutExtension() + "_proxy.mp4";
                LoggingUtils.WriteLogToFile("Preserving original, proxyfile: " + OutputVideoPath);
            }
            else
            {
                OutputVideoPath = TmpPath + fileToEncode.GetFileNameWithoutExtension() + ".mp4";
            }
            // The audio branches set only codec and quality. The same colour options further down
            // still read VideoDetail, so audio entries need a VideoDetail too.
            if (fileToEncode.IsAudioOnly)
            {
                if (Properties.Settings.Default.AudioFormat == "M4A")
                {
                    LoggingUtils.WriteLogToFile("Audio file - converting to M4a");
                    startInfo.Arguments = "-i \"" + fileToEncode.FilePath + "\" -c:a aac -movflags faststart -q:a 2 -y ";
                }
                else
                {
                    LoggingUtils.WriteLogToFile("Audio file - converting to MP3");
                    startInfo.Arguments = "-i \"" + fileToEncode.FilePath + "\" -c:a libmp3lame -q:a 0 -f mp3 -y ";
                }
            }
            else if (fileToEncode.VideoDetail.AudioStreamCount > 1)
            {
                LoggingUtils.WriteLogToFile("Multiple audio streams detected, merging");
                // The filter string is VideoDetail.AudioStreams followed by amerge with the stream
                // count, so all the listed audio streams are merged into one track.
                startInfo.Arguments = "-i \"" + fileToEncode.FilePath + "\" -filter_complex \"" + fileToEncode.VideoDetail.AudioStreams + " amerge=inputs=" + fileToEncode.VideoDetail.AudioStreamCount + "\" -q:v 1 " + fileToEncode.VideoDetail.getBitrates() + " -vcodec libx264 -pix_fmt yuv420p -vf \"[in]scale=" + fileToEncode.VideoDetail.DesiredWidth + ":trunc(ow/a/2+0.5)*2[middle];[middle]yadif[out]\" -movflags faststart -c:a aac -q:a 1 -y ";
            }
            else
            {
                // Height is trunc(ow/a/2+0.5)*2, which keeps the aspect ratio and rounds to an
                // even number, as yuv420p needs. Example: width 1280 at aspect 2.39 gives 535.56,
                // then 267.78, plus 0.5 is 268.28, truncated to 268, times 2 is 536. yadif
                // deinterlaces, faststart moves the index to the front of the file, and -y
                // overwrites an older temp file of the same name.
                startInfo.Arguments = "-i \"" + fileToEncode.FilePath + "\" -q:v 1 " + fileToEncode.VideoDetail.getBitrates() + " -vcodec libx264 -pix_fmt yuv420p -vf \"[in]scale=" + fileToEncode.VideoDetail.DesiredWidth + ":trunc(ow/a/2+0.5)*2[middle];[middle]yadif[out]\" -movflags faststart -c:a aac -q:a 1 -max_muxing_queue_size 9999 -y ";
            }
            // tv or mpeg maps to 1 (limited range), pc or jpeg maps to 2 (full range). Any other
            // value adds nothing.
            if (fileToEncode.VideoDetail.ColorRange != null)
            {
                LoggingUtils.WriteLogToFile("Color range data detected in source file");
                if ((fileToEncode.VideoDetail.ColorRange == "tv") || (fileToEncode.VideoDetail.ColorRange == "mpeg"))
                {
                    startInfo.Arguments += "-color_range 1 ";
                    LoggingUtils.WriteLogToFile("Setting limited color range (TV)");
                }
                else if ((fileToEncode.VideoDetail.ColorRange == "pc") || (fileToEncode.VideoDetail.ColorRange == "jpeg"))
                {
                    startInfo.Arguments += "-color_range 2 ";
                    LoggingUtils.WriteLogToFile("Setting full color range (PC)");
                }
            }
            if (fileToEncode.VideoDetail.ColorPrimaries != null)
            {
                startInfo.Arguments += "-color_primaries " + fileToEncode.VideoDetail.ColorPrimaries + " ";
                LoggingUtils.WriteLogToFile("Setting color primaries to " + fileToEncode.VideoDetail.ColorPrimaries);
            }
            if (fileToEncode.VideoDetail.ColorTransfer != null)
            {
                String trc = "";
                // The two bt470 names are rewritten to the gamma names that -color_trc takes.
                // Every other transfer value is passed as it stands.
                if (fileToEncode.VideoDetail.ColorTransfer == "bt470bg")
                {
                    trc = "gamma28";
                }
                else if (fileToEncode.VideoDetail.ColorTransfer == "bt470m")
                {
                    trc = "gamma22";
                }
                else
                {
                    trc = fileToEncode.VideoDetail.ColorTransfer;
                }
                startInfo.Arguments += "-color_trc " + trc + " ";
                LoggingUtils.WriteLogToFile("Setting color transfer characteristics to " + fileToEncode.VideoDetail.ColorTransfer);
            }
            // The output path goes last, after all the options, because ffmpeg takes the final
            // argument as the output.
            startInfo.Arguments += "\"" + OutputVideoPath + "\"";
            LoggingUtils.WriteLogToFile(startInfo.Arguments);
            // Overwrites the proc field, so KillFFmpeg always targets the encode that is currently
            // running.
            proc = Process.Start(startInfo);
            bool EncodeUnsuccess = false;
            Double currentSecond = 0.0;
            // Runs once per stderr line on a background thread. A progress line has its text
            // between "time=" and the next space passed to ConvertStringToMillisec, and only
            // results of zero or more are kept. Example: EncodedLength 60, currentSecond 30 and
            // videosLength 180 give (60+30)*100/180 = 50%.
            proc.ErrorDataReceived += (sender, errorLine) => {
                if (errorLine.Data != null)
                {
                    LoggingUtils.WriteLogToFile(errorLine.Data);
                    string substring;
                    if (errorLine.Data.Contains("time="))
                    {
                        int lastIndex = (errorLine.Data.IndexOf("time=") + "time=".Length);
                        substring = errorLine.Data.Substring(lastIndex, errorLine.Data.IndexOf(" ", lastIndex) - lastIndex);
                        double parsedSecond = SimianUploader.Utils.DateUtils.ConvertStringToMillisec(substring) / 1000.0;
                        if (parsedSecond >= 0.0)
                        {
                            currentSecond = parsedSecond;
                            int progress = (int)((EncodedLength + currentSecond) * 100 / videosLength);
                            UpdateEncodeProgressBar(progress);
                        }
                    }
                    else if (errorLine.Data.Contains("No space left on device"))
                    {
                        // The full-disk line flags the file as failed and sets the -1 result. A
                        // later progress line may overwrite currentSecond, which is why
                        // EncodeUnsuccess is checked again after exit.
                        new Thread(() => ShowMessageInThread("No space left on device")).Start();
                        EncodeUnsuccess = true;
                        if (!failedToUploadFiles.Contains(fileToEncode))
                        {
                            failedToUploadFiles.Add(fileToEncode);
                        }
                        currentSecond = -1.0; // Not enough space
                    }
                }
            };

            //  Read the error stream first and then wait.
            proc.BeginErrorReadLine();
            // Stdout is read only so its pipe keeps draining. No handler is attached to it.
            proc.BeginOutputReadLine();

            // Blocks this thread until ffmpeg exits or is killed. The handler may still have set
            // currentSecond from the last lines before this returns.
            proc.WaitForExit();

            LoggingUtils.WriteLogToFile("DURATION VALUE: " + (fileToEncode.VideoDetail.VideoDuration * 90) / 100);
            LoggingUtils.WriteLogToFile("current value: + " + currentSecond);

            // The exit code is not read, so this is the only success test. ffmpeg's last reported
            // time must reach 90% of the probed duration. For example, a 100 s source whose last
            // progress line shows 85 s counts as failed. A full disk keeps its -1 result, even
            // when ffmpeg's last progress line came after the error.
            if (EncodeUnsuccess)
            {
                currentSecond = -1.0;
            }
            else if (((fileToEncode.VideoDetail.VideoDuration * 90) / 100) > currentSecond)
            {
                new Thread(() => ShowMessageInThread("Ooops! Something went wrong while encoding video: " + fileToEncode.GetFileName() + ". Encoding will be aborted.")).Start();
                EncodeUnsuccess = true;
                LoggingUtils.WriteLogToFile("Oops fileToEncode.VideoDetail.VideoDuration: " + fileToEncode.VideoDetail.VideoDuration + ", currentState: " + currentSecond);
                if (!failedToUploadFiles.Contains(fileToEncode))
                {
                    failedToUploadFiles.Add(fileToEncode);
                }
                currentSecond = -2.0; // Encoding Failed                                
            }

            // Stays unset on failure. The uploader's branches all need this path for files that
            // had to be encoded, so a failed file is never uploaded from its source.
            if (!EncodeUnsuccess) { fileToEncode.VideoDetail.EncodedVideoPath = OutputVideoPath; }

            return currentSecond;
        }
        /// <summary>
        /// Stops the run: kills the current ffmpeg process, aborts both worker threads and nulls
        /// the work list. A process that has already exited makes Kill throw, which is only logged.
        /// At the end of a run this is called on the UI thread while the upload thread waits in
        /// Dispatcher.Invoke, so that thread is aborted too; the screen switch that follows still
        /// runs, because it runs on the UI thread.
        /// </summary>
        public void KillFFmpeg()
        {
            try
            {
                if (proc != null)
                {
                    proc.Kill();
                }
            }
            catch (Exception exception)
            {
                LoggingUtils.WriteLogToFile("Killing ffmpeg exception: " + exception.Message);
            }
            try
            {
                if (UploadFilesThread != null)
                {
                    UploadFilesThread.Abort();
                }
                if (VidEncThread != null)
                {
                    VidEncThread.Abort();
                }
            }
            catch (Exception exception2)
            {
                LoggingUtils.WriteLogToFile("Thread abort exception: " + exception2.Message);
            }
            // Both loops test FilePathsList for null, so a thread that has not yet been aborted
            // stops touching entries.
            this.FilePathsList = null;
        }

        /// <summary>
        /// Callers start this on its own new thread, so the dialog call runs apart from the worker
        /// that reported the problem.
        /// </summary>
        private void ShowMessageInThread(object data)
        {
            DialogHelper.ShowMessageDialog(data.ToString());
        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so the calling worker waits until the UI has been
        /// updated. The value is clamped: 105 shows as 100, and -3 shows as 0.
        /// </summary>
        private void UpdateEncodeProgressBar(int progress)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
            {
                if (progress < 0)
                {
                    progress = 0;
                }
                else if (progress > 100)
                {
                    progress = 100;
                }
                ConvertProgressBar.PercentWithAnimation = progress;
                ConvertPercentTextBlock.Text = progress + "%";
            });
        }

        /// <summary>
        /// Polls once a second while encoding continues. Each pass uploads whatever has become
        /// ready. The extra pass after the loop catches files that finished between the last poll
        /// and the flag being cleared. The 2 s pause leaves the 100% visible before the result
        /// screen replaces this control.
        /// </summary>
        private void UploadFilesInThread(object data)
        {
            this.UploadErrorMessages = "";
            Thread.Sleep(500);
            while (this.StillEncoding)
            {
                this.TryToUploadTheNextFile();
                Thread.Sleep(1000);
            }
            this.TryToUploadTheNextFile();
            if (this.UploadErrorMessages.Length > 0)
            {
                // Holds only failures caught before or while sending. Server-side rejections have
                // already shown their own dialogs.
                new Thread(() => ShowMessageInThread(this.UploadErrorMessages)).Start();
            }
            this.UpdateUploadProgressBar(100);
            Thread.Sleep(2000);

            // The screen change has to run on the UI thread, since it replaces this control's
            // content.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
            {
                this.KillFFmpeg();
                DataManager.Instance.processingInProgress = false;
                if (IsLocalEncode)
                {
                    this.Content = new EncodeSuccessScreen(failedToUploadFiles, outputDir, FileUploadCounter);
                }
                else
                {
                    this.Content = new UploadSuccessScreen(failedToUploadFiles, folderID, description, tags, MediaTypeId, MediaAttributes, FileUploadCounter, IsProjects, projectID);
                }
            });
        }

        /// <summary>
        /// Despite the name, one pass handles every entry that is ready, not just one. The form
        /// fields are rebuilt on each pass, so a restoreSession saved by an earlier upload is sent
        /// with the next one. A video or audio entry that still needs encoding and has no encoded
        /// path matches none of the branches and is left for a later pass.
        /// </summary>
        private void TryToUploadTheNextFile()
        {
            NameValueCollection nvc = new NameValueCollection();
            nvc.Add("auth_token", DataManager.Instance.CurrentUser.ApiToken);
            nvc.Add("output_format", "json");
            nvc.Add("username", DataManager.Instance.CurrentUser.UserName);
            if (this.IsProjects == true && !string.IsNullOrEmpty(this.projectID))
            {
                nvc.Add("project_id", this.projectID);
            }
            if (!double.IsNaN(this.folderID))
            {
                nvc.Add("folder_id", this.folderID + "");
            }
            if (!string.IsNullOrEmpty(this.description))
            {
                nvc.Add("description", this.description);
            }
            if (!string.IsNullOrEmpty(this.MediaTypeId))
            {
                nvc.Add("media_type_id", this.MediaTypeId);
            }
            if (this.tags != null && this.tags.Count > 0)
            {
                // Tags go out as tags[0], tags[1] and so on, in list order.
                for (int tagIndex = 0; tagIndex < this.tags.Count; tagIndex++)
                {
                    nvc.Add("tags[" + tagIndex + "]", this.tags[tagIndex]);
                }
            }
            if (this.MediaAttributes != null && this.MediaAttributes.Count > 0)
            {
                for (int attrIndex = 0; attrIndex < this.MediaAttributes.Count; attrIndex++)
                {
                    // Each attribute becomes a field named "credits_" followed by its Id.
                    nvc.Add("credits_" + MediaAttributes[attrIndex].Id, MediaAttributes[attrIndex].AttributeValue);
                }
            }
            if (this.FilePathsList != null)
            {
                /* Loop through all files and start upload */
                for (int i = 0; i < this.FilePathsList.Count; i++)
                {
                    if (this.FilePathsList[i] != null)
                    {
                        // Local mode copies the encoded file to outputDir instead of uploading it,
                        // then moves on with continue.
                        if (IsLocalEncode)
                        {
                            if (FilePathsList[i].IsVideo || FilePathsList[i].IsAudioOnly)
                            {
                                if (!string.IsNullOrEmpty(FilePathsList[i].VideoDetail.EncodedVideoPath))
                                {
                                    string file = FilePathsList[i].VideoDetail.EncodedVideoPath;
                                    string filepath = outputDir;
                                    string filename = filepath + "\\" + System.IO.Path.GetFileName(file);
                                    if (!Directory.Exists(filepath))
                                    {
                                        LoggingUtils.WriteLogToFile("Creating directory " + filepath);
                                        Directory.CreateDirectory(filepath);
                                    }
                                    // On a name clash, a timestamp in the pattern MM-dd-yyyy
                                    // h.mm.ss tt is added before the extension. File.Copy does not
                                    // overwrite here, so a clash within the same second still ends
                                    // in an IOException, and the file is recorded as failed.
                                    if (System.IO.File.Exists(filename))
                                    {
                                        string timestamp = System.DateTime.Now.ToString("MM-dd-yyyy h.mm.ss tt");
                                        string extension = System.IO.Path.GetExtension(file);
                                        string filenamenext = System.IO.Path.GetFileNameWithoutExtension(file);
                                        string newfilename = filenamenext + " " + timestamp + extension;
                                        filename = filepath + "\\" + newfilename;
                                    }
                                    LoggingUtils.WriteLogToFile("Copying " + file + " to " + filename);
                                    try
                                    {
                                        System.IO.File.Copy(file, filename);
                                        FileUploadCounter++;
                                    }
                                    catch (System.IO.IOException iox)
                                    {
                                        LoggingUtils.WriteLogToFile("ERROR while trying to copy file - message: " + iox.Message);
                                        if (!failedToUploadFiles.Contains(FilePathsList[i]))
                                        {
                                            failedToUploadFiles.Add(FilePathsList[i]);
                                        }
                                    }
                                    // Only a successful copy is counted and deletes the temp file;
                                    // after a failed copy the encoded file stays in the temp folder.
                                    if (!failedToUploadFiles.Contains(FilePathsList[i]))
                                    {
                                        if (!string.IsNullOrEmpty(FilePathsList[i].VideoDetail.EncodedVideoPath))
                                        {
                                            try
                                            {
                                                LoggingUtils.WriteLogToFile("Deleting temporary file...");
                                                System.IO.File.Delete(FilePathsList[i].VideoDetail.EncodedVideoPath);
                                            }
                                            catch (Exception exception)
                                            {
                                                LoggingUtils.WriteLogToFile("Exception deleting the temp file: " + exception.Message);
                                            }
                                        }
                                    }
                                    // Nulled whether the copy worked or not, so the file is not
                                    // tried again.
                                    this.FilePathsList[i] = null;
                                    continue;
                                }
                            }
                        }
                        if (FilePathsList[i].IsVideo || FilePathsList[i].IsAudioOnly)
                        {
                            // Original and proxy are sent in one request, so the server receives
                            // both files together.
                            if (!string.IsNullOrEmpty(FilePathsList[i].VideoDetail.EncodedVideoPath) && (FilePathsList[i].VideoDetail.PreserveOriginal == true))
                            {
                                string origfile = FilePathsList[i].FilePath;
                                string proxyfile = FilePathsList[i].VideoDetail.EncodedVideoPath;

                                // Used only for the log line. Progress uses FileSize instead.
                                double OriginalFileSize = new FileInfo(FilePathsList[i].FilePath).Length;
                                LoggingUtils.WriteLogToFile("Uploading original file:" + origfile + "   size: " + OriginalFileSize);
                                LoggingUtils.WriteLogToFile("Uploading proxy file:" + proxyfile + "   size: " + FilePathsList[i].FileSize);
                                HttpUploadFileWithProxy(this.UploadUrl, origfile, proxyfile, "media_file", "media_file_alt", "", nvc, FilePathsList[i], this.restoreSession);
                                this.FilePathsList[i] = null;
                                continue;

                            }
                        }
                        if (FilePathsList[i].IsVideo || FilePathsList[i].IsAudioOnly)
                        {
                            if (!string.IsNullOrEmpty(FilePathsList[i].VideoDetail.EncodedVideoPath))
                            {
                                string file = FilePathsList[i].VideoDetail.EncodedVideoPath;
                                LoggingUtils.WriteLogToFile("Uploading file:" + file + "   size: " + FilePathsList[i].FileSize);
                                HttpUploadFile(this.UploadUrl, file, "media_file", "", nvc, FilePathsList[i], this.restoreSession);
                                this.FilePathsList[i] = null;
                                continue;
                            }
                        }
                        // Covers images and other non-media files, plus media marked DoNotEncode.
                        // These are sent from their source path and can go out on the first pass
                        // while encoding is still running.
                        if (!FilePathsList[i].IsVideo && !FilePathsList[i].IsAudioOnly || ((FilePathsList[i].IsVideo || FilePathsList[i].IsAudioOnly) && FilePathsList[i].VideoDetail.DoNotEncode))
                        {
                            string file = FilePathsList[i].FilePath;
                            LoggingUtils.WriteLogToFile("Uploading file:" + file + "   size: " + FilePathsList[i].FileSize);
                            HttpUploadFile(this.UploadUrl, file, "media_file", "", nvc, FilePathsList[i], this.restoreSession);
                            this.FilePathsList[i] = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Streams one file as a multipart/form-data POST, writing the body by hand. Chunked
        /// sending with write buffering off keeps a large file from being held in memory, and
        /// Timeout -1 means no limit. Success is judged by whether the response text contains
        /// "success". The outcome is recorded in failedToUploadFiles, FileUploadCounter and
        /// restoreSession rather than returned.
        /// </summary>
        public void HttpUploadFile(string url, string file, string paramName, string contentType, NameValueCollection nvc, FileToUpload FullFile, string restoreSessionID)
        {
            try
            {
                // The boundary is built from the current tick count in hex.
                string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
                // Each boundary starts with CRLF, so writing it also ends the value of the part
                // before it.
                byte[] boundarybytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");

                HttpWebRequest wr = (HttpWebRequest)WebRequest.Create(url);
                wr.UserAgent = "Simian RTVE-WIN";
                wr.ProtocolVersion = Version.Parse("1.1");
                wr.ContentType = "multipart/form-data; boundary=" + boundary;
                wr.Method = "POST";
                wr.KeepAlive = true;
                wr.AllowWriteStreamBuffering = false;
                wr.SendChunked = true;
                wr.Credentials = System.Net.CredentialCache.DefaultCredentials;
                wr.Timeout = -1;
                wr.SendChunked = true;

                Stream rs = wr.GetRequestStream();

                string formdataTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
                // Every form field is written as a boundary followed by its disposition header and
                // value. One more boundary after the loop opens the next part.
                foreach (string key in nvc.Keys)
                {
                    rs.Write(boundarybytes, 0, boundarybytes.Length);
                    string formitem = string.Format(formdataTemplate, key, nvc[key]);
                    byte[] formitembytes = Encoding.UTF8.GetBytes(formitem);
                    rs.Write(formitembytes, 0, formitembytes.Length);
                }
                rs.Write(boundarybytes, 0, boundarybytes.Length);
                // Optional rel_path and restore_session parts are each followed by a boundary, so
                // the file part always starts right after a boundary.
                if (!string.IsNullOrEmpty(FullFile.RelativePath))
                {
                    string uploadrelpath = string.Format(formdataTemplate, "rel_path", FullFile.RelativePath);
                    byte[] uploadrelpathbytes = Encoding.UTF8.GetBytes(uploadrelpath);
                    rs.Write(uploadrelpathbytes, 0, uploadrelpathbytes.Length);
                    rs.Write(boundarybytes, 0, boundarybytes.Length);
                }
                if (!string.IsNullOrEmpty(restoreSessionID))
                {
                    LoggingUtils.WriteLogToFile("Sending restoreSession " + restoreSessionID);
                    string uploadsessionid = string.Format(formdataTemplate, "restore_session", restoreSessionID);
                    byte[] uploadsessionidbytes = Encoding.UTF8.GetBytes(uploadsessionid);
                    rs.Write(uploadsessionidbytes, 0, uploadsessionidbytes.Length);
                    rs.Write(boundarybytes, 0, boundarybytes.Length);
                }
                LoggingUtils.WriteLogToFile("Uploading File");
                string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";
                // The filename in the part header carries the full local path as it was passed in.
                string header = string.Format(headerTemplate, paramName, file, contentType);
                byte[] headerbytes = Encoding.UTF8.GetBytes(header);
                rs.Write(headerbytes, 0, headerbytes.Length);
                FileStream fileStream = new FileStream(file, FileMode.Open, FileAccess.Read);
                byte[] buffer = new byte[102400];
                int bytesRead = 0;
                Double totalBytesRead = 0.0;
                Double fileSize = fileStream.Length;
                while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                {
                    rs.Write(buffer, 0, bytesRead);
                    totalBytesRead += bytesRead;
                    // The actual bytes read are scaled to FileSize, so an encoded file whose size
                    // differs from FileSize still fills its share of the bar. Example:
                    // UploadedBytes 40, FileSize 20, half the file sent and totalSizeToUpload 100
                    // give (40+10)*100/100-2 = 48. The -2 holds the bar below 100 until the final
                    // update.
                    UpdateUploadProgressBar((int)(((UploadedBytes + ((totalBytesRead/fileSize) * FullFile.FileSize)) * 100) / totalSizeToUpload) - 2);
                }
                UploadedBytes += FullFile.FileSize;
                fileStream.Close();

                byte[] trailer = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
                rs.Write(trailer, 0, trailer.Length);
                rs.Close();
                WebResponse wresp = null;

                try
                {
                    // A failing HTTP status makes GetResponse throw. That lands in the inner catch
                    // and marks the file as failed.
                    wresp = wr.GetResponse();
                    Stream stream2 = wresp.GetResponseStream();
                    StreamReader reader2 = new StreamReader(stream2);
                    string responseServer = reader2.ReadToEnd();
                    reader2.Close();
                    LoggingUtils.WriteLogToFile("File uploaded, server response: " + responseServer);
                    if (!responseServer.Contains("success"))
                    {
                        if (!failedToUploadFiles.Contains(FullFile))
                        {
                            failedToUploadFiles.Add(FullFile);
                        }
                        // A rejected file is marked as failed, and the server's "message" is shown
                        // together with the file path when the response has one.
                        JObject root = DTOFactory.getRootElement(responseServer);
                        if (JsonHelper.ContainsKey(root, "message"))
                        {
                            new Thread(() => ShowMessageInThread(JsonHelper.GetStringValue(root, "message") + " ( " + file + " )")).Start();
                        }
                    }
                    else
                    {
                        FileUploadCounter++;
                        JObject root = DTOFactory.getRootElement(responseServer);
                        // A non-empty session value replaces restoreSession for the requests that
                        // follow.
                        if (JsonHelper.ContainsKey(root, "session"))
                        {
                            string restoreSessionID1 = JsonHelper.GetStringValue(root, "session");
                            if (restoreSessionID1.Length > 0)
                            {
                                restoreSession = restoreSessionID1;
                                LoggingUtils.WriteLogToFile("Saving restore session ID " + restoreSession);
                            }
                        }
                        // The temp encoded file is deleted only after the server has accepted it.
                        // A failed delete is only logged.
                        if ((FullFile.IsVideo || FullFile.IsAudioOnly) && !string.IsNullOrEmpty(FullFile.VideoDetail.EncodedVideoPath))
                        {
                            try
                            {
                                LoggingUtils.WriteLogToFile("Deleting temporary file...");
                                System.IO.File.Delete(FullFile.VideoDetail.EncodedVideoPath);
                            }
                            catch (Exception exception)
                            {
                                LoggingUtils.WriteLogToFile("Exception deleting the temp file: " + exception.Message);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggingUtils.WriteLogToFile("Exception uploading " + file + ": " + ex.Message);
                    if (!failedToUploadFiles.Contains(FullFile))
                    {
                        failedToUploadFiles.Add(FullFile);
                    }
                    if (wresp != null)
                    {
                        wresp.Close();
                        wresp = null;
                    }
                }
                finally
                {
                    wr = null;
                }
            }
            catch (Exception ex)
            {
                // Reached when the request cannot be built or sent, for example when the file
                // cannot be opened. The message is kept for the summary dialog shown at the end.
                LoggingUtils.WriteLogToFile("Upload failed: " + ex.Message);
                this.UploadErrorMessages = this.UploadErrorMessages + "Upload failed " + file + ": " + ex.Message + "\n";
                if (!failedToUploadFiles.Contains(FullFile))
                {
                    failedToUploadFiles.Add(FullFile);
                }
            }
        }
        /// <summary>
        /// Works like HttpUploadFile, but sends two file parts in one body: the original under
        /// paramName, then a boundary, then the proxy under proxyParamName. restoreSessionID is
        /// read with .Length, so the caller must pass a non-null value.
        /// </summary>
        public void HttpUploadFileWithProxy(string url, string originalFile, string proxyFile, string paramName, string proxyParamName, string contentType, NameValueCollection nvc, FileToUpload FullFile, string restoreSessionID)
        {
            try
            {
                string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
                byte[] boundarybytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");

                HttpWebRequest wr = (HttpWebRequest)WebRequest.Create(url);
                wr.UserAgent = "Simian RTVE-WIN";
                wr.ProtocolVersion = Version.Parse("1.1");
                wr.ContentType = "multipart/form-data; boundary=" + boundary;
                wr.Method = "POST";
                wr.KeepAlive = true;
                wr.AllowWriteStreamBuffering = false;
                wr.SendChunked = true;
                wr.Credentials = System.Net.CredentialCache.DefaultCredentials;
                wr.Timeout = -1;
                wr.SendChunked = true;

                Stream rs = wr.GetRequestStream();

                string formdataTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
                foreach (string key in nvc.Keys)
                {
                    rs.Write(boundarybytes, 0, boundarybytes.Length);
                    string formitem = string.Format(formdataTemplate, key, nvc[key]);
                    byte[] formitembytes = Encoding.UTF8.GetBytes(formitem);
                    rs.Write(formitembytes, 0, formitembytes.Length);
                }
                rs.Write(boundarybytes, 0, boundarybytes.Length);
                if (!string.IsNullOrEmpty(FullFile.RelativePath))
                {
                    string uploadrelpath = string.Format(formdataTemplate, "rel_path", FullFile.RelativePath);
                    byte[] uploadrelpathbytes = Encoding.UTF8.GetBytes(uploadrelpath);
                    rs.Write(uploadrelpathbytes, 0, uploadrelpathbytes.Length);
                    rs.Write(boundarybytes, 0, boundarybytes.Length);
                }
                if (restoreSessionID.Length > 0)
                {
                    LoggingUtils.WriteLogToFile("Sending restoreSession " + restoreSessionID);
                    string uploadsessionid = string.Format(formdataTemplate, "restore_session", restoreSessionID);
                    byte[] uploadsessionidbytes = Encoding.UTF8.GetBytes(uploadsessionid);
                    rs.Write(uploadsessionidbytes, 0, uploadsessionidbytes.Length);
                    rs.Write(boundarybytes, 0, boundarybytes.Length);
                }
                string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";
                string header = string.Format(headerTemplate, paramName, originalFile, contentType);
                byte[] headerbytes = Encoding.UTF8.GetBytes(header);
                rs.Write(headerbytes, 0, headerbytes.Length);
                FileStream fileStream = new FileStream(originalFile, FileMode.Open, FileAccess.Read);
                byte[] buffer = new byte[102400];
                int bytesRead = 0; Double totalBytesRead = 0.0; Double fileSize = fileStream.Length;
                while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                {
                    rs.Write(buffer, 0, bytesRead);
                    totalBytesRead += bytesRead;
                    // Both parts scale their progress by FullFile.FileSize, and UploadedBytes
                    // grows by FileSize after each part.
                    UpdateUploadProgressBar((int)(((UploadedBytes + ((totalBytesRead / fileSize) * FullFile.FileSize)) * 100) / totalSizeToUpload) - 2);
                }
                UploadedBytes += FullFile.FileSize;
                fileStream.Close();
                LoggingUtils.WriteLogToFile("original uploaded, starting proxy upload");
                // This boundary closes the original's part and opens the proxy's part.
                rs.Write(boundarybytes, 0, boundarybytes.Length);
                header = string.Format(headerTemplate, proxyParamName, proxyFile, contentType);
                headerbytes = Encoding.UTF8.GetBytes(header);
                rs.Write(headerbytes, 0, headerbytes.Length);
                fileStream = new FileStream(proxyFile, FileMode.Open, FileAccess.Read);
                buffer = new byte[102400];
                totalBytesRead = 0.0; fileSize = fileStream.Length;
                while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                {
                    rs.Write(buffer, 0, bytesRead);
                    totalBytesRead += bytesRead;
                    UpdateUploadProgressBar((int)(((UploadedBytes + ((totalBytesRead / fileSize) * FullFile.FileSize)) * 100) / totalSizeToUpload) - 2);
                }
                UploadedBytes += FullFile.FileSize;
                fileStream.Close();
                
                byte[] trailer = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
                rs.Write(trailer, 0, trailer.Length);
                rs.Close();
                WebResponse wresp = null;

                try
                {
                    wresp = wr.GetResponse();
                    Stream stream2 = wresp.GetResponseStream();
                    StreamReader reader2 = new StreamReader(stream2);
                    string responseServer = reader2.ReadToEnd();
                    reader2.Close();
                    LoggingUtils.WriteLogToFile("File uploaded, server response: " + responseServer);
                    if (!responseServer.Contains("success"))
                    {
                        if (!failedToUploadFiles.Contains(FullFile))
                        {
                            failedToUploadFiles.Add(FullFile);
                        }
                        JObject root = DTOFactory.getRootElement(responseServer);
                        if (JsonHelper.ContainsKey(root, "message"))
                        {
                            new Thread(() => ShowMessageInThread(JsonHelper.GetStringValue(root, "message") + " ( " + originalFile + " )")).Start();
                        }
                    }
                    else
                    {
                        FileUploadCounter++;
                        JObject root = DTOFactory.getRootElement(responseServer);
                        if (JsonHelper.ContainsKey(root, "session"))
                        {
                            string restoreSessionID1 = JsonHelper.GetStringValue(root, "session");
                            if (restoreSessionID1.Length > 0)
                            {
                                restoreSession = restoreSessionID1;
                                LoggingUtils.WriteLogToFile("Saving restore session ID " + restoreSession);
                            }
                        }
                        // Here the temp proxy is deleted only for entries marked IsVideo.
                        if (FullFile.IsVideo && !string.IsNullOrEmpty(FullFile.VideoDetail.EncodedVideoPath))
                        {
                            try
                            {
                                LoggingUtils.WriteLogToFile("Deleting temporary file...");
                                System.IO.File.Delete(FullFile.VideoDetail.EncodedVideoPath);
                            }
                            catch (Exception exception)
                            {
                                LoggingUtils.WriteLogToFile("Exception deleting the temp file: " + exception.Message);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggingUtils.WriteLogToFile("Exception uploading " + originalFile + " and/or " + proxyFile + ": " + ex.Message);
                    if (!failedToUploadFiles.Contains(FullFile))
                    {
                        failedToUploadFiles.Add(FullFile);
                    }
                    if (wresp != null)
                    {
                        wresp.Close();
                        wresp = null;
                    }
                }
                finally
                {
                    wr = null;
                }
            }
            catch (Exception ex)
            {
                LoggingUtils.WriteLogToFile("Upload failed: " + ex.Message);
                this.UploadErrorMessages = this.UploadErrorMessages + "Upload failed " + originalFile + ": " + ex.Message + "\n";
                if (!failedToUploadFiles.Contains(FullFile))
                {
                    failedToUploadFiles.Add(FullFile);
                }
            }
        }
        /// <summary>
        /// Same as the encode bar, on the upload bar. The -2 offset used by the callers can produce
        /// negatives, which are clamped to 0.
        /// </summary>
        private void UpdateUploadProgressBar(int progress)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
            {
                if (progress < 0)
                {
                    progress = 0;
                }
                else if (progress > 100)
                {
                    progress = 100;
                }
                UploadProgressBar.PercentWithAnimation = progress;
                UploadPercentTextBlock.Text = progress + "%";
            });
        }

        /// <summary>
        /// Stops all work first, then returns to the compose screen in its local-encode form, its
        /// project form, or its default form, according to the mode.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.KillFFmpeg();
            DataManager.Instance.processingInProgress = false;
            if (IsLocalEncode)
            {
                this.Content = new ComposeMediaUserControl(false, true);
            } else {
                if (IsProjects) { this.Content = new ComposeMediaUserControl(true, false); } else { this.Content = new ComposeMediaUserControl(); }
            }
        }
    }
}
