using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using SafeGuard.Utilities;
using SafeGuard.WCF.Utilities;
using VideoClipBuilder.Common.ServiceContract;
using VideoClipBuilder.Common.UserInformation;
using VideoClipServer;
using Xunit;

namespace VideoClip.Tests
{
    /// <summary>
    /// The VideoClipServer as the program joins it: Form1 with its ServerEngine on its own UI
    /// thread, driven by its buttons and by ClipStatus clients, on a temporary copy of the DVR
    /// stand-in's files and an empty storage; the storage file and the registry users are put back.
    /// </summary>
    [Collection("DVR settings files")]
    public class ServerWindowTests : IDisposable
    {
        #region Private fields
        private const string USERS_KEY = DVRFiles.USERS_KEY;
        private const BindingFlags HIDDEN = BindingFlags.Instance | BindingFlags.NonPublic;
        private readonly DVRFiles _files;
        private readonly string _storage_file;
        private readonly byte[] _old_storage;
        private Form1 _form;
        private Thread _ui;
        #endregion

        public ServerWindowTests()
        {
            _storage_file = Path.Combine(_Storage().StorageFolder, "storage.dat");
            _old_storage = File.Exists(_storage_file) ? File.ReadAllBytes(_storage_file) : null;
            File.Delete(_storage_file); // every test starts from an empty storage

            _files = new DVRFiles();
        }

        public void Dispose()
        {
            if (_ui != null && _ui.IsAlive)
            {
                _form.BeginInvoke(new Action(() => typeof(Form1).GetMethod("_DoServerShutdown", HIDDEN).Invoke(_form, new object[] { null })));
                for (int i = 0; i < 20 && !_ui.Join(500); i++)
                {
                    try
                    {
                        _Answer(DialogResult.Yes, 1); // a question a failed test left open
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            File.Delete(_storage_file);
            if (_old_storage != null)
            {
                File.WriteAllBytes(_storage_file, _old_storage);
            }
            _files.Dispose();
        }

        #region Tests
        [Fact]
        public void Shown_ServesOnTheStoredPort_StopStartMovesToATypedPort_NonNumberKeepsIt()
        {
            int first = _FreePort();
            _Open(first);
            Assert.True(_Answers(first));

            int second = _FreePort();
            _Click("buttonStartStopServer");
            _OnUi(() => _Control("textBoxPort").Text = second.ToString());
            _Click("buttonStartStopServer");
            Assert.False(_Answers(first));
            Assert.True(_Answers(second));
            Assert.Equal(second, _Storage().Get("port"));

            _Click("buttonStartStopServer");
            _OnUi(() => _Control("textBoxPort").Text = "port");
            _Click("buttonStartStopServer");
            Assert.True(_Answers(second));
            Assert.Equal(second, _Storage().Get("port"));
            Assert.Equal(second.ToString(), _OnUi(() => _Control("textBoxPort").Text));
        }

        [Fact]
        public void Restore_PutsBackTheBackedUpUsersAndCameraSettings()
        {
            Registry.LocalMachine.DeleteSubKeyTree(USERS_KEY, false);
            UserManager users = new UserManager(UserMainKey.LocalMachine);
            users.Add(new UserInfo { Name = "admin", Password = "first1", ProfileString = new string('1', 39), DefaultUser = true });
            users.Add(new UserInfo { Name = "clerk", Password = "clerk1", ProfileString = "0001" });
            _Open(_FreePort());
            _Click("buttonSettings", true);
            Assert.Equal("Backup Complete.", _Answer(DialogResult.OK));

            // Camera 5 (index 4) is backed up at half resolution with manual frame rate off.
            DVRMainUtilities dvr = new DVRMainUtilities();
            dvr.SetCameraName(0, "Changed");
            dvr.SetCameraResolution(4, 0);
            dvr.SetCameraFrameRate(4, 12);
            users = new UserManager(UserMainKey.LocalMachine);
            users.Update(0, new UserInfo { Name = "admin", Password = "second2", ProfileString = "1", DefaultUser = true });
            users.Delete("clerk");
            users.Add(new UserInfo { Name = "visitor", Password = "visit1" });

            _Click("buttonRestore", true);
            Assert.Equal("Restore Complete.", _Answer(DialogResult.OK));
            Assert.Equal("Front Door", dvr.GetCameraNames()[0]);
            Assert.Equal(1, dvr.GetCameraResolution(4));
            Assert.Equal(0, dvr.GetCameraFrameRate(4));
            Assert.Equal(new[] { "admin/first1/True", "clerk/clerk1/False" }, new UserManager().GetUsers().Cast<UserInfo>()
                .Select(u => u.Name + "/" + u.Password + "/" + u.DefaultUser).OrderBy(s => s));
        }

        [Fact]
        public void UserCloseAsksAndNoKeepsTheWindow_ClientShutdownClosesWithoutAsking()
        {
            int port = _FreePort();
            _Open(port);
            _Click("button1", true);
            Assert.StartsWith("Are you sure", _Answer(DialogResult.No));
            Assert.True(_Answers(port));

            Assert.True(ServiceConnection.CreateFactory<IClipStatus>("127.0.0.1", port, "ClipStatus").CreateChannel().ShutDownServer());
            Assert.True(_ui.Join(10000));
            Assert.False(_Answers(port));
            List<string> entries = (List<string>)_Storage().GetPrivate("appstart");
            Assert.Contains("\r\nStarting Up\r\n", entries.First());
            Assert.Contains("\r\nShutting Down\r\n", entries.Last());
        }

        [Fact]
        public void BusyStoredPort_LeavesTheServerStopped_UntilStartIsClickedOnAFreePort()
        {
            TcpListener busy = new TcpListener(IPAddress.Any, 0);
            busy.Start();
            int port = ((IPEndPoint)busy.LocalEndpoint).Port;
            _Open(port);
            busy.Stop();
            Assert.Equal("Start", _OnUi(() => _Control("buttonStartStopServer").Text));
            Assert.True(_OnUi(() => _Control("textBoxPort").Enabled));
            _Click("buttonStartStopServer");
            Assert.True(_Answers(port));
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Stores the port, runs a new Form1 on its own STA thread and waits until it was shown.
        /// </summary>
        private void _Open(int port)
        {
            _Storage().Set("port", port);
            ManualResetEvent shown = new ManualResetEvent(false);
            _ui = new Thread(() =>
            {
                _form = new Form1();
                _form.Shown += (s, e) => shown.Set();
                Application.Run(_form);
            });
            _ui.SetApartmentState(ApartmentState.STA);
            _ui.IsBackground = true;
            _ui.Start();
            Assert.True(shown.WaitOne(20000));
        }

        private T _OnUi<T>(Func<T> action)
        {
            return (T)_form.Invoke(action);
        }

        private void _OnUi(Action action)
        {
            _form.Invoke(action);
        }

        private Control _Control(string name)
        {
            return (Control)typeof(Form1).GetField(name, HIDDEN).GetValue(_form);
        }

        /// <summary>
        /// Shows the window (from the tray) and the button's tab, as PerformClick ignores a hidden
        /// button, and clicks; waits for the click to end unless its handler shows a dialog.
        /// </summary>
        private void _Click(string name, bool shows_dialog = false)
        {
            _form.BeginInvoke(new Action(() =>
            {
                Button button = (Button)_Control(name);
                _form.Show();
                for (Control parent = button.Parent; parent != null; parent = parent.Parent)
                {
                    if (parent is TabPage)
                    {
                        ((TabControl)parent.Parent).SelectedTab = (TabPage)parent;
                    }
                }
                button.PerformClick();
            }));
            if (!shows_dialog)
            {
                _OnUi(() => { });
            }
        }

        /// <summary>
        /// Waits for the message box the window shows (Application.OpenForms holds every thread's
        /// forms), answers it and returns its message once the handler that showed it has ended.
        /// </summary>
        private string _Answer(DialogResult answer, int tries = 200)
        {
            for (int i = 0; i < tries; i++)
            {
                string text = _OnUi(() =>
                {
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != _form && f.Modal && !f.InvokeRequired);
                    if (box == null)
                    {
                        return null;
                    }
                    box.DialogResult = answer;
                    return (box.GetType().GetField("msgbox_text", HIDDEN)?.GetValue(box) ?? box.Text).ToString(); // Mono's MessageBox
                });
                if (text != null)
                {
                    _OnUi(() => { });
                    return text;
                }
                Thread.Sleep(50);
            }
            return null;
        }

        /// <summary>
        /// True when a ClipStatus client's Ping is answered on the port.
        /// </summary>
        private static bool _Answers(int port)
        {
            ChannelFactory<IClipStatus> factory = ServiceConnection.CreateFactory<IClipStatus>("127.0.0.1", port, "ClipStatus");
            factory.Endpoint.Binding.SendTimeout = TimeSpan.FromSeconds(5);
            try
            {
                factory.CreateChannel().Ping();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                factory.Abort();
            }
        }

        internal static int _FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static ConfigurationStorage _Storage()
        {
            return new ConfigurationStorage { ApplicationName = "Video Clip Server", AutoSave = true };
        }
        #endregion
    }
}
