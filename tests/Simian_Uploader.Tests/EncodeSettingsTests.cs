using System.Globalization;
using Simian_Uploader.DTO;
using Simian_Uploader.Properties;
using SimianUploader.Managers.DataManager;
using SimianUploader.Utils;
using Xunit;

namespace Simian_Uploader.Tests
{
    /// <summary>
    /// The encoding profiles shipped as resources, the ffprobe details of a file, and the
    /// bitrates and progress ffmpeg is run with.
    /// </summary>
    public class EncodeSettingsTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test starts from the default
        /// profiles and "Simian Recommended". Settings is static, and one test changes it.
        /// </summary>
        public EncodeSettingsTests()
        {
            DataManager.Instance.LoadDefaultProfiles();
            Settings.Default.SelectedProfile = "Simian Recommended";
        }

        [Fact]
        public void ProfilesLoadInOrderAndTheSelectedOneFollowsTheSetting()
        {
            // Profiles keep their resource order, and the first one is the default selection.
            Assert.Equal(new[] { "Simian Recommended", "High", "Ultra" }, DataManager.Instance.GetProfileNames());

            Settings.Default.SelectedProfile = "High";
            Profile profile = DataManager.Instance.GetSelectedProfile();

            Assert.Equal("High", profile.name);
            // Width and bitrate lists are parallel: index i describes one resolution.
            Assert.Equal(profile.Decoding16_9Width.Count, profile.Decoding16_9MaxBitrates.Count);
            Assert.Contains("<td>1920x1080</td><td>" + profile.Decoding16_9MinBitrates[0] + "</td>", profile.summary());
        }

        [Fact]
        public void EveryPresetHasAnExactRatioAndThresholdsAscend()
        {
            foreach (Profile profile in DataManager.Instance.EncodingProfiles)
            {
                // Both sides are the correctly rounded double of the same fraction, so exact
                // equality holds, e.g. 1280/720 against 16.0/9.0.
                for (int i = 0; i < profile.Decoding16_9Width.Count; i++)
                    Assert.Equal(16.0 / 9.0, (double)profile.Decoding16_9Width[i] / profile.Decoding16_9Height[i]);
                for (int i = 0; i < profile.Decoding4_3Width.Count; i++)
                    Assert.Equal(4.0 / 3.0, (double)profile.Decoding4_3Width[i] / profile.Decoding4_3Height[i]);
                // Strictly ascending MinSize lets FindLast pick the highest tier not above a size.
                for (int i = 1; i < profile.DynamicBitrates.Count; i++)
                    Assert.True(profile.DynamicBitrates[i - 1].MinSize < profile.DynamicBitrates[i].MinSize);
            }
        }

        [Fact]
        public void VideoWithTwoAudioStreamsIsReadFromFfprobe()
        {
            string json = "{\"streams\":[{\"index\":0,\"codec_type\":\"video\",\"width\":1920,\"height\":1080,\"bit_rate\":\"8000000\",\"duration\":\"10.0\",\"color_range\":\"tv\"},"
                + "{\"index\":1,\"codec_type\":\"audio\"},{\"index\":2,\"codec_type\":\"audio\"}],\"format\":{\"duration\":\"12.5\"}}";

            bool isVideo, isAudioOnly;
            VideoDetail detail = new VideoDetail(json, out isVideo, out isAudioOnly);

            Assert.True(isVideo);
            Assert.False(isAudioOnly);
            Assert.Equal(1920, detail.VideoWidth);
            Assert.Equal(1080, detail.VideoHeight);
            Assert.Equal(8000000, detail.OriginalBitrate);
            // Taken from format (12.5), not from the video stream's own 10.0.
            Assert.Equal(12.5, detail.VideoDuration);
            Assert.Equal("tv", detail.ColorRange);
            Assert.Equal(2, detail.AudioStreamCount);
            // One [0:index] label per audio stream, in stream order.
            Assert.Equal("[0:1][0:2]", detail.AudioStreams);
        }

        [Fact]
        public void AudioOnlyFileAndFileWithoutStreams()
        {
            bool isVideo, isAudioOnly;
            new VideoDetail("{\"streams\":[{\"index\":0,\"codec_type\":\"audio\"}],\"format\":{\"duration\":\"180.2\"}}", out isVideo, out isAudioOnly);
            Assert.False(isVideo);
            Assert.True(isAudioOnly);

            // An answer with no streams is neither video nor audio and does not throw.
            new VideoDetail("{}", out isVideo, out isAudioOnly);
            Assert.False(isVideo);
            Assert.False(isAudioOnly);
        }

        private static string Bitrates(double width, double height, double originalBitrate)
        {
            bool isVideo, isAudioOnly;
            // Fields are set directly, so getBitrates is tested apart from ffprobe parsing.
            VideoDetail detail = new VideoDetail("{}", out isVideo, out isAudioOnly);
            detail.DesiredWidth = width;
            detail.DesiredHeight = height;
            detail.OriginalBitrate = originalBitrate;
            return detail.getBitrates();
        }

        [Fact]
        public void BitratesComeFromTheSelectedProfile()
        {
            Profile profile = DataManager.Instance.GetSelectedProfile();
            // 1280 and 1024 must exist in the profile; otherwise IndexOf gives -1 and indexing
            // throws.
            int i16 = profile.Decoding16_9Width.IndexOf(1280);
            int i43 = profile.Decoding4_3Width.IndexOf(1024);
            DynamicBitrate last = profile.DynamicBitrates[profile.DynamicBitrates.Count - 1];
            DynamicBitrate reached = profile.DynamicBitrates.FindLast(t => t.MinSize <= 936);

            // The 9000000 original is above the profile's rates, so -b:v, -minrate and -bufsize
            // take the minimum and -maxrate the maximum.
            Assert.Equal("-b:v " + profile.Decoding16_9MinBitrates[i16] + " -minrate " + profile.Decoding16_9MinBitrates[i16]
                + " -maxrate " + profile.Decoding16_9MaxBitrates[i16] + " -bufsize " + profile.Decoding16_9MinBitrates[i16],
                Bitrates(1280, 720, 9000000));
            Assert.Contains("-maxrate " + profile.Decoding4_3MaxBitrates[i43] + " ", Bitrates(1024, 768, 9000000));
            // Makes sure 936 reaches an inner tier rather than simply the last one.
            Assert.NotSame(last, reached);
            // 936x488 matches neither ratio, so the rate comes from the highest DynamicBitrates
            // tier with MinSize at most 936.
            Assert.Contains("-maxrate " + reached.MaxBitrate + " ", Bitrates(936, 488, 9000000));
            // Below the profile the original is kept: 1024000 / 1024 = 1000k, and -maxrate adds 5k
            // to give 1005k.
            Assert.Equal("-b:v 1000k -minrate 1000k -maxrate 1005k -bufsize 1000k", Bitrates(1280, 720, 1024000));

            // A video stream that ffprobe gives no bit_rate (Matroska, WebM) takes the profile's rates.
            bool isVideo, isAudioOnly;
            VideoDetail noStreamRate = new VideoDetail("{\"streams\":[{\"codec_type\":\"video\",\"width\":1280,\"height\":720}],\"format\":{\"duration\":\"9.0\"}}", out isVideo, out isAudioOnly);
            noStreamRate.DesiredWidth = 1280;
            noStreamRate.DesiredHeight = 720;
            Assert.Equal(Bitrates(1280, 720, 9000000), noStreamRate.getBitrates());
        }

        [Fact]
        public void CommaDecimalRegionReadsAndWritesInvariantNumbers()
        {
            CultureInfo previous = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("es-ES");
                bool isVideo, isAudioOnly;
                VideoDetail detail = new VideoDetail("{\"streams\":[{\"index\":0,\"codec_type\":\"video\",\"duration\":\"4.000000\"}],\"format\":{\"duration\":\"4.000000\"}}", out isVideo, out isAudioOnly);

                // Parsed invariantly. Read with es-ES rules, where '.' groups digits, "4.000000"
                // would be 4000000.
                Assert.Equal(4, detail.VideoDuration);
                // 1000000 / 1024 = 976.5625, written with '.' even though es-ES would write
                // "976,5625".
                Assert.Equal("-b:v 976.5625k -minrate 976.5625k -maxrate 981.5625k -bufsize 976.5625k", Bitrates(1280, 720, 1000000));
            }
            finally
            {
                // Restored in finally so the tests that follow keep the machine's culture.
                CultureInfo.CurrentCulture = previous;
            }
        }

        [Fact]
        public void FfmpegTimeIsReadInMilliseconds()
        {
            // 1 min 5.20 s = 60000 + 5000 + 200 = 65200 ms.
            Assert.Equal(65200, DateUtils.ConvertStringToMillisec("00:01:05.20"));
            // An unparsable time such as "N/A" gives a negative value instead of throwing.
            Assert.True(DateUtils.ConvertStringToMillisec("N/A") < 0);
        }
    }
}
