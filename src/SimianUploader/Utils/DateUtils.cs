using System;
using System.Globalization;

namespace SimianUploader.Utils
{
    class DateUtils
    {
        /// <summary>
        /// Converts an ffmpeg time such as "00:01:05.20" to milliseconds (65200). Text that is no
        /// time, such as "N/A", gives -1.
        /// </summary>
        public static long ConvertStringToMillisec(string time)
        {
            string[] parts = time.Split(':');
            int hours, minutes;
            double seconds;
            if (parts.Length != 3
                || !int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out hours)
                || !int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out minutes)
                || !double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
            {
                return -1;
            }
            return (long)Math.Round(((hours * 60 + minutes) * 60 + seconds) * 1000);
        }
    }
}
