using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using Microsoft.Win32;
using Nini.Config;
using SafeGuard.Utilities;
using SafeGuard.Utilities.Logging;
using SafeGuard.WCF.Utilities;
using VideoClipBuilder.Common;
using VideoClipBuilder.Common.ServiceContract;
using VideoClipBuilder.Common.UserInformation;
using VideoClipServer;
using Xunit;

namespace VideoClip.Tests
{
    /// <summary>
    /// A ClipStatus client's requests to a ServerEngine on a copy of the DVR stand-in's files, the
    /// application data folder (logs, storage) moved there; the registry users are put back.
    /// </summary>
    [Collection("DVR settings files")]
    public class ServerRequestsTests : IDisposable
    {
        #region Private fields
        private const string USERS_KEY = DVRFiles.USERS_KEY;
        private readonly DVRFiles _files = new DVRFiles();
        private readonly string _root;
        private readonly string _old_config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private readonly ServerEngine _engine = new ServerEngine();
        private readonly ChannelFactory<IClipStatus> _factory;
        private readonly IClipStatus _client;
        #endregion

        public ServerRequestsTests()
        {
            _root = _files.Root;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_root, "config"));
            Registry.LocalMachine.DeleteSubKeyTree(USERS_KEY, false);
            Registry.CurrentUser.DeleteSubKeyTree(USERS_KEY, false);

            _engine.Port = ServerWindowTests._FreePort();
            Assert.True(_engine.Start());
            _factory = ServiceConnection.CreateFactory<IClipStatus>("127.0.0.1", _engine.Port, "ClipStatus");
            _client = _factory.CreateChannel();
        }

        public void Dispose()
        {
            _factory.Abort();
            _engine.Stop();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _old_config);
            _files.Dispose();
        }

        #region Tests
        [Fact]
        public void CameraSettings_AreReadBackPerCamera_AndKeptInTheFile()
        {
            Assert.True(_client.SetCameraName(1, "Yard") && _client.SetCameraEnabledStatus(new[] { false, true })
                && _client.SetCameraOutputStatus(new[] { false, true }, "network") && _client.SetVideoLossAlertStatus(new[] { true, false })
                && _client.SetCameraFrameRate(new[] { 12, 0 }) && _client.SetCameraResolution(new[] { 1, 0 }));
            Assert.Equal(new object[] { 8, "Yard", false, false, true, false, 12, 0 }, new object[] { _client.GetMaximumSupportedCameras(),
                _client.GetCameraNames()[1], _client.GetCameraEnabledStatus()[0], _client.GetCameraOutputStatus("network")[0],
                _client.GetCameraOutputStatus("main")[0], _client.GetVideoLossAlertStatus()[1], _client.GetCameraFrameRate()[0], _client.GetCameraFrameRate()[1] });
            Assert.Equal(new[] { 1, 0, 0, 0, 1, 0, 0, 0 }, _client.GetCameraResolution());
            Assert.Equal(new[] { "0", "120", "4" }, new[] { _Stored(1, "USE"), _Stored(1, "EventSaveFrame"), _Stored(1, "Image_Resolution") });

            PTZCameraTypeParameters type, ptz;
            Assert.Equal(new[] { "PELCO-D", "PELCO-P" }, _client.GetSupportedPTZCameraTypes());
            Assert.True(_client.GetPTZTypeInformation(1, out type));
            type.PTZid = 2;
            type.PanTiltSpeeds = 32;
            Assert.True(_client.SetCameraPTZInformation(0, type));
            Assert.True(_client.GetCameraPTZInformation(0, out ptz));
            Assert.Equal(new object[] { 2, "PELCO-P", 2, 32, "1" }, new object[] { ptz.Index, ptz.Name, ptz.PTZid, ptz.PanTiltSpeeds, _Stored(1, "PT_ID") });
        }

        [Fact]
        public void Users_AreAuthorisedByTheirRights_AndTheDefaultUserIsKept()
        {
            int index;
            UserInfo found;
            Assert.True(_client.UserManagementAdd(_User("dave", "pw0", "0000100", false)));
            Assert.True(_client.UserManagementDelete("dave")); // the last user, with no default one
            Assert.Empty(_client.UserManagementGetUsers());
            Assert.True(_client.UserManagementAdd(_User("alice", "pw1", "0000100", true)));
            Assert.True(_client.UserManagementAdd(_User("bob", "pw2", "0001000", false)));
            Assert.False(_client.UserManagementAdd(_User("carol", string.Empty, "0001000", false)));
            Assert.True(_client.UserManagementExists("Bob", out index, out found));
            Assert.Equal(new object[] { 1, "pw2", true, false, false, false, true }, new object[] { index, found.Password,
                _client.UserManagemenIsAuthorizedForSettings("alice", "pw1"), _client.UserManagemenIsAuthorizedForPTZ("alice", "pw1"),
                _client.UserManagemenIsAuthorizedForSettings("alice", "pw2"), _client.UserManagemenIsAuthorizedForSettings("bob", "pw2"),
                _client.UserManagemenIsAuthorizedForSearch("bob", "pw2") });

            Assert.True(_client.UserManagementUpdate(index, _User("bob", "pw4", "0011000" + "11", false)));
            Assert.True(_client.UserManagemenIsAuthorizedForPTZ("bob", "pw4"));
            UserAuthority ptz = new UserAuthority { PTZControl = true };
            Assert.True(new UserManager().IsAuthorized("bob", "pw4", ptz, new[] { false, true })); // bob also has camera 0
            Assert.False(new UserManager().IsAuthorized("bob", "pw4", ptz, new[] { false, true, true }));
            string stored = (string)Registry.LocalMachine.OpenSubKey(USERS_KEY).GetValue("1");
            Assert.True(stored.StartsWith("bob,") && !stored.Contains("pw4"));
            Assert.False(_client.UserManagementDelete("alice"));
            Assert.True(_client.UserManagementDelete("bob"));
            Assert.Equal(new[] { "alice" }, _client.UserManagementGetUsers().Select(u => u.Name));
        }

        [Fact]
        public void TimeVersionAndInformation_AreThisMachines_AndShutdownIsPassedOn()
        {
            int[] t = _client.GetDVRTimeEx();
            DateTime time = new DateTime(t[0], t[1], t[2], t[3], t[4], t[5]);
            Assert.InRange(time, DateTime.Now.AddSeconds(-30), DateTime.Now);
            Assert.InRange(_client.GetDVRTime(), time, DateTime.Now);
            Version version = typeof(ServerEngine).Assembly.GetName().Version;
            Assert.Equal(new[] { version.Major, version.Minor, -1 }, new[] { _client.GetServerVersion(), _client.GetServerVersionMinor(), _client.GetVNCPort() });
            Assert.Contains("Processors : " + Environment.ProcessorCount, (string)new Binary.Serialize().FromArray(_client.GetSystemInformation()));
            bool asked = false;
            _engine.ServerShutdownRequest += (s, e) => asked = true;
            Assert.True(_client.ShutDownServer() && asked);
        }

        [Fact]
        public void DebugLogs_AreCopiedToTheDocumentsFolder_AndDeletedWithTheirCopies()
        {
            _client.ToggleServerDebugStatus();
            Assert.True(_client.GetServerDebugStatus());
            string name = Path.GetFileName(Directory.GetFiles(DebugLogging.LogFolder).Single());
            string copy = Path.Combine(VideoClipServer.OperatingSystem.GetMyDocumentsFolder(), name);
            byte[] kept = File.Exists(copy) ? File.ReadAllBytes(copy) : null;
            try
            {
                Assert.True(_client.CopyDebugLogs());
                Assert.True(_client.GetFiles().Contains(name) && _client.ReadFileFirst(name, string.Empty).Success);
                _client.ToggleServerDebugStatus();
                Assert.True(!_client.GetServerDebugStatus() && _client.DeleteDebugLogs());
                Assert.DoesNotContain(name, _client.GetFiles());
                Assert.Empty(Directory.GetFiles(DebugLogging.LogFolder));
            }
            finally
            {
                File.Delete(copy);
                if (kept != null)
                {
                    File.WriteAllBytes(copy, kept);
                }
            }
        }

        [Fact]
        public void RecordingChecks_ListTheEnabledCamerasTheStandInLacks()
        {
            // The stand-in records cameras 0-3; the file enables 0-5. Every check uses one site.
            Assert.True(_client.UserManagementAdd(_User("admin", "pw", "1", true)));
            Assert.Equal(new[] { 4, 5 }, _client.CamerasWithVideoLossEx(2));
            _client.SetCameraEnabledStatus(new[] { true, true, true, true, false, true, true });
            Assert.Equal(new[] { 5, 6 }, _client.CamerasWithVideoLossEx(2));
            Assert.True(Enumerable.Range(0, 10).All(i => _client.RecordingExistsFromOffset(2)));
        }

        [Fact]
        public void RecordingChecks_AreFalse_WithoutADefaultUser_ALogin_OrImagesInTheSpan()
        {
            Assert.False(_client.RecordingExistsFromOffset(2));
            Assert.True(_client.UserManagementAdd(_User(string.Empty, "pw", "1", true)));
            Assert.False(_client.RecordingExistsFromOffset(2));
            Assert.Empty(_client.CamerasWithVideoLossEx(2));
            Assert.True(_client.UserManagementUpdate(0, _User("admin", "pw", "1", true)));
            Assert.False(_client.RecordingExistsFromOffset(-2));
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, _client.CamerasWithVideoLossEx(-2));
        }

        [Fact]
        public void FilesToRun_AreStarted_AndTheDVRRestarted_OrTheReasonGiven()
        {
            string folder = new ConfigurationStorage { ApplicationName = "Video Clip Server" }.StorageFolder;
            Directory.CreateDirectory(folder);
            _Script(Path.Combine(folder, "run.sh"), "echo > \"" + _root + "/ran\"");
            Assert.Equal(string.Empty, _client.ExecuteFile("%appdata%/run.sh"));
            Assert.True(_WaitFor(() => File.Exists(Path.Combine(_root, "ran"))));
            Assert.Contains("not found", _client.ExecuteFile("%appdata%/missing.sh"));

            // A DVR stand-in under a name of its own (a copy of sleep), so no other DVRMain is ended.
            string name = "dvrt" + Guid.NewGuid().ToString("N").Substring(0, 8), program = Path.Combine(_root, name);
            File.Copy("/bin/sleep", program);
            string script = _Script(Path.Combine(_root, "DVR SYSTEM", name), "exec \"" + program + "\" infinity", program);
            SettingsBase settings = (SettingsBase)typeof(ServerEngine).Assembly.GetType("VideoClipServer.Properties.Settings")
                .GetProperty("Default").GetValue(null, null);
            object executable = settings["DVRMainExecutable"];
            settings["DVRMainExecutable"] = "DVR SYSTEM/" + name;
            string reason = null;
            ((ClipStatus)typeof(ServerEngine).GetField("_clip_status", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_engine))
                .RestartDVRMainRequest += (s, e) => reason = e.ErrorMessage;
            Func<int[]> running = () => Process.GetProcessesByName(name).Select(p => p.Id).ToArray();
            try
            {
                Assert.True(_client.RestartDVRMain() && _WaitFor(() => running().Length == 1));
                int first = running()[0];
                Assert.True(_client.RestartDVRMain() && _WaitFor(() => running().Length == 1 && running()[0] != first));
                int[] second = running();
                File.Delete(script);
                Assert.False(_client.RestartDVRMain());
                Assert.Contains("not found", reason);
                Assert.Equal(second, running());
            }
            finally
            {
                settings["DVRMainExecutable"] = executable;
                Array.ForEach(Process.GetProcessesByName(name), p => p.Kill());
            }
        }
        #endregion

        #region Private methods
        private static UserInfo _User(string name, string password, string profile, bool default_user)
        {
            return new UserInfo { Name = name, Password = password, ProfileString = profile, DefaultUser = default_user };
        }

        private string _Stored(int camera, string key)
        {
            return new IniConfigSource(Path.Combine(_root, "Windows", "AngelCam.dat")).Configs["Camera" + camera].Get(key, null);
        }

        /// <summary>Writes a shell script; makes it and the others executable.</summary>
        private static string _Script(string path, string command, params string[] others)
        {
            File.WriteAllText(path, "#!/bin/sh\n" + command + "\n");
            Process.Start("chmod", "+x" + string.Concat(others.Concat(new[] { path }).Select(f => " \"" + f + "\""))).WaitForExit();
            return path;
        }

        private static bool _WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            return condition();
        }
        #endregion
    }
}
