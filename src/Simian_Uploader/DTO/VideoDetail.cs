using Newtonsoft.Json.Linq;
using SimianUploader.Helpers;
using SimianUploader.Managers.DataManager;
using System;
using System.Globalization;
using Simian_Uploader.Utils;

namespace Simian_Uploader.DTO
{
    /// <summary>
    /// Object for storing details on a video after it's loaded, prior to uploading (you can cancel out the encode in settings, which will set
    /// the values in here, storing info specifically on your selected profile and resolution for output)
    /// </summary>
    public class VideoDetail
    {
        private const string JSON_CODEC_TYPE = "codec_type";
        private const string JSON_STREAMS = "streams";
        private const string JSON_FORMAT = "format";
        private const string JSON_CONTENT_TYPE_VIDEO = "video";
        private const string JSON_CONTENT_TYPE_AUDIO = "audio";
        private const string JSON_WIDTH = "width";
        private const string JSON_HEIGHT = "height";
        private const string JSON_DURATION = "duration";
        private const string JSON_BITRATE = "bit_rate";
        private const string JSON_COLOR_RANGE = "color_range";
        private const string JSON_COLOR_SPACE = "color_space";
        private const string JSON_COLOR_TRANSFER = "color_transfer";
        private const string JSON_COLOR_PRIMARIES = "color_primaries";

        /// <summary>
        /// Duraation of the video
        /// </summary>
        public double VideoDuration { get; set; }

        /// <summary>
        /// Width
        /// </summary>
        public double VideoWidth { get; set; }

        /// <summary>
        /// Height
        /// </summary>
        public double VideoHeight { get; set; }

        /// <summary>
        /// Bitrate
        /// </summary>
        public double OriginalBitrate { get; set; }

        /// <summary>
        /// Desired Width of the encoding: VideoWidth is the original width
        /// </summary>
        public double DesiredWidth { get; set; }

        /// <summary>
        /// Desired Height of the encoding: VideoHeight is the original height
        /// </summary>
        public double DesiredHeight { get; set; }

        /// <summary>
        /// Disables encoding for this video (for a file that's already been encoded and doesn't need transcoding)
        /// </summary>
        public bool DoNotEncode { get; set; }
        /// <summary>
        /// Turn on to preserve original resolution, but encoded at the designated bitrate
        /// </summary>
        public bool PreserveOriginal { get; set; }

        /// <summary>
        /// Where the encoded video is stored
        /// </summary>
        public string EncodedVideoPath { get; set; }
        /// <summary>
        /// Number of audio streams - the original doesn't have the same number as the encoded output (single audio stream)
        /// </summary>
        public int AudioStreamCount { get; set; }
        /// <summary>
        /// String of the stream indices for libx264 encoder, e.g. [0:0], [0:1]...
        /// </summary>
        public string AudioStreams { get; set; }

        /// <summary>
        /// HDR pixel format properties, pass through to the output as they're not touched in the encoding
        /// </summary>
        public string ColorRange { get; set; }
        public string ColorSpace { get; set; }
        public string ColorTransfer { get; set; }
        public string ColorPrimaries { get; set; }

        /* get the right bit rates this will be the bit rate
         * 
         * @return String with the bit rates 
         */
        public string getBitrates()
        {
            // Defaults kept when no profile row or threshold matches the desired size.
            string minBit = "1500k", maxBit = "2000k";

            Profile profile = DataManager.Instance.GetSelectedProfile();

            // Sources under 1.5 Mbit/s keep their own rate instead of a profile rate. For example,
            // 1,024,000 bits/s gives "1000k" min and "1005k" max. Values that aren't multiples of
            // 1024 give fractions, so 1,000,000 gives "976.5625k". A stream whose probe gave no
            // bit_rate reads as 0 and takes the profile rate.
            if (OriginalBitrate > 0 && OriginalBitrate < 1500000)
            {
                LoggingUtils.WriteLogToFile("Original bitrate below 1500k, forcing min bitrate");
                double newBit = OriginalBitrate / 1024;
                minBit = Convert.ToString(newBit, CultureInfo.InvariantCulture) + "k";
                maxBit = Convert.ToString(newBit + 5, CultureInfo.InvariantCulture) + "k";

            }
            else if (DesiredWidth / DesiredHeight == 16.0 / 9.0)    // selecting decoding values based on 16:9
            {
                // The ratio is an exact double comparison. 1920/1080 equals 16.0/9.0, but 854x480
                // does not and falls through to the dynamic thresholds. A DesiredHeight of 0 makes
                // the ratio Infinity or NaN, which also lands in the dynamic branch.
                for (int i = 0; i < profile.Decoding16_9Width.Count; i++)
                {
                    // Rows are matched by pixel area, not by width and height, and the first row
                    // with an equal area wins.
                    if (DesiredWidth * DesiredHeight == profile.Decoding16_9Width[i] * profile.Decoding16_9Height[i])
                    {
                        minBit = profile.Decoding16_9MinBitrates[i];
                        maxBit = profile.Decoding16_9MaxBitrates[i];
                        break;
                    }
                }
            }
            else if (DesiredWidth / DesiredHeight == 4.0 / 3.0) // selecting decoding values based on 4:3
            {
                // Same area lookup against the 4:3 rows, so 1024x768 matches a 1024x768 row.
                for (int i = 0; i < profile.Decoding4_3Width.Count; i++)
                {
                    if (DesiredWidth * DesiredHeight == profile.Decoding4_3Width[i] * profile.Decoding4_3Height[i])
                    {
                        minBit = profile.Decoding4_3MinBitrates[i];
                        maxBit = profile.Decoding4_3MaxBitrates[i];
                        break;
                    }
                }
            }
            else     // the other aspect ratios, select values based on a dynamic calculation
            {
                // Every threshold is checked with no break, so the last one in list order that
                // either dimension reaches wins. If none is reached, the defaults stay. Example:
                // with thresholds 480 then 1080, a 936x488 video picks the 480 row.
                foreach (DynamicBitrate thresh in profile.DynamicBitrates)
                {
                    if (DesiredWidth >= thresh.MinSize || DesiredHeight >= thresh.MinSize)
                    {
                        minBit = thresh.MinBitrate;
                        maxBit = thresh.MaxBitrate;
                    }
                }
            }

            //this little block handles the bufsize values that ffmpeg needs for the output, using the minimum bitrate as the buffer
            return ("-b:v " + minBit + " -minrate " + minBit + " -maxrate " + maxBit + " -bufsize " + minBit);

        }

        /// <summary>
        /// Parses ffprobe JSON. Both out flags are always assigned, even when the JSON has no
        /// streams or can't be parsed.
        /// </summary>
        public VideoDetail(string jsonInput, out bool isVideo, out bool isAudioOnly)
        {
            isAudioOnly = false;
            isVideo = false;
            this.DoNotEncode = false;
            this.PreserveOriginal = false;
            //uses the parsed JSON to set metadata values
            JObject jsonResponse = JsonHelper.CreateJObjectFromString(jsonInput);
            if (jsonResponse != null && JsonHelper.ContainsKey(jsonResponse, JSON_STREAMS))
            {
                JArray streams = JsonHelper.GetJsonArray(jsonResponse, JSON_STREAMS);
                bool isVideoFlag = false;
                if (streams != null)
                {
                    for (int i = 0; i < streams.Count; i++)
                    {
                        JObject curStream = JsonHelper.GetJsonObjectFromArray(streams, i);
                        // A missing codec_type reads as a space, which matches neither branch, so
                        // that stream is skipped.
                        string codecType = JsonHelper.GetStringValue(curStream, JSON_CODEC_TYPE, " ");
                        if (codecType.Equals(JSON_CONTENT_TYPE_VIDEO))
                        {
                            // With several video streams, each one overwrites these fields, so the
                            // last video stream's values are kept.
                            isVideoFlag = true;

                            double length = 0;
                            // An unparseable stream duration leaves 0. The format duration below
                            // replaces it when present.
                            double.TryParse(JsonHelper.GetStringValue(curStream, JSON_DURATION, "0"), NumberStyles.Float, CultureInfo.InvariantCulture, out length);

                            this.VideoDuration = length;
                            this.VideoWidth = JsonHelper.GetIntValue(curStream, JSON_WIDTH);
                            this.VideoHeight = JsonHelper.GetIntValue(curStream, JSON_HEIGHT);
                            this.OriginalBitrate = JsonHelper.GetIntValue(curStream, JSON_BITRATE);
                            this.ColorRange = JsonHelper.GetStringValue(curStream, JSON_COLOR_RANGE);
                            this.ColorSpace = JsonHelper.GetStringValue(curStream, JSON_COLOR_SPACE);
                            this.ColorTransfer = JsonHelper.GetStringValue(curStream, JSON_COLOR_TRANSFER);
                            this.ColorPrimaries = JsonHelper.GetStringValue(curStream, JSON_COLOR_PRIMARIES);
                        }
                        else if (codecType.Equals(JSON_CONTENT_TYPE_AUDIO))
                        {
                            string streamIndex = JsonHelper.GetStringValue(curStream, "index");
                            //the metadata returned by ffprobe uses the original file index for the audio streams
                            this.AudioStreams += "[0:" + streamIndex + "]";
                            this.AudioStreamCount++;
                        }
                    }
                }

                // The container duration takes priority over the stream duration. It is also the
                // only duration an audio-only file gets.
                JObject format = JsonHelper.GetJsonObject(jsonResponse, JSON_FORMAT);
                if (format != null && JsonHelper.ContainsKey(format, JSON_DURATION))
                {
                    double duration = 0;
                    double.TryParse(JsonHelper.GetStringValue(format, JSON_DURATION, "60"), NumberStyles.Float, CultureInfo.InvariantCulture, out duration);
                    this.VideoDuration = duration;
                }
                isVideo = isVideoFlag && this.VideoDuration > .5; //a literal webm with 1 frame would have a non-zero duration, so we require a video that's longer than 0.5 seconds
                isAudioOnly = !isVideoFlag && !(AudioStreamCount < 1); //only uploadable as a video, so we'll set this to true if there are no video streams (isVideo is false already here) and at least 1 audio stream, and assume it's an MP3 or something equally audio-only
            }
            else
            {
                // isAudioOnly is already false from the top of the constructor.
                isVideo = false;
            }
        }
    }
}
