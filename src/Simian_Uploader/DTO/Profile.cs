using System.Collections.Generic;

namespace Simian_Uploader.DTO
{
    /// <summary>
    /// Represents a Profile configured by the user in Settings. Has lists of encoding options and dynamic bitrates.
    /// </summary>
    class Profile
    {
        //These are all label values gathered from Settings before a Profile object is instantiated. In theory on a save of the Settings page these could be redone

        public string name;
        /// <summary>
        /// The 16:9 lists are parallel: index i of width, height, min and max bitrate describe one
        /// resolution, so all four must be the same length. The 4:3 lists follow the same rule.
        /// summary and VideoDetail.getBitrates both index them together.
        /// </summary>
        public List<int> Decoding16_9Width;
        public List<int> Decoding16_9Height;
        public List<string> Decoding16_9MinBitrates;
        public List<string> Decoding16_9MaxBitrates;
        public List<int> Decoding4_3Width;
        public List<int> Decoding4_3Height;
        public List<string> Decoding4_3MinBitrates;
        public List<string> Decoding4_3MaxBitrates;
        /// <summary>
        /// getBitrates walks these in list order without stopping, so a later entry that also
        /// matches overrides an earlier one.
        /// </summary>
        public List<DynamicBitrate> DynamicBitrates;

        //constructor
        public Profile()
        {
            this.Decoding16_9Width = new List<int>();
            this.Decoding16_9Height = new List<int>();
            this.Decoding16_9MinBitrates = new List<string>();
            this.Decoding16_9MaxBitrates = new List<string>();

            this.Decoding4_3Width = new List<int>();
            this.Decoding4_3Height = new List<int>();
            this.Decoding4_3MinBitrates = new List<string>();
            this.Decoding4_3MaxBitrates = new List<string>();

            this.DynamicBitrates = new List<DynamicBitrate>();
        }

        /// <summary>
        /// Creates an HTML page listing details of this profile when the "View details" option is selected in settings
        /// </summary>
        /// <returns></returns>
        public string summary()
        {
            // The stylesheet link is relative, so it resolves against wherever the page is loaded
            // from.
            string retVal = "<html><head><link rel=\"stylesheet\" type=\"text/css\" href=\"Resources/profileSummary.css\"></head>";
            //inline CSS style tag because the item wouldn't get picked up otherwise
            retVal += "<style>body{font-family:\"Segoe UI\";font-size:80%;background:0 0}table,td,th{border:1px solid #d9d9d9}table{border-collapse:collapse}td,th{padding:5px;text-align:left;font-size:80%}@media (prefers-color-scheme:dark){body{color:#c9c6c7}table,td,th{border:1px solid #616161}}@media (prefers-color-scheme:light){table,td,th{border:1px solid #d9d9d9}}</style>";

            retVal += "<h3>Profile: " + name + "</h3>";

            //first table, 16:9 values
            retVal += "<table><tr><th colspan=3>Bitrate ranges for 16:9 Videos</th></tr>";
            retVal += "<tr><th>Resolution</th><th>Min Bitrate</th><th>Max Bitrate</th></tr>";
            // The loop runs to the width list's count and indexes the other three lists with the
            // same i, so a shorter list throws ArgumentOutOfRangeException.
            for (int i = 0; i < Decoding16_9Width.Count; i++)
            {
                string curRes = Decoding16_9Width[i] + "x" + Decoding16_9Height[i];
                retVal += string.Format("<tr><td>{0}</td><td>{1}</td><td>{2}</td></tr>", curRes, Decoding16_9MinBitrates[i], Decoding16_9MaxBitrates[i]);
            }
            retVal += ("</table>");

            //2nd table, 4:3 values
            retVal += "<table style='margin-top:5px;'><tr><th colspan=3>Bitrate ranges for 4:3 Videos</th></tr>";
            retVal += "<tr><th>Resolution</th><th>Min Bitrate</th><th>Max Bitrate</th></tr>";
            for (int i = 0; i < Decoding4_3Width.Count; i++)
            {
                string curRes = Decoding4_3Width[i] + "x" + Decoding4_3Height[i];
                retVal += string.Format("<tr><td>{0}</td><td>{1}</td><td>{2}</td></tr>", curRes, Decoding4_3MinBitrates[i], Decoding4_3MaxBitrates[i]);
            }
            retVal += ("</table>");

            //3rd table, dynamic thresholds
            retVal += "<table style='margin-top:5px;'><tr><th colspan=3>Bitrate Thresholds for non-16:9 and non-4:3</th></tr>";
            retVal += "<tr><th>Min Width/Height</th><th>Min Bitrate</th><th>Max Bitrate</th></tr>";
            // Listed in stored order, which is also the order getBitrates checks them.
            foreach (DynamicBitrate db in DynamicBitrates)
            {
                retVal += string.Format("<tr><td>{0}</td><td>{1}</td><td>{2}</td></tr>", db.MinSize, db.MinBitrate, db.MaxBitrate);
            }
            retVal += ("</table>");

            retVal += ("</body></html>");

            return retVal;
        }
    }
}
