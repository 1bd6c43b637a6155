namespace Simian_Uploader.DTO
{
    /// <summary>
    /// Class for the bitrates dynamically computed for videos of an irregular size, e.g. a video with resolution of 936*488
    /// </summary>
    class DynamicBitrate
    {
        //threshold beyond which this bitrate applies
        public int MinSize { get; set; }

        //minimum bitrate for this threshold
        public string MinBitrate { get; set; }

        //maximum bitrate for this threshold
        public string MaxBitrate { get; set; }

        //constructor methods
        public DynamicBitrate()
        {
            // A MinSize of 0 matches every size in getBitrates, since any width or height is at
            // least 0.
            MinSize = 0;
            MinBitrate = "";
            MaxBitrate = "";
        }
        public DynamicBitrate(int mins, string minb, string maxb)
        {
            MinSize = mins;
            MinBitrate = minb;
            MaxBitrate = maxb;
        }
    }

}
