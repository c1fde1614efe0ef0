using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SafeGuard.FFMPEG;
using SafeGuard.Utilities;
using SafeGuard.Utilities.Logging;
using SafeGuard.WCF.Utilities;
using VideoClipBuilder;
using VideoClipBuilder.Common;
using VideoClipBuilder.Common.ServiceContract;
using VideoClipServer;
using Xunit;

namespace VideoClip.Tests
{
    /// <summary>
    /// A ServerEngine on a free port with four bookmarks submitted at once, each built by the real
    /// VideoClipBuilder.exe it starts against the DVR stand-in: a clip of camera 1 (3 s an hour ago),
    /// one with an empty password, one whose output folder is missing, one an hour ahead.
    /// </summary>
    public class ClipServerFixture : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "clipbuild_" + Guid.NewGuid().ToString("N"));
        public readonly string Prefix = Guid.NewGuid().ToString("N").Substring(0, 6);
        public readonly ServerEngine Engine = new ServerEngine();
        public readonly IClipStatus Client;
        public readonly Dictionary<string, ProgressDetails> Final = new Dictionary<string, ProgressDetails>();
        public readonly Dictionary<string, List<int>> Modes = new Dictionary<string, List<int>>();
        public readonly List<ClipStatus.FileProgressEventArgs> Transfers = new List<ClipStatus.FileProgressEventArgs>();

        public ClipServerFixture()
        {
            Directory.CreateDirectory(Folder);
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Engine.Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Engine.FileDownloadProgress += (s, e) => { lock (Transfers) Transfers.Add(e); };
            if (!Engine.Start())
                throw new InvalidOperationException("server did not start");
            Client = ServiceConnection.CreateFactory<IClipStatus>("127.0.0.1", Engine.Port, "ClipStatus").CreateChannel();

            DateTime hour_ago = DateTime.Now.AddHours(-1);
            _Submit("clip", hour_ago, "pw", Folder);
            _Submit("nologin", hour_ago, string.Empty, Folder);
            _Submit("nofolder", hour_ago, "pw", Path.Combine(Folder, "missing"));
            _Submit("timeout", DateTime.Now.AddHours(1), "pw", Folder);
            for (int i = 0; i < 600 && Final.Count < Modes.Count; i++)
            {
                Thread.Sleep(100);
                foreach (string id in Modes.Keys.Where(k => !Final.ContainsKey(k)).ToList())
                {
                    ProgressDetails p = Client.GetStatus(id);
                    if (!Modes[id].Contains(p.Mode))
                        Modes[id].Add(p.Mode);
                    if (p.Completed)
                        Final[id] = p;
                }
            }
        }

        public string Clip
        {
            get { return Directory.GetFiles(Folder, "Camera02_*.mp4").Single(); }
        }

        public string Id(string name)
        {
            return Prefix + name;
        }

        private void _Submit(string name, DateTime start, string password, string output)
        {
            BookmarkDetails b = new BookmarkDetails { ID = Id(name), CameraNumber = 1, StartDate = start, EndDate = start.AddSeconds(3) };
            b.ConnectionInformation.Username = "admin";
            b.ConnectionInformation.Password = password;
            b.BuildParameters.OutputPath = output;
            Modes[b.ID] = new List<int>();
            if (!Client.SubmitBuild(new Binary.Serialize().ToArray(b)))
                throw new InvalidOperationException("SubmitBuild refused " + name);
        }

        public void Dispose()
        {
            Engine.Stop();
            foreach (string folder in Modes.Keys.Select(id => Path.Combine(Path.GetTempPath(), "VideoClipBuilder_" + id)).Concat(new[] { Folder }))
                try { Directory.Delete(folder, true); } catch (Exception) { }
        }
    }

    /// <summary>Builds, downloads and uploads through the service, as a DVR client calls it.</summary>
    public class ClipBuildTests : IClassFixture<ClipServerFixture>
    {
        private readonly ClipServerFixture _f;

        public ClipBuildTests(ClipServerFixture fixture)
        {
            _f = fixture;
        }

        [Fact]
        public void Build_SearchesThenBuildsTheClip_AndIsKeptUntilDeleted()
        {
            string id = _f.Id("clip");
            Assert.True(_f.Final.ContainsKey(id), "the build did not complete");
            Assert.True(_f.Final[id].Success, _f.Final[id].StatusMessage);
            Assert.Equal(new List<int> { 0, 1 }, _f.Modes[id]);
            Assert.Equal(4, CountFrames(_f.Clip));

            Assert.Contains(id, _f.Client.GetStatusList());
            Assert.Equal(1, _f.Client.GetBookmark(id).CameraNumber);
            _f.Client.DeleteBookmark(id);
            Assert.DoesNotContain(id, _f.Client.GetStatusList());
            Assert.Null(_f.Client.GetBookmark(id));
            Assert.DoesNotContain(id, _f.Engine.GetProgress().Keys);
            Assert.False(_f.Client.SubmitBuild(new Binary.Serialize().ToArray(new List<string> { id }))); // not a bookmark
        }

        [Theory]
        [InlineData("nologin", "Connect Failure, LoginFailure")]
        [InlineData("nofolder", "Invalid Build Parameters, Output folder does not exists")]
        [InlineData("timeout", "Search Request Timed Out")]
        public void Build_Failure_EndsWithItsMessage(string name, string message)
        {
            ProgressDetails p = _f.Final[_f.Id(name)];
            Assert.False(p.Success);
            Assert.StartsWith(message, p.StatusMessage);
        }

        [Fact]
        public void Download_ReturnsTheClipsBytes()
        {
            FindFirstInformation first = _f.Client.ReadFileFirst(_f.Clip, string.Empty);
            Assert.True(first.Success, first.ErrorMessage);
            List<byte> bytes = new List<byte>(first.Data);
            while (!_f.Client.IsReadComplete(first.FindID, first.FileSize))
                bytes.AddRange(_f.Client.ReadFileNext(first.FindID).Data);
            _f.Client.CloseRead(first.FindID);
            Assert.Equal(File.ReadAllBytes(_f.Clip), bytes.ToArray());
        }

        [Fact]
        public void ReadFileNext_ReadsTheChunkAtEachPosition_AndTheWindowSeesAllBytes()
        {
            byte[] data = new byte[3 * 65536 + 1000];
            new Random(6).NextBytes(data);
            string file = Path.Combine(_f.Folder, "chunks.bin");
            File.WriteAllBytes(file, data);

            FindFirstInformation first = _f.Client.ReadFileFirst(file, string.Empty);
            Assert.Equal(4, first.Chunks);
            FindNextInformation next = _f.Client.ReadFileNext(2, first.FindID);
            Assert.Equal(2, next.ChunkPosition);
            Assert.Equal(data.Skip(2 * 65536).Take(65536), next.Data);
            next = _f.Client.ReadFileNext(first.FindID);
            Assert.Equal(3, next.ChunkPosition);
            Assert.Equal(data.Skip(3 * 65536), next.Data);
            Assert.True(_f.Client.IsReadComplete(first.FindID, data.Length));
            Assert.False(_f.Client.ReadFileNext(4, first.FindID).Success);
            _f.Client.CloseRead(first.FindID);

            ClipStatus.FileProgressEventArgs last;
            lock (_f.Transfers)
                last = _f.Transfers.Last(e => e.FileID == first.FindID && e.Success);
            Assert.Equal(file, last.Filename);
            Assert.Equal((long)data.Length, last.FileSize);
            Assert.Equal((long)data.Length, last.LengthTransferred);
        }

        [Fact]
        public void Upload_WritesIntoTheDocumentsFolder_AndCloseWriteDeletesAPartialOne()
        {
            byte[] data = new byte[100000];
            new Random(7).NextBytes(data);
            string name = "cliptest_" + _f.Prefix + ".bin";
            string partial = "cliptest_" + _f.Prefix + "_partial.bin";
            string documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            try
            {
                FindFirstInformation first = _f.Client.WriteFileFirst(name, data.Take(65536).ToArray(), true, string.Empty, data.Length);
                Assert.True(first.Success, first.ErrorMessage);
                Assert.True(_f.Client.WriteFileNext(first.FindID, data.Skip(65536).ToArray()).Success);
                Assert.True(_f.Client.IsWriteComplete(first.FindID, data.Length));
                _f.Client.CloseWrite(first.FindID, false);
                Assert.Equal(data, File.ReadAllBytes(Path.Combine(documents, name)));
                Assert.Contains(name, _f.Client.GetFiles());
                Assert.True(_f.Client.DeleteFile(name));
                Assert.DoesNotContain(name, _f.Client.GetFiles());

                first = _f.Client.WriteFileFirst(partial, data.Take(65536).ToArray(), true, string.Empty, data.Length);
                Assert.False(_f.Client.IsWriteComplete(first.FindID, data.Length));
                _f.Client.CloseWrite(first.FindID, true);
                Assert.False(File.Exists(Path.Combine(documents, partial)));
            }
            finally
            {
                File.Delete(Path.Combine(documents, name));
                File.Delete(Path.Combine(documents, partial));
            }
        }

        public static int CountFrames(string file)
        {
            ProcessStartInfo info = new ProcessStartInfo("ffprobe", "-v error -count_frames -show_entries stream=nb_read_frames -of csv=p=0 \"" + file + "\"");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process probe = Process.Start(info))
                return int.Parse(probe.StandardOutput.ReadToEnd().Trim());
        }
    }

    /// <summary>SearchImageExtractor and the DVR stand-in share the process's SDK: run alone.</summary>
    [CollectionDefinition("DVR stand-in in process", DisableParallelization = true)]
    public class DVRStandInCollection
    {
    }

    /// <summary>Where SearchImageExtractor ends a search, and the index file it leaves.</summary>
    [Collection("DVR stand-in in process")]
    public class SearchImageExtractorTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "extractor_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            try { Directory.Delete(_folder, true); } catch (Exception) { }
        }

        [Theory]
        [InlineData(3, 180, 4)]     // frames up to EndDate
        [InlineData(30, 2, 3)]      // frames up to StartDate + MaximumTimeSpan
        public void Search_EndsAtEndTimeOrMaximumSpan_AndIndexesEachFrame(int seconds, int maximum_seconds, int frames)
        {
            DateTime start = DateTime.Now.AddHours(-1);
            start = start.AddTicks(-(start.Ticks % TimeSpan.TicksPerSecond));
            BookmarkDetails b = new BookmarkDetails { CameraNumber = 2, StartDate = start, EndDate = start.AddSeconds(seconds) };
            b.ConnectionInformation.SiteKey = "ClipBuildTests";
            b.ConnectionInformation.Username = "admin";
            b.ConnectionInformation.Password = "pw";
            b.BuildParameters.OutputPath = _folder;
            VideoBuilder video = new VideoBuilder();
            SearchImageExtractor x = new SearchImageExtractor { Bookmark = b, Logging = new DebugLogging(), TemporaryStoragePath = Path.Combine(_folder, "frames"),
                VideoBuilderForSteamingImages = video, MaximumTimeSpan = TimeSpan.FromSeconds(maximum_seconds) };
            SearchImageExtractor.SearchCompletedEventArgs result = null;
            ManualResetEvent done = new ManualResetEvent(false);
            x.SearchCompleted += (s, e) => { result = e; done.Set(); };

            Directory.CreateDirectory(_folder);
            Assert.True(x.Connect());
            x.Start();
            bool ended = done.WaitOne(30000);
            string log;
            video.StreamBuildComplete(out log);
            x.Disconnect();

            Assert.True(ended);
            Assert.True(result.Success, result.Message);
            Assert.Equal(frames - 1, result.ImageCount);
            string[] index = File.ReadAllLines(Path.Combine(x.TemporaryStoragePath, "FrameIndex.txt"));
            Assert.Equal("CameraNumber=2", index[0]);
            Assert.Equal("TotalFrames=" + frames, index[1]);
            Assert.Equal(Enumerable.Range(0, frames).Select(i => start.AddSeconds(i).ToString("yyyy-MM-dd HH:mm:ss.fff")), index.Skip(4));
            Assert.Equal(frames, ClipBuildTests.CountFrames(Path.Combine(_folder, b.BuildParameters.OutputFilename)));
        }
    }
}
