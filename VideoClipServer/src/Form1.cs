/*
 * Runs the server in a Windows Forms window. It starts a ServerEngine when the form is first
 * shown, polls its progress every 500 ms into a status grid, and adds file-download progress
 * pushed by server events to a second grid. A ConfigurationStorage instance holds the port, a log
 * of start and shutdown entries, and a backup of users and per-camera DVR settings that the Backup
 * and Restore buttons write and read. The start/stop button's text doubles as the record of
 * whether the server is running, so closing and toggling both read it. Event handlers check
 * InvokeRequired and re-post themselves with BeginInvoke before touching controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using VideoClipBuilder.Common;
using SafeGuard.Utilities;
using System.IO;
using SafeGuard.Utilities.UI;
using System.Threading;
using VideoClipBuilder.Common.UserInformation;

namespace VideoClipServer
{
    public partial class Form1 : Form
    {
        private const string PROGRAM_NAME = "Video Clip Server";
        /// <summary>
        /// Keys under which the Backup button stores each snapshot and Restore reads it back; a
        /// restore applies a camera setting only when its key exists.
        /// </summary>
        private const string STORAGE_KEY_BACKUP_USERS = "backup_users";
        private const string STORAGE_KEY_BACKUP_CAMERANAMES = "backup_cameranames";
        private const string STORAGE_KEY_BACKUP_CAMERAPTZ = "backup_ptz";
        private const string STORAGE_KEY_BACKUP_CAMERAENABLEDSTATUS = "camerastatus";
        private const string STORAGE_KEY_BACKUP_CAMERAOUTPUT_ANALOG = "cameraout_analog";
        private const string STORAGE_KEY_BACKUP_CAMERAOUTPUT_NETWORK = "cameraout_network";
        private const string STORAGE_KEY_BACKUP_CAMERAOUTPUT_MAIN = "cameraout_main";
        private const string STORAGE_KEY_BACKUP_CAMERAVIDEOLOSS = "cameravideoloss";
        private const string STORAGE_KEY_BACKUP_CAMERAFRAMERATE = "cameraframerate";
        private const string STORAGE_KEY_BACKUP_CAMERARESOLUTION = "camerares";


        /// <summary>
        /// Port, last backup time and the startup log live under these keys in the same storage as
        /// the backup data.
        /// </summary>
        private const string STORAGE_KEY_PORT = "port";
        private const string STORAGE_KEY_LASTBACKUP = "lastbackup";
        private const string STORAGE_KEY_APP_STARTUPS = "appstart";
        private const string BACKUP_DATE_DISPLAY = "MMM dd yyyy, hh:mm:ss";
        /// <summary>
        /// A Windows Forms timer, so its Tick runs on the UI thread and can touch dataGridView1
        /// without Invoke.
        /// </summary>
        System.Windows.Forms.Timer _refresh_timer = new System.Windows.Forms.Timer();
        private string _video_output_path = string.Empty;
        ConfigurationStorage _storage = new ConfigurationStorage();
        /// <summary>
        /// Owned by the form: started from Form1_Shown or the toggle button, and stopped on close
        /// if the button shows it running.
        /// </summary>
        ServerEngine _server = new ServerEngine();
        /// <summary>
        /// Column indices into the status grid; they must match the order in which
        /// _CreateStatusGrid adds its seven columns. DATAGRID_COL_ID is also used on the download
        /// grid, whose ID column is likewise first.
        /// </summary>
        private const int DATAGRID_COL_ID = 0;
        private const int DATAGRID_COL_PROGRESSSUCCESS = 1;
        private const int DATAGRID_COL_REQUESTCOMPLETE = 2;
        private const int DATAGRID_COL_SEARCHPROGRESS = 3;
        private const int DATAGRID_COL_BUILDPROGRESS = 4;
        private const int DATAGRID_COL_OVERALLPROGRESS = 5;
        private const int DATAGRID_COL_STATUSMESSAGE = 6;
        /// <summary>
        /// The download grid's columns are addressed by these names, which _CreateDownloadGrid
        /// assigns.
        /// </summary>
        private const string DATAGRID_COL_DOWNLOADPROGRESS = "download";
        private const string DATAGRID_COL_DOWNLOADID = "id";
        private const string DATAGRID_COL_DOWNLOADFILE = "filename";
        /// <summary>
        /// The start/stop button's text is the only running flag: Stop means Start succeeded and
        /// Stop has not been called since.
        /// </summary>
        private const string BUTTON_START = "Start";
        private const string BUTTON_STOP = "Stop";

        public Form1()
        {
            InitializeComponent();

            // Storage is configured before _RecordAppStart performs its first read and write.
            _storage.AutoSave = true;
            _storage.ApplicationName = PROGRAM_NAME;

            _RecordAppStart(true, "VideoClipServer Starting Up");

            // Both grids get their columns before the timer or download events can add rows.
            _CreateStatusGrid(dataGridView1);
            _CreateDownloadGrid(dataGridView2);
  
            Text = "Video Clip Server " + _server.GetVersion();
            _nicon = new NotifyIconBasicHelper(this);
            _nicon.HideFormOnLoad = true;
            _nicon.OnClosingMessage = true;

            // Start puts the toggle in its stopped state, so the call from Form1_Shown starts the
            // server.
            buttonStartStopServer.Text = BUTTON_START;


            _server.FileDownloadProgress += new ClipStatus.FileProgressDelegate(_server_FileDownloadProgress);
            _server.ServerShutdownRequest += new ServerEngine.ServerShutdownRequestDelegate(_server_ServerShutdownRequest);

            // The timer is enabled here, but its Tick only runs once the message loop is pumping.
            _refresh_timer.Tick += new EventHandler(_refresh_timer_Tick);
            _refresh_timer.Interval = 500;
            _refresh_timer.Enabled = true;

            FormClosing += new FormClosingEventHandler(Form1_FormClosing);
            Shown += new EventHandler(Form1_Shown);
        }


       /// <summary>
       /// Appends one entry to the list kept under STORAGE_KEY_APP_STARTUPS, creating the list when
       /// storage has none. Each entry joins a timestamp, Starting Up or Shutting Down, and the
       /// message with CRLF. Nothing here trims the list, so it grows by one entry per start and
       /// per close.
       /// </summary>
       private void _RecordAppStart(bool starting, string message)
        {
            List<string> startups = (List<string>)_storage.GetPrivate(STORAGE_KEY_APP_STARTUPS);
            if (startups == null)
            { startups = new List<string>(); }
            startups.Add(DateTime.Now.ToString("yyyy MMM dd, hh:mm:ss.fff")+"\r\n"+(starting ? "Starting Up":"Shutting Down")+"\r\n"+message);
            _storage.SetPrivate(STORAGE_KEY_APP_STARTUPS, startups);
        }

        /// <summary>
        /// Schedules a single call to _DoServerShutdown 1000 ms later on a one-shot timer (period
        /// Infinite) instead of closing inside the server's event.
        /// </summary>
        void _server_ServerShutdownRequest(object sender, ServerEngine.ServerShutdownRequestArgs e)
        {
            _shutdown_timer = new System.Threading.Timer(_DoServerShutdown, null, 1000, Timeout.Infinite);

        }

        /// <summary>
        /// First runs on a thread-pool thread and re-posts itself to the UI thread with
        /// BeginInvoke, where the second call closes the form. OnClosingMessage, which the
        /// constructor set, is cleared before Close for this server-requested exit.
        /// </summary>
        private void _DoServerShutdown(object state)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke( new TimerCallback(_DoServerShutdown), state);
            }
            else
            {
                _nicon.OnClosingMessage = false;
                Close();
            }
        }

        /// <summary>
        /// Stops the server only when the close was not cancelled and the toggle shows it running.
        /// The shutdown entry is recorded in either case.
        /// </summary>
        void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!e.Cancel)
            {
                if ((buttonStartStopServer.Text == BUTTON_STOP))
                {
                    _server.Stop();
                }
            }  
            _RecordAppStart(false, "VideoClipServer Clean Shutdown");
        }

        /// <summary>
        /// With the button at Start, this first toggle starts the server on the stored port; if
        /// Start fails the button stays at Start. The last-backup value is cast back to the
        /// DateTime that buttonSettings_Click stores.
        /// </summary>
        void Form1_Shown(object sender, EventArgs e)
        {
            _DoServerStartStop();
            if (_storage.Exists(STORAGE_KEY_LASTBACKUP))
            {
                labelBackup.Text = ((DateTime)_storage.Get(STORAGE_KEY_LASTBACKUP)).ToString(BACKUP_DATE_DISPLAY);
            }
            else
            {
                labelBackup.Text = "Never";
            }
        }


        /// <summary>
        /// Returns the stored port if one was saved, otherwise the server's current Port. As a side
        /// effect it shows the chosen value in textBoxPort.
        /// </summary>
        private int GetPort()
        {
            int port = _server.Port;
            if (_storage.Exists(STORAGE_KEY_PORT))
            {
                port = (int)_storage.Get(STORAGE_KEY_PORT);
            }
            textBoxPort.Text = port.ToString();
            return port;
        }

        /// <summary>
        /// Called from another thread, the handler re-posts itself with the same sender and args
        /// via BeginInvoke and returns; on the UI thread it updates the download grid.
        /// </summary>
        void _server_FileDownloadProgress(object sender, ClipStatus.FileProgressEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new ClipStatus.FileProgressDelegate(_server_FileDownloadProgress), new object[] { sender, e });
            }
            else
            {
                _UpdateDownloadGrid(e);
            }
        }

        /// <summary>
        /// Three columns: ID text, a progress bar named download, and the file name. The names let
        /// _UpdateDownloadGrid address these cells by name.
        /// </summary>
        private void _CreateDownloadGrid(DataGridView grid)
        {
            grid.RowHeadersVisible = false;
            DataGridViewTextBoxColumn col = new DataGridViewTextBoxColumn();
            col.HeaderText = "ID";
            col.Name = DATAGRID_COL_DOWNLOADID;
            col.Width = 70;
            grid.Columns.Add(col);

            DataGridViewProgressColumn progress_col = new DataGridViewProgressColumn();
            progress_col.HeaderText = "Download Progress";
            progress_col.Name = DATAGRID_COL_DOWNLOADPROGRESS;
            grid.Columns.Add(progress_col);

            col = new DataGridViewTextBoxColumn();
            col.HeaderText = "Filename";
            col.Name = DATAGRID_COL_DOWNLOADFILE;
            col.Width = 500;
            grid.Columns.Add(col);


        }
        /// <summary>
        /// Seven unnamed columns in the order the DATAGRID_COL_* indices expect: ID, OK/ERR,
        /// YES/NO, the search, build and overall progress bars, then the message.
        /// </summary>
        private void _CreateStatusGrid(DataGridView grid)
        {
            grid.RowHeadersVisible = false;
            DataGridViewTextBoxColumn col = new DataGridViewTextBoxColumn();
            col.HeaderText = "ID";
            col.Width = 70;
            grid.Columns.Add(col);

            col = new DataGridViewTextBoxColumn();
            col.HeaderText = "Status";
            col.Width = 40;
            grid.Columns.Add(col);

            col = new DataGridViewTextBoxColumn();
            col.HeaderText = "Completed";
            col.Width = 60;
            grid.Columns.Add(col);

            DataGridViewProgressColumn progress_col = new DataGridViewProgressColumn();
            progress_col.HeaderText = "Search Progress";
            grid.Columns.Add(progress_col);

            progress_col = new DataGridViewProgressColumn();
            progress_col.HeaderText = "Build Progress";
            grid.Columns.Add(progress_col);

            progress_col = new DataGridViewProgressColumn();
            progress_col.HeaderText = "Overall Progress";
            grid.Columns.Add(progress_col);

            col = new DataGridViewTextBoxColumn();
            col.HeaderText = "Status Message";
            col.Width = 200;
            grid.Columns.Add(col);

        }



        private NotifyIconBasicHelper _nicon;
        private System.Threading.Timer _shutdown_timer; // held here so it is not collected before it fires

        /// <summary>
        /// Each tick updates or adds a row for every progress entry, then removes rows whose
        /// non-empty ID the server no longer reports. Keys are collected first and rows removed in
        /// a second pass, because removing inside the index loop would shift later rows under the
        /// counter.
        /// </summary>
        void _refresh_timer_Tick(object sender, EventArgs e)
        {
            Dictionary<string, ProgressDetails> progress = _server.GetProgress();
            foreach (ProgressDetails detail in progress.Values)
            {
                _UpdateStatusGrid(detail);
            }
            List<string> doomed = new List<string>();
            for (int i = 0; i < dataGridView1.Rows.Count; i++)
            {
                string key = (string)dataGridView1.Rows[i].Cells[DATAGRID_COL_ID].Value;
                if (!string.IsNullOrEmpty(key))
                {
                    if (!progress.ContainsKey(key)) { doomed.Add(key); }
                }
            }
            foreach (string kill in doomed)
            {
                int i = GetDataGridRow(dataGridView1, kill, DATAGRID_COL_ID);
                if (i > -1)
                {
                    dataGridView1.Rows.RemoveAt(i);
                }
            }

        }

        /// <summary>
        /// Returns the index of the first row of dataGridView1 whose cell in column equals value as
        /// a string, or -1 when no row matches.
        /// </summary>
        private int GetDataGridRow(DataGridView grid, string value, int column)
        {
            int row = -1;
            for (int i = 0; i < dataGridView1.Rows.Count; i++)
            {
                if ((string)dataGridView1.Rows[i].Cells[column].Value == value)
                {
                    row = i;
                    break;
                }
            }
            return row;
        }


        /// <summary>
        /// Finds the row for progress.ID and refreshes its cells. Search (Mode 0) fills the first
        /// half of the overall bar and build (Mode 1) the second: search at 60% gives 60/2 = 30,
        /// and build at 40% gives 50 + 40/2 = 70.
        /// </summary>
        private void _UpdateStatusGrid(ProgressDetails progress)
        {
            bool found = false;
            for (int i = 0; i < dataGridView1.Rows.Count; i++)
            {

                if ((string)dataGridView1.Rows[i].Cells[DATAGRID_COL_ID].Value == progress.ID)
                {
                    found = true;

                    int overall_percent_done = 0;
                    if (progress.Mode == 0)
                    {
                        dataGridView1.Rows[i].Cells[DATAGRID_COL_SEARCHPROGRESS].Value = progress.PercentageDone; overall_percent_done = progress.PercentageDone / 2;
                    }
                    if (progress.Mode == 1)
                    {
                        dataGridView1.Rows[i].Cells[DATAGRID_COL_BUILDPROGRESS].Value = progress.PercentageDone; overall_percent_done = (50 + (progress.PercentageDone / 2));
                        if ((progress.PercentageDone == 100) && (progress.Completed))
                        {
                            dataGridView1.Rows[i].Cells[DATAGRID_COL_SEARCHPROGRESS].Value = 100; // catch if search never figured out 100.
                        }
                    }
                    // Mode 99 keeps the OverallPercentageDone the server supplied. Any other mode
                    // outside 0 and 1 leaves overall_percent_done at 0, so overall shows 0.
                    if (progress.Mode != 99)
                    {
                        progress.OverallPercentageDone = overall_percent_done;
                    }
                    dataGridView1.Rows[i].Cells[DATAGRID_COL_PROGRESSSUCCESS].Value = progress.Success ? "OK" : "ERR";
                    dataGridView1.Rows[i].Cells[DATAGRID_COL_REQUESTCOMPLETE].Value = progress.Completed ? "YES" : "NO";
                    dataGridView1.Rows[i].Cells[DATAGRID_COL_OVERALLPROGRESS].Value = progress.OverallPercentageDone;
                    dataGridView1.Rows[i].Cells[DATAGRID_COL_STATUSMESSAGE].Value = progress.StatusMessage;
                }
            }
            // A new ID gets a row with only its ID and two empty cells set. Its other cells are
            // filled on the next tick, 500 ms later, when the loop finds the row.
            if (!found)
            {
                dataGridView1.Rows.Add(new object[] { progress.ID, string.Empty, string.Empty });
            }

        }

        /// <summary>
        /// Updates or adds the row for e.FileID. A negative percentage leaves an existing row's bar
        /// unchanged, but a new row is added with whatever value was computed.
        /// </summary>
        private void _UpdateDownloadGrid(ClipStatus.FileProgressEventArgs e)
        {
            bool found = false;
            int percent_done = _CalcPercentage(e.FileSize, e.LengthTransferred);

            for (int i = 0; i < dataGridView2.Rows.Count; i++)
            {

                if ((string)dataGridView2.Rows[i].Cells[DATAGRID_COL_ID].Value == e.FileID)
                {
                    found = true;
                    if (percent_done >= 0)
                    {
                        dataGridView2.Rows[i].Cells[DATAGRID_COL_DOWNLOADPROGRESS].Value = percent_done;
                    }
                }
            }
            if (!found)
            {
                dataGridView2.Rows.Add(new object[] { e.FileID, percent_done, System.IO.Path.GetFileName(e.Filename) });
            }

        }


        /// <summary>
        /// Converts bytes transferred to a whole percent by truncation: 512 of 2048 gives 25, and
        /// 2047 of 2048 gives 99.95, stored as 99. A result above 100, when progress exceeds
        /// file_size, is clamped to 100; no lower bound is applied.
        /// </summary>
        private int _CalcPercentage(long file_size, long progress)
        {
            int percent = (int)(((float)progress / (float)file_size)*100);
            if (percent > 100)
            {
                percent = 100;
            }
            return percent;
        }

        #region BUTTONS

        private void button1_Click(object sender, EventArgs e)
        {
            Close();
        
        }

        /// <summary>
        /// A new port is saved only while the text box is enabled, that is while the server is
        /// stopped, and only in the range 2 to 65534. For example 8080 is saved, while 1, 65535 or
        /// non-numeric text leaves the stored port as it was. The toggle then starts the server,
        /// which reads the port back through GetPort.
        /// </summary>
        private void buttonStartStopServer_Click(object sender, EventArgs e)
        {
            int portnum;
            if(textBoxPort.Enabled && int.TryParse(textBoxPort.Text, out portnum))
            {
                if (portnum > 1 && portnum < 65535)
                {                  
                    _storage.Set(STORAGE_KEY_PORT, portnum);
                }
            }
            _DoServerStartStop();
 
        }

        private void buttonMinimize_Click(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Minimized;        
        }

        /// <summary>
        /// Toggles the server using the button text as its state. Stopping re-enables port entry.
        /// Starting reads the port via GetPort and switches the button to Stop and locks the port
        /// box only when Start returns true, so a failed start leaves the form ready to retry.
        /// </summary>
        private void _DoServerStartStop()
        {
            if (buttonStartStopServer.Text == BUTTON_STOP)
            {
                _server.Stop();
                buttonStartStopServer.Text = BUTTON_START;
                textBoxPort.Enabled = true;
            }
            else
            {
                _server.Port = GetPort();
                if (_server.Start())
                {
                    buttonStartStopServer.Text = BUTTON_STOP;
                    textBoxPort.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Snapshots users and per-camera settings into storage. The PTZ, output, video-loss,
        /// frame-rate and resolution arrays are sized by GetMaximumSupportedCameras and indexed by
        /// camera number, which is how buttonRestore_Click applies them back.
        /// </summary>
        private void buttonSettings_Click(object sender, EventArgs e)
        {
            // place current users into storage for backup.
            buttonSettings.Enabled = false;
            ClipStatus clip_status = new ClipStatus();

            List<UserInfo> users = clip_status.UserManagementGetUsers();
            DVRMainUtilities dvr_utilities = new DVRMainUtilities();

            string[] names = dvr_utilities.GetCameraNames();

            int max = dvr_utilities.GetMaximumSupportedCameras();

            PTZCameraTypeParameters[] ptz_params = new PTZCameraTypeParameters[max];
            for (int i = 0; i < max; i++)
            {
                ptz_params[i] = new PTZCameraTypeParameters();
                ptz_params[i] = dvr_utilities.GetCameraPTZParameters(i);
            }

            bool[] camerastatus = dvr_utilities.GetCameraStatus();
            bool[] output_analog = new bool[max];
            bool[] output_network = new bool[max];
            bool[] output_main = new bool[max];
            bool[] video_loss = new bool[max];
            int[] framerate = new int[max];
            int[] resolution = new int[max];
            for (int i = 0; i < max; i++)
            {
                output_analog[i] = dvr_utilities.GetCameraOutputStatus(i, "analog");
                output_network[i] = dvr_utilities.GetCameraOutputStatus(i, "network");
                output_main[i] = dvr_utilities.GetCameraOutputStatus(i, "main");
                video_loss[i] = dvr_utilities.GetVideoLossAlertStatus(i);
                framerate[i] = dvr_utilities.GetCameraFrameRate(i);
                resolution[i] = dvr_utilities.GetCameraResolution(i);
            }
            
            _storage.Set(STORAGE_KEY_BACKUP_CAMERANAMES,names);
            _storage.Set(STORAGE_KEY_BACKUP_USERS, users);
            _storage.Set(STORAGE_KEY_BACKUP_CAMERAPTZ, ptz_params);
            // The backup time is stored as a DateTime, which Form1_Shown casts back for the label
            // on the next start.
            _storage.Set(STORAGE_KEY_LASTBACKUP, DateTime.Now);
            _storage.Set(STORAGE_KEY_BACKUP_CAMERAENABLEDSTATUS, camerastatus);
            _storage.Set(STORAGE_KEY_BACKUP_CAMERAOUTPUT_ANALOG, output_analog);
            _storage.Set(STORAGE_KEY_BACKUP_CAMERAOUTPUT_NETWORK, output_network);
            _storage.Set(STORAGE_KEY_BACKUP_CAMERAOUTPUT_MAIN, output_main);
            _storage.Set(STORAGE_KEY_BACKUP_CAMERAVIDEOLOSS, video_loss);
            _storage.Set(STORAGE_KEY_BACKUP_CAMERAFRAMERATE, framerate);
            _storage.Set(STORAGE_KEY_BACKUP_CAMERARESOLUTION, resolution);

            labelBackup.Text = DateTime.Now.ToString(BACKUP_DATE_DISPLAY);
            buttonSettings.Enabled = true;
            MessageBox.Show("Backup Complete.", PROGRAM_NAME, MessageBoxButtons.OK);

        }

        /// <summary>
        /// Everything, camera settings included, is restored only when a user list was backed up;
        /// otherwise only the Nothing To Restore message is shown.
        /// </summary>
        private void buttonRestore_Click(object sender, EventArgs e)
        {
            // restore from these settings.
            buttonRestore.Enabled = false;

            List<UserInfo> users = (List<UserInfo>)_storage.Get(STORAGE_KEY_BACKUP_USERS);
            if (users != null)
            {
                UserManager user_manager = new UserManager();

                ClipStatus clip_status = new ClipStatus();
                List<UserInfo> current_users = clip_status.UserManagementGetUsers();

                int index = 0;

                // The first backed-up user becomes the default user: it is updated in place if a
                // user with that name exists, otherwise added. Every other current user is then
                // deleted, with names compared case-insensitively, and the remaining backed-up
                // users are added.
                users[0].DefaultUser = true;
                UserInfo dummy; // not used.
                if (user_manager.Exists(users[0].Name, out index, out dummy))
                {
                    user_manager.Update(index, users[0]);
                }
                else
                {
                    user_manager.Add(users[0]);
                }
                foreach (UserInfo user in current_users)
                {
                    if (user.Name.ToLower() != users[0].Name.ToLower())
                    {
                        user_manager.Delete(user.Name);
                    }
                }
                // skip index 0
                for (int i = 1; i < users.Count; i++)
                {
                    user_manager.Add(users[i]);
                }
                DVRMainUtilities dvr_utilities = new DVRMainUtilities();

                // Each camera setting is applied only if its key exists. Array index i is passed
                // as camera number i, so an array shorter than the camera count leaves the
                // remaining cameras untouched.
                if (_storage.Exists(STORAGE_KEY_BACKUP_CAMERANAMES))
                {
                    string[] names = new string[] { };
                    names = (string[])_storage.Get(STORAGE_KEY_BACKUP_CAMERANAMES);
                    for (int i = 0; i < names.Length; i++)
                    {
                        dvr_utilities.SetCameraName(i, names[i]);
                    }
                }
                if (_storage.Exists(STORAGE_KEY_BACKUP_CAMERAPTZ))
                {
                    PTZCameraTypeParameters[] ptz_params = new PTZCameraTypeParameters[] { };
                    ptz_params = (PTZCameraTypeParameters[])_storage.Get(STORAGE_KEY_BACKUP_CAMERAPTZ);
                    for (int i = 0; i < ptz_params.Length; i++)
                    {
                        if (ptz_params[i] != null)
                        {
                        dvr_utilities.SetCameraPTZParameters(i, ptz_params[i]); 
                        }
                    }
                }
                if (_storage.Exists(STORAGE_KEY_BACKUP_CAMERAENABLEDSTATUS))
                {
                    bool[] status = (bool[])_storage.Get(STORAGE_KEY_BACKUP_CAMERAENABLEDSTATUS);
                    // The enabled status is handed over as one array rather than camera by camera.
                    dvr_utilities.SetCameraStatus(status);

                }
                if (_storage.Exists(STORAGE_KEY_BACKUP_CAMERAOUTPUT_ANALOG))
                {
                    bool[] output_analog = (bool[])_storage.Get(STORAGE_KEY_BACKUP_CAMERAOUTPUT_ANALOG);
                    for (int i = 0; i < output_analog.Length; i++)
                    {
                        dvr_utilities.SetCameraOutputStatus(i, output_analog[i],"analog");
                    }
                }
                if (_storage.Exists(STORAGE_KEY_BACKUP_CAMERAOUTPUT_NETWORK))
                {
                    bool[] output_network = (bool[])_storage.Get(STORAGE_KEY_BACKUP_CAMERAOUTPUT_NETWORK);
                    for (int i = 0; i < output_network.Length; i++)
                    {
                        dvr_utilities.SetCameraOutputStatus(i, output_network[i], "network");
                    }
                }
                if (_storage.Exists(STORAGE_KEY_BACKUP_CAMERAOUTPUT_MAIN))
                {
                    bool[] output_main = (bool[])_storage.Get(STORAGE_KEY_BACKUP_CAMERAOUTPUT_MAIN);
                    for (int i = 0; i < output_main.Length; i++)
                    {
                        dvr_utilities.SetCameraOutputStatus(i, output_main[i], "main");
                    }
                }
                if (_storage.Exists(STORAGE_KEY_BACKUP_CAMERAVIDEOLOSS))
                {
                    bool[] video_loss = (bool[])_storage.Get(STORAGE_KEY_BACKUP_CAMERAVIDEOLOSS);
                    for (int i = 0; i < video_loss.Length; i++)
                    {
                        dvr_utilities.SetVideoLossAlertStatus(i, video_loss[i]);
                    }
                }
                if (_storage.Exists(STORAGE_KEY_BACKUP_CAMERAFRAMERATE))
                {
                    int[] framerate = (int[])_storage.Get(STORAGE_KEY_BACKUP_CAMERAFRAMERATE);
                    for (int i = 0; i < framerate.Length; i++)
                    {
                        dvr_utilities.SetCameraFrameRate(i, framerate[i]);
                    }
                }
                if (_storage.Exists(STORAGE_KEY_BACKUP_CAMERARESOLUTION))
                {
                    int[] resolution = (int[])_storage.Get(STORAGE_KEY_BACKUP_CAMERARESOLUTION);
                    for (int i = 0; i < resolution.Length; i++)
                    {
                        dvr_utilities.SetCameraResolution(i, resolution[i]);
                    }
                }
                // The same schedule string is written to every camera up to the maximum supported
                // count, whatever the backup held.
                string schedule = "3,3,3,3,3,3,3,3,3,3,3,3,3,3,3,3,3,3,3,3,3,3,3,3";

                int max = dvr_utilities.GetMaximumSupportedCameras();
                for (int i = 0; i < max; i++)
                {
                    dvr_utilities.SetRecordingSchedule(i,schedule);
                }

                MessageBox.Show("Restore Complete.", PROGRAM_NAME, MessageBoxButtons.OK);
            }
            else
            {
                MessageBox.Show("Nothing To Restore.", PROGRAM_NAME, MessageBoxButtons.OK);
            }
            buttonRestore.Enabled = true;

        }

        #endregion



    }

}
