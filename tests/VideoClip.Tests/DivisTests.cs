using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using SafeGuard.Server.Divis;
using SafeGuard.Server.Divis.ClientUtilities;
using Xunit;
using Api = SafeGuard.Server.Divis.DivisHighLevelAPI;
using Dir = SafeGuard.Server.Divis.SearchManager.SearchDirection;
using Frames = System.Collections.Generic.List<SafeGuard.Server.Divis.DivisHighLevelAPI.DivisImageData>;
using State = SafeGuard.Server.Divis.DivisHighLevelAPI.ConnectionStateInfo;

namespace VideoClip.Tests
{
    /// <summary>SafeGuard.Server.Divis against the SDK stand-in (stubs/DivisSDK): cameras 0-3.</summary>
    public class DivisTests : IDisposable
    {
        #region Set-up
        private static readonly DateTime _yesterday = DateTime.Today.AddDays(-1);
        private Api _divis = new Api();
        private int _site;

        public DivisTests()
        {
            _divis.Initialize();
            _site = _divis.AddSite(new Api.ConnectionParameters { SiteKey = "tests" });
        }

        public void Dispose()
        {
            _divis.UnInitialize();
        }

        // The stand-in's own: until UnInitializeSDK its search and colour requests return ms late.
        [DllImport("libMFCDivisNetH264.so")]
        private static extern void StandInLateReturns(int ms);

        private SearchManager Search(out Frames frames)
        {
            Assert.Equal(State.LoginSuccess, _divis.ConnectSearch(_site, "admin", "pw"));
            SearchManager search = new SearchManager(_divis);
            Frames got = frames = new Frames();
            search.ImageDataReceived += (s, e) => { lock (got) got.Add(e.ImageData); };
            return search;
        }

        // Lets a tick in flight end, so no playback timer outlives the test.
        private static void Stop(SearchManager search)
        {
            search.StopPlay();
            Thread.Sleep(100);
        }

        // Waits up to 2 s for count frames, then takes all that arrived.
        private static Frames Take(Frames frames, int count)
        {
            for (int i = 0; i < 200 && frames.Count < count; i++)
                Thread.Sleep(10);
            lock (frames)
            {
                Frames taken = frames.ToList();
                frames.Clear();
                return taken;
            }
        }
        #endregion

        #region The jobs
        [Fact]
        public void SearchTables_TodayHasImagesTomorrowNone()
        {
            Frames frames;
            SearchManager search = Search(out frames);
            DateTime now = DateTime.Now, tomorrow = now.AddDays(1);
            ImageTable table = new ImageTable(now), next = new ImageTable(tomorrow);

            Assert.Equal(State.DateData, search.GetDays(_site, now, ref table));
            Assert.True(table.Days[now.Day - 1]);
            Assert.Equal(State.HourData, search.GetHours(_site, now, ref table));
            Assert.True(table.GetHours(now)[now.Hour, 0]);
            Assert.False(table.GetHours(now)[now.Hour, 4]); // a camera the recorder lacks: byte 0
            Assert.Equal(State.MinuteData, search.GetMinutes(_site, now, 3, ref table));
            Assert.True(table.GetMinutes(now, 3)[now.Minute]);
            Assert.Equal(State.HourData, search.GetHours(_site, tomorrow, ref next));
            Assert.DoesNotContain(true, next.GetHours(tomorrow).Cast<bool>());
        }

        [Fact]
        public void Playback_ForwardStopResumeSingleReverse()
        {
            Frames frames;
            SearchManager search = Search(out frames);
            DateTime start = _yesterday.AddHours(10);
            ImageTable table = new ImageTable(start);
            search.GetDays(_site, start, ref table);

            Assert.True(search.Play(_site, start, 2, Dir.Forward, table));
            Frames got = Take(frames, 3);
            Stop(search);
            Assert.Equal(new[] { start, start.AddSeconds(1), start.AddSeconds(2) }, got.Take(3).Select(f => f.ReceiveTime));
            Assert.Equal(2, got[0].Camera);
            DateTime last = Take(frames, 0).Concat(got).Max(f => f.ReceiveTime);
            Thread.Sleep(150);
            Assert.Empty(Take(frames, 0));

            Assert.True(search.Play(_site, Dir.Forward, table));
            got = Take(frames, 1);
            Stop(search);
            Assert.InRange(got[0].ReceiveTime, last.AddSeconds(1), last.AddSeconds(2));
            Take(frames, 0);

            Assert.True(search.Play(_site, Dir.SingleForward, table));
            Thread.Sleep(200);
            Assert.Single(Take(frames, 0));

            Assert.True(search.Play(_site, Dir.Reverse, table));
            got = Take(frames, 2);
            Stop(search);
            Assert.Equal(-1, (got[1].ReceiveTime - got[0].ReceiveTime).TotalSeconds);
        }

        [Fact]
        public void Live_ConnectFramesCamerasDisconnect()
        {
            ManualResetEventSlim frame = new ManualResetEventSlim(), gone = new ManualResetEventSlim();
            _divis.GeneralEventCallback += (s, e) => { if (e.ImageData.ConnectionState == State.ImageFrameReceived) frame.Set(); };
            _divis.ChannelDisconnected += (s, e) => gone.Set();
            _divis.DisconnectWaitSeconds = 1;

            Assert.True(_divis.SetChannelInformation(0, _site, 1));
            Assert.Equal(State.LoginSuccess, _divis.ConnectChannel(_site, 0, "admin", "pw"));
            Assert.True(frame.Wait(2000));
            Api.DivisImageData image;
            Assert.True(_divis.GetLiveImageFromStack(1, out image)); // camera 1's newest
            Assert.Equal(State.ImageFrameReceived, image.ConnectionState);
            Assert.Equal(Enumerable.Range(4, 28), _divis.GetInactiveCameras(_site).Distinct().OrderBy(c => c));
            Assert.Equal(new[] { 0, 1, 2, 3 }, _divis.GetCameraNames(_site).Keys.OrderBy(c => c));

            List<int> channels;
            Assert.True(_divis.ChannelsStillConnected(out channels));
            _divis.DisconnectChannel(0);
            Assert.True(gone.Wait(3000));
            Assert.False(_divis.ChannelsStillConnected(out channels));
        }

        [Fact]
        public void CameraControls_ColoursPtzAuthorityShutdown()
        {
            _divis.SetChannelInformation(2, _site, 3);
            Assert.Equal(State.LoginSuccess, _divis.ConnectChannel(_site, 2, "admin", "pw"));

            Api.ImageProperties colours = new Api.ImageProperties { Brightness = 10, Contrast = 200, Hue = 255 };
            Assert.True(_divis.SetImageProperties(2, colours));
            Assert.False(_divis.SetImageProperties(2, new Api.ImageProperties { Hue = 256 }));
            Assert.True(_divis.GetImageProperties(2, out colours));
            Assert.Equal(new[] { 10, 200, 0, 255 }, new[] { colours.Brightness, colours.Contrast, colours.Saturation, colours.Hue });

            Assert.True(_divis.SendPTZCommand(2, Api.PTZCommand.ZoomIn, true));
            Assert.True(_divis.IsUserAuthorized(_site, Api.AuthorizationRequest.PTZControl));
            Assert.Equal(State.LoginSuccess, _divis.GetChannelConnectionState(2));
            Assert.True(_divis.ShutdownCommand(_site, Api.ShutdownCommands.Restart));
        }

        [Fact]
        public void FramePicture_RightWayUpDatedAndJpeg()
        {
            const int line = 66; // the stand-in draws a white line across this row from the top
            Frames frames;
            Search(out frames).Play(_site, _yesterday.AddHours(12), 3, Dir.SingleForward, null);
            Api.DivisImageData frame = Take(frames, 1)[0];

            Bitmap picture = frame.GetBitmap();
            Assert.Equal(new Size(352, 240), picture.Size);
            Assert.Equal(Color.White.ToArgb(), picture.GetPixel(5, line).ToArgb());
            Assert.NotEqual(Color.White.ToArgb(), picture.GetPixel(5, 239 - line).ToArgb());
            Bitmap dated = frame.DateImage(picture, 30, Color.Black);
            Assert.Equal(Color.White.ToArgb(), dated.GetPixel(5, 30 + line).ToArgb());
            using (Bitmap jpeg = new Bitmap(new MemoryStream(frame.BitmapToJpegToBuffer(dated))))
            {
                Assert.Equal(new Size(352, 270), jpeg.Size);
            }
        }
        #endregion

        #region The rules
        [Fact]
        public void NextImage_WithOneRetry_GivesUpAfterTwoUnansweredRequests()
        {
            Frames frames;
            Search(out frames);
            DateTime start = _yesterday.AddHours(8);
            _divis.SetSearchStartingSecond(_site, start, 0);
            _divis.SearchGetNextImageRetries = 1; // used from the next reset, after this first frame
            Api.DivisImageData image;
            Assert.Equal(State.ImageFrameReceived, _divis.GetNextPresetImage(_site, 3, 0, out image));

            new Api().Initialize(); // the stand-in's callbacks now go to another instance
            Assert.Equal(State.Timeout, _divis.GetNextPresetImage(_site, 3, 0, out image));
            Assert.Null(image);

            _divis.Initialize(); // callbacks back: each unanswered request still moved one second
            Assert.Equal(State.ImageFrameReceived, _divis.GetNextPresetImage(_site, 3, 0, out image));
            Assert.Equal(start.AddSeconds(3), image.ReceiveTime);
        }

        [Fact]
        public void FailedLogins_MapToLoginFailureAndNoAuthority()
        {
            Assert.Equal(State.LoginFailure, _divis.ConnectSearch(_site, "admin", ""));
            ImageTable table = new ImageTable(DateTime.Now);
            Assert.Equal(State.LoginFailure, new SearchManager(_divis).GetDays(_site, DateTime.Now, ref table));
            Assert.Empty(table.Days);

            _divis.SetChannelInformation(1, _site, 0);
            Assert.Equal(State.LoginFailure, _divis.ConnectChannel(_site, 1, "", "pw"));
            Assert.Equal(State.LoginFailure, _divis.GetChannelConnectionState(1));
            Assert.False(_divis.IsUserAuthorized(_site, Api.AuthorizationRequest.Search)); // native -1
        }

        [Fact]
        public void SetSpeed_AboveThirty_StepsThirtySeconds()
        {
            Frames frames;
            SearchManager search = Search(out frames);
            search.SetSpeed(45);
            search.Play(_site, _yesterday, 0, Dir.Forward, null);
            Frames got = Take(frames, 2);
            Stop(search);
            Assert.Equal(30, (got[1].ReceiveTime - got[0].ReceiveTime).TotalSeconds);
        }

        [Fact]
        public void ImageTable_OldestTime_NarrowsByHoursAndMinutes()
        {
            ImageTable table = new ImageTable(new DateTime(2024, 2, 10));
            Func<DateTime, int, bool> on_or_after = table.IsOnOrAfterOldestTimeWithRecording;
            Assert.False(on_or_after(new DateTime(2024, 2, 20), 1)); // nothing known yet

            bool[] days = new bool[29], minutes = new bool[60];
            bool[,] hours = new bool[24, 32];
            days[2] = days[3] = hours[5, 1] = hours[6, 1] = minutes[20] = true;
            table.Add(days);
            table.Add(new DateTime(2024, 2, 3), hours);
            table.Add(new DateTime(2024, 2, 3, 5, 0, 0), 1, minutes);

            Assert.False(on_or_after(new DateTime(2024, 2, 3, 5, 19, 59), 1));
            Assert.True(on_or_after(new DateTime(2024, 2, 3, 5, 20, 0), 1));
            // Camera 0 has no hour on the 3rd, so its oldest is the start of the 4th (hours unknown).
            Assert.False(on_or_after(new DateTime(2024, 2, 3, 23, 59, 59), 0));
            Assert.True(on_or_after(new DateTime(2024, 2, 4), 0));
        }

        [Fact]
        public void Replies_BeforeTheRequestReturns_AreKept()
        {
            StandInLateReturns(100); // each reply comes before its request returns
            Assert.Equal(State.LoginSuccess, _divis.ConnectSearch(_site, "admin", "pw"));
            _divis.SetSearchStartingSecond(_site, _yesterday, 0);
            Api.DivisImageData image;
            Assert.Equal(State.ImageFrameReceived, _divis.GetNextPresetImage(_site, 3, 0, out image));
            Assert.Equal(_yesterday, image.ReceiveTime);
        }

        [Fact]
        public void Reverse_FromAStartingSecond_EndsPastTheOldestRecordingOnce()
        {
            Frames frames;
            SearchManager search = Search(out frames);
            int ends = 0;
            search.ImageDataReceived += (s, e) => { if (e.EndSearchTimeReached) ends++; };
            ImageTable table = new ImageTable(_yesterday);
            bool[] days = new bool[31];
            days[_yesterday.Day - 1] = true; // the oldest recording: yesterday's start
            table.Add(days);

            Assert.True(search.Play(_site, _yesterday.AddSeconds(1), 1, Dir.Reverse, table));
            Thread.Sleep(300);
            Assert.Equal(1, ends);
            DateTime[] played = { _yesterday.AddSeconds(1), _yesterday, _yesterday.AddSeconds(-1) };
            Assert.Equal(played, Take(frames, 0).Where(f => f != null).Select(f => f.ReceiveTime));

            Assert.True(search.Play(_site, _yesterday.AddMinutes(1), 1, Dir.Reverse, table));
            Assert.Equal(_yesterday.AddMinutes(1), Take(frames, 1)[0]?.ReceiveTime);
            Stop(search);
        }

        [Fact]
        public void DisconnectAll_RightAfterAConnect_StillDisconnectsIt()
        {
            ManualResetEventSlim gone = new ManualResetEventSlim();
            _divis.ChannelDisconnected += (s, e) => { if (e.Channel == 0) gone.Set(); };
            _divis.DisconnectWaitSeconds = 1;
            Thread.Sleep(500); // half-way to the next tick, which ends the channels never connected
            _divis.SetChannelInformation(0, _site, 1);
            Assert.Equal(State.LoginSuccess, _divis.ConnectChannel(_site, 0, "admin", "pw"));
            _divis.DisconnectAll();
            Assert.True(gone.Wait(3000));
        }
        #endregion
    }
}
