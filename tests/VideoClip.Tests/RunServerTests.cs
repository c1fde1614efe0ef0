using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using SafeGuard.Utilities;
using SafeGuard.WCF.Utilities;
using VideoClipBuilder.Common.ServiceContract;
using VideoClipBuilder.Common.UserInformation;
using Xunit;

namespace VideoClip.Tests
{
    /// <summary>
    /// VideoClipServer started as its user starts it, by stubs/run-server.sh, on a new working
    /// folder, its storage (the port) in a folder of the test's; DVRMain stand-ins it started are
    /// ended.
    /// </summary>
    [Collection("DVR settings files")]
    public class RunServerTests : IDisposable
    {
        #region Private fields
        private readonly string _root = Path.Combine(Path.GetTempPath(), "run-server-" + Guid.NewGuid().ToString("N"));
        private readonly int[] _old_dvrmain = Process.GetProcessesByName("DVRMain").Select(p => p.Id).ToArray();
        private Process _server;
        #endregion

        public void Dispose()
        {
            if (_server != null && !_server.WaitForExit(10000))
            {
                _server.Kill();
            }
            Array.ForEach(Process.GetProcessesByName("DVRMain").Where(p => !_old_dvrmain.Contains(p.Id)).ToArray(), p => p.Kill());
            Directory.Delete(_root, true);
        }

        #region Tests
        [Fact]
        public void StandInRegistry_GivesTheDefaultUserAndVNCPort_AndKeepsAddedUsersAcrossStarts()
        {
            int port = ServerWindowTests._FreePort();
            string old_config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_root, "config"));
            new ConfigurationStorage { ApplicationName = "Video Clip Server", AutoSave = true }.Set("port", port);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", old_config);

            IClipStatus client = _Start(port);
            Assert.True(client.RecordingExistsFromOffset(2));
            Assert.Equal(new[] { 4, 5 }, client.CamerasWithVideoLossEx(2));
            Assert.Equal(5901, client.GetVNCPort());
            Assert.True(client.UserManagementAdd(new UserInfo { Name = "clerk", Password = "clerk1", ProfileString = "0001" }));
            Assert.True(client.ShutDownServer() && _server.WaitForExit(10000));

            client = _Start(port);
            Assert.Equal(new[] { "admin/True", "clerk/False" }, client.UserManagementGetUsers().Select(u => u.Name + "/" + u.DefaultUser));
            Assert.True(client.ShutDownServer());
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Runs stubs/run-server.sh on the test's working folder and waits until the port answers.
        /// </summary>
        private IClipStatus _Start(int port)
        {
            DirectoryInfo top = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(top.FullName, "stubs", "run-server.sh")))
            {
                top = top.Parent;
            }
            ProcessStartInfo start = new ProcessStartInfo("bash", "\"" + Path.Combine(top.FullName, "stubs", "run-server.sh") + "\" \"" + Path.Combine(_root, "dvr") + "\"");
            start.UseShellExecute = false;
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(_root, "config");
            _server = Process.Start(start);

            IClipStatus client = ServiceConnection.CreateFactory<IClipStatus>("127.0.0.1", port, "ClipStatus").CreateChannel();
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    client.Ping();
                    break;
                }
                catch (Exception)
                {
                    ((ICommunicationObject)client).Abort();
                    client = ServiceConnection.CreateFactory<IClipStatus>("127.0.0.1", port, "ClipStatus").CreateChannel();
                    Thread.Sleep(200);
                }
            }
            return client;
        }
        #endregion
    }
}
