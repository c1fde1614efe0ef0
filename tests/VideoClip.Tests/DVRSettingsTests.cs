using System;
using System.IO;
using System.IO.Ports;
using System.Linq;

using Nini.Config;
using VideoClipBuilder.Common;
using VideoClipServer;
using Xunit;

namespace VideoClip.Tests
{
    /// <summary>
    /// The rules the server's DVR settings rest on, through DVRMainUtilities on a temporary copy
    /// of the DVR stand-in's files (stubs/DVR: Windows/AngelCam.dat and DVR SYSTEM/PT/*.ini).
    /// </summary>
    [Collection("DVR settings files")]
    public class DVRSettingsTests : IDisposable
    {
        #region Private fields
        private readonly DVRFiles _files = new DVRFiles();
        private readonly string _root;
        private readonly DVRMainUtilities _dvr;
        #endregion

        public DVRSettingsTests()
        {
            _root = _files.Root;
            _dvr = new DVRMainUtilities();
        }

        public void Dispose()
        {
            _files.Dispose();
        }

        #region Tests
        [Fact]
        public void CameraSettings_RoundTrip_AndTheRestOfTheFileIsKept()
        {
            string[] before = _Lines(_AngelCam);
            string schedule = string.Join(",", Enumerable.Range(0, 24).Select(h => (h % 4).ToString()));

            _dvr.SetCameraName(0, "Front Door, North");
            _dvr.SetCameraStatus(6, true);
            _dvr.SetCameraOutputStatus(0, false, "network");
            _dvr.SetVideoLossAlertStatus(1, false);
            _dvr.SetRecordingSchedule(0, "Monday", schedule);

            Assert.Equal("Front Door, North", _dvr.GetCameraNames()[0]);
            Assert.Equal(new[] { true, true, true, true, true, true, true, false }, _dvr.GetCameraStatus().Take(8));
            Assert.False(_dvr.GetCameraOutputStatus(0, "network"));
            Assert.Equal("1", _Stored("StoreImageOnlyNetwork")); // hidden is stored as 1
            Assert.False(_dvr.GetVideoLossAlertStatus(1));
            Assert.Equal("0", _Stored("UsePCSpeaker", "EVENT_LOSS2")); // kept in step with Loss_Event
            Assert.Equal(schedule, _dvr.GetRecordingSchedule(0, "monday"));

            // Putting the values back gives the DVR's file line for line, comments included.
            _dvr.SetCameraName(0, "Front Door");
            _dvr.SetCameraStatus(6, false);
            _dvr.SetCameraOutputStatus(0, true, "network");
            _dvr.SetVideoLossAlertStatus(1, true);
            _dvr.SetRecordingSchedule(0, "Monday", string.Join(",", Enumerable.Repeat("3", 24)));
            Assert.Equal(before, _Lines(_AngelCam));
        }

        [Fact]
        public void FrameRate_IsStoredAsTenTimesTheRate_AndZeroTurnsManualControlOff()
        {
            _dvr.SetCameraFrameRate(0, 12);
            Assert.Equal("1", _Stored("SaveSpeedCtrl"));
            Assert.Equal("120", _Stored("EventSaveFrame"));
            Assert.Equal(12, _dvr.GetCameraFrameRate(0));

            _dvr.SetCameraFrameRate(0, 0);
            Assert.Equal("0", _Stored("SaveSpeedCtrl"));
            Assert.Equal("120", _Stored("EventSaveFrame"));
            Assert.Equal(0, _dvr.GetCameraFrameRate(0));

            _dvr.SetCameraFrameRate(0, 45); // above 30 is the DVR's "99"
            Assert.Equal("990", _Stored("EventSaveFrame"));
            Assert.Equal(99, _dvr.GetCameraFrameRate(0));
        }

        [Fact]
        public void Resolution_HalfIsStored4OnSoftwareCards2OnH264Cards_FullIs0()
        {
            _dvr.SetCameraResolution(0, 1);
            Assert.Equal("4", _Stored("Image_Resolution"));
            Assert.Equal(1, _dvr.GetCameraResolution(0));
            _dvr.SetCameraResolution(0, 0);
            Assert.Equal("0", _Stored("Image_Resolution"));
            Assert.Equal(0, _dvr.GetCameraResolution(0));

            IniConfigSource source = new IniConfigSource(_AngelCam);
            source.Configs["System"].Set("h264_compress", 1);
            source.Save();

            _dvr.SetCameraResolution(0, 1);
            Assert.Equal("2", _Stored("Image_Resolution"));
            Assert.Equal(1, _dvr.GetCameraResolution(0));
            Assert.Equal(0, _dvr.GetCameraResolution(4)); // camera 5's software "4" is not half here
        }

        [Fact]
        public void PTZTypeFiles_AreReadThroughTheirSlashComments_AndWrittenBackWithThem()
        {
            Assert.Equal(new[] { "PELCO-D", "PELCO-P" }, _dvr.GetSupportedPTZTypes());
            PTZCameraTypeParameters type = _dvr.GetPTZTypeInformation(1); // pantype2.ini, "KEY = VALUE"
            Assert.Equal(new object[] { 2, "PELCO-P", 4800, 64, 20, 3, 1, 32, 8 },
                new object[] { type.Index, type.Name, type.BaudRate, type.PanTiltSpeeds, type.DefaultPanTiltSpeed,
                    type.FocusZoomSpeeds, type.DefaultFocusZoomSpeed, type.AutoPanSpeeds, type.DefaultAutoPanSpeed });

            // Camera 3 uses type 1 (PT_ID 0) as PTZ id 1 (PT_NO 0) on port 1 (PT_PORT 0).
            PTZCameraTypeParameters ptz = _dvr.GetCameraPTZParameters(2);
            Assert.Equal(new object[] { 1, 1, 1, 2400, 64, 32 },
                new object[] { ptz.Index, ptz.PTZid, ptz.CommPort, ptz.BaudRate, ptz.PanTiltSpeeds, ptz.DefaultPanTiltSpeed });

            ptz.PTZid = 3;
            ptz.CommPort = 2;
            ptz.Parity = Parity.Even;
            ptz.PanTiltSpeeds = 16;
            ptz.DefaultPanTiltSpeed = 8;
            Assert.True(_dvr.SetCameraPTZParameters(0, ptz));

            PTZCameraTypeParameters back = _dvr.GetCameraPTZParameters(0);
            Assert.Equal(new object[] { 1, 3, 2, Parity.Even, 16, 8 },
                new object[] { back.Index, back.PTZid, back.CommPort, back.Parity, back.PanTiltSpeeds, back.DefaultPanTiltSpeed });
            Assert.Equal(new[] { "2", "1", "0", "e" },
                new[] { "PT_NO", "PT_PORT", "PT_ID", "PT_PARITY" }.Select(key => _Stored(key)));

            string pt = Path.Combine(_root, "DVR SYSTEM", "PT");
            string[] lines = File.ReadAllLines(Path.Combine(pt, "pantype1.ini"));
            Assert.Contains("PTSPEED=16, 8", lines);
            Assert.Equal(6, lines.Count(l => l.StartsWith("//"))); // the last one ends the file
            Assert.DoesNotContain(lines, l => l.TrimStart().StartsWith(";"));
            Assert.Equal(3, Directory.GetFiles(pt).Length); // the temporary copies are gone

            ptz.Index = 7; // no pantype7.ini: the camera section is saved, the speeds are not
            Assert.False(_dvr.SetCameraPTZParameters(0, ptz));

            Assert.True(_dvr.DisableCameraPTZParameters(0));
            Assert.Null(_dvr.GetCameraPTZParameters(0));
        }
        #endregion

        #region Private methods
        private string _AngelCam
        {
            get { return Path.Combine(_root, "Windows", "AngelCam.dat"); }
        }

        private string _Stored(string key, string section = "Camera1")
        {
            return new IniConfigSource(_AngelCam).Configs[section].Get(key, null);
        }

        private static string[] _Lines(string path)
        {
            return File.ReadAllLines(path).Where(l => l.Trim().Length > 0).ToArray();
        }
        #endregion
    }
}
