using System;
using System.IO;

namespace Simian_Uploader.Utils
{
    class LoggingUtils
    {
        private static readonly object LogLock = new object();

        /// <summary>
        /// Appends a timestamped line to log.txt under the user's local application data. The
        /// encode and upload threads log too, so writes are serialized; a failure to write is
        /// ignored, since logging must never stop the program.
        /// </summary>
        public static void WriteLogToFile(string message)
        {
            try
            {
                lock (LogLock)
                {
                    string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Simian_Uploader");
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, "log.txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
