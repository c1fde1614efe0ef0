using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using SafeGuard.FFMPEG;
using Xunit;

namespace VideoClip.Tests
{
    /// <summary>
    /// VideoBuilder with the machine's ffmpeg: a folder build, a stream build, its completion step,
    /// and the checks that refuse a build before ffmpeg is started.
    /// </summary>
    public class VideoBuilderTests : IDisposable
    {
        private const int FRAMES = 4;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "vbtest_" + Guid.NewGuid().ToString("N"));
        private readonly string _output;

        public VideoBuilderTests()
        {
            Directory.CreateDirectory(_folder);
            _output = Path.Combine(_folder, "out.mp4");
        }

        public void Dispose()
        {
            try
            {
                Directory.Delete(_folder, true);
            }
            catch (Exception)
            {
            }
        }

        [Fact]
        public void FolderBuild_EncodesEveryNumberedFrame()
        {
            for (int i = 1; i <= FRAMES; i++)
                File.WriteAllBytes(Path.Combine(_folder, "img" + i.ToString("000") + ".jpg"), _Jpeg(i));
            VideoBuilder builder = _Builder();
            builder.FrameFilePrefix = "img";
            builder.CountDigits = 3;
            int last_percent = -1;
            VideoBuilder.BuildProgressEventArgs complete = null;
            ManualResetEvent done = new ManualResetEvent(false);
            builder.BuildProgress += (s, e) => last_percent = e.PercentDone;
            builder.BuildComplete += (s, e) => { complete = e; done.Set(); };

            string id;
            Assert.True(builder.BeginBuild(out id), builder.ErrorMessage);
            Assert.True(done.WaitOne(30000));

            Assert.True(complete.Success, builder.ErrorMessage);
            Assert.Equal(id, complete.RequestID);
            Assert.Equal(100, last_percent);
            Assert.Equal(FRAMES, _CountFrames(_output));
        }

        [Fact]
        public void StreamBuild_EncodesEveryImageAdded()
        {
            VideoBuilder builder = _Builder();
            string id, message;
            int count = 0;
            Assert.True(builder.BeginStreamBuild(out id), builder.ErrorMessage);
            for (int i = 1; i <= FRAMES; i++)
                Assert.True(builder.StreamBuildImagesAdd(_Jpeg(i), out count));

            Assert.True(builder.StreamBuildComplete(out message), message);
            Assert.Equal(FRAMES, count);
            Assert.Contains("frame=", message);
            Assert.Equal(FRAMES, _CountFrames(_output));
        }

        [Fact]
        public void CompatibilityBuild_OutputMissing_CompletesOnceAsFailure()
        {
            VideoBuilder builder = _Builder();
            List<bool> completions = new List<bool>();
            builder.BuildComplete += (s, e) => { lock (completions) completions.Add(e.Success); };

            string id;
            Assert.True(builder.CompatibilityBeginBuildForStreamBuild(out id));
            Thread.Sleep(7000);

            Assert.Equal(new[] { false }, completions);
            Assert.Equal("Builder failed to create mp4 file. MP4 File not Found", builder.ErrorMessage);
        }

        [Fact]
        public void Begin_RefusedWhileInstanceBusy()
        {
            VideoBuilder builder = _Builder();
            string id, other, message;
            Assert.True(builder.BeginStreamBuild(out id), builder.ErrorMessage);
            try
            {
                Assert.False(builder.BeginBuild(out other));
                Assert.StartsWith("Cannot process request, this instance is busy", builder.ErrorMessage);
                Assert.False(builder.BeginStreamBuild(out other));
                Assert.StartsWith("Cannot process request, this instance is busy", builder.ErrorMessage);
            }
            finally
            {
                builder.StreamBuildComplete(out message);
            }
        }

        [Theory]
        [InlineData(false, "folder", "Frame source path does not exists")]
        [InlineData(false, "size", "invalid output size")]
        [InlineData(false, "rate", "Invalid frame rate")]
        [InlineData(false, "digits", "Invalid CountDigits setting")]
        [InlineData(false, "quality", "Invalid Min or Max Quality setting")]
        [InlineData(false, "bitrate", "Invalid BitRate setting")]
        [InlineData(true, "size", "Invalid output size")]
        [InlineData(true, "rate", "Invalid frame rate")]
        [InlineData(true, "quality", "Invalid Min or Max Quality setting")]
        [InlineData(true, "bitrate", "Invalid BitRate setting")]
        public void Begin_RefusesInvalidSetting(bool stream, string setting, string expected)
        {
            VideoBuilder builder = _Builder();
            switch (setting)
            {
                case "folder": builder.FrameSourcePath = Path.Combine(_folder, "missing"); break;
                // The folder build needs a size above zero; the stream build only one below 3000.
                case "size": builder.OutputSize = stream ? new Size(3000, 48) : new Size(0, 48); break;
                case "rate": builder.FrameRate = 30; break;
                case "digits": builder.CountDigits = 0; break;
                case "quality": builder.QualityMaximum = 32; break;
                // The folder build needs at least 100; the stream build takes 0 but not less.
                case "bitrate": builder.BitRate = stream ? -1 : 99; break;
            }

            string id;
            bool started = stream ? builder.BeginStreamBuild(out id) : builder.BeginBuild(out id);

            Assert.False(started);
            Assert.Equal(string.Empty, id);
            Assert.StartsWith(expected, builder.ErrorMessage);
            if (stream)
                Assert.EndsWith(" Videbuilder, Validation failed.", builder.ErrorMessage);
        }

        #region Helpers
        /// <summary>
        /// A builder whose settings all pass validation; libx264 takes the bit rate in kbit/s, so
        /// it is set to 2000 (2 kbit/s) rather than below 1000.
        /// </summary>
        private VideoBuilder _Builder()
        {
            VideoBuilder builder = new VideoBuilder();
            builder.FrameSourcePath = _folder;
            builder.VideoOutputFile = _output;
            builder.OutputSize = new Size(64, 48);
            builder.BitRate = 2000;
            return builder;
        }

        private static byte[] _Jpeg(int frame)
        {
            using (Bitmap bitmap = new Bitmap(64, 48))
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
            using (MemoryStream stream = new MemoryStream())
            {
                g.Clear(Color.FromArgb(40 * frame % 256, 80, 200));
                bitmap.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }

        private static int _CountFrames(string file)
        {
            ProcessStartInfo info = new ProcessStartInfo("ffprobe", "-v error -count_frames -select_streams v:0 -show_entries stream=nb_read_frames -of csv=p=0 \"" + file + "\"");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process probe = Process.Start(info))
            {
                string text = probe.StandardOutput.ReadToEnd().Trim();
                probe.WaitForExit();
                int frames;
                return int.TryParse(text, out frames) ? frames : -1;
            }
        }
        #endregion
    }
}
