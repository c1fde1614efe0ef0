using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using SafeGuard.Server.Divis;
using SafeGuard.Utilities;
using SafeGuard.Utilities.Logging;
using SafeGuard.WCF.Utilities;
using VideoClipBuilder.Common;
using VideoClipBuilder.Common.ServiceContract;
using VideoClipBuilder.Common.UserInformation;

namespace VideoClipServer
{
    /// <summary>
    /// Hosts one ClipStatus instance as the WCF service clients call, and answers every request it
    /// raises: build requests and their progress, files to run, DVR restarts and the system actions
    /// (DVR settings, time, versions, logs, recording checks).
    /// </summary>
    public class ServerEngine
    {
        #region Delegates and event args
        public delegate void ServerShutdownRequestDelegate(object sender, ServerShutdownRequestArgs e);

        /// <summary>
        /// Raised when a client asks the server to shut down.
        /// </summary>
        public class ServerShutdownRequestArgs : EventArgs
        {
        }
        #endregion

        #region Constants
        private const string SERVICE_NAME = "ClipStatus";
        private const string PROGRAM_NAME = "Video Clip Server";
        private const string BUILDER_EXE = "VideoClipBuilder.exe";
        #endregion

        #region Private fields
        private ClipStatus _clip_status = new ClipStatus();
        private ServiceHost _host;
        private DebugLogging _debug_log = new DebugLogging();
        private object _sync = new object();
        private Dictionary<string, BookmarkDetails> _bookmarks = new Dictionary<string, BookmarkDetails>();
        private Dictionary<string, ProgressDetails> _progress = new Dictionary<string, ProgressDetails>();
        /// <summary>
        /// The first event of each file transfer, by file ID, until the transfer has all its bytes.
        /// </summary>
        private Dictionary<string, ClipStatus.FileProgressEventArgs> _transfers = new Dictionary<string, ClipStatus.FileProgressEventArgs>();
        #endregion

        #region Events
        public event ClipStatus.FileProgressDelegate FileDownloadProgress;
        public event ServerShutdownRequestDelegate ServerShutdownRequest;
        #endregion

        #region Properties
        /// <summary>
        /// The port the service listens on; 3010 unless set.
        /// </summary>
        public int Port { get; set; }
        #endregion

        public ServerEngine()
        {
            this.Port = new DivisHighLevelAPI.ConnectionParameters.VideoClipServerInfo().Port;

            _clip_status.FileProgress += new ClipStatus.FileProgressDelegate(_clip_status_FileProgress);
            _clip_status.SubmitBuildReceived += new ClipStatus.SubmitBuildReceivedDelegate(_clip_status_SubmitBuildReceived);
            _clip_status.GetBookmarkReceived += new ClipStatus.GetBookmarkReceivedDelegate(_clip_status_GetBookmarkReceived);
            _clip_status.ClipStatusReceived += new ClipStatus.ClipStatusReceivedDelegate(_clip_status_ClipStatusReceived);
            _clip_status.GetStatusReceived += new ClipStatus.GetStatusReceivedDelegate(_clip_status_GetStatusReceived);
            _clip_status.GetStatusListReceived += new ClipStatus.GetStatusListReceivedDelegate(_clip_status_GetStatusListReceived);
            _clip_status.DeleteBookmarkReceived += new ClipStatus.GetStatusReceivedDelegate(_clip_status_DeleteBookmarkReceived);
            _clip_status.GetApplicationStorage += new ClipStatus.GetApplicationStorageDelegate(_clip_status_GetApplicationStorage);
            _clip_status.RequestSystemAction += new ClipStatus.RequestSystemActionDelegate(_clip_status_RequestSystemAction);
            _clip_status.ExecuteFileRequest += new ClipStatus.ExecuteFileRequestDelegate(_clip_status_ExecuteFileRequest);
            _clip_status.RestartDVRMainRequest += new ClipStatus.RestartDVRMainRequestDelegate(_clip_status_RestartDVRMainRequest);
        }

        #region Public methods
        /// <summary>
        /// Opens the service on Port; false, with the reason logged, when it cannot be opened.
        /// </summary>
        public bool Start()
        {
            bool success = false;
            try
            {
                _host = ServiceConnection.CreateHost(_clip_status, typeof(IClipStatus), this.Port, SERVICE_NAME);
                _host.Open();
                success = true;
            }
            catch (Exception ex)
            {
                _debug_log.Enabled = true;
                _debug_log.WriteToLog("Failed to start the service on port " + this.Port.ToString() + " : " + ex.Message);
                _host = null;
            }
            return success;
        }

        public void Stop()
        {
            if (_host != null)
            {
                try
                {
                    _host.Close();
                }
                catch (Exception)
                {
                    _host.Abort();
                }
                _host = null;
            }
        }

        public string GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// A copy of the latest progress kept per build ID.
        /// </summary>
        public Dictionary<string, ProgressDetails> GetProgress()
        {
            lock (_sync)
            {
                return new Dictionary<string, ProgressDetails>(_progress);
            }
        }
        #endregion

        #region Builds and progress
        private void _clip_status_SubmitBuildReceived(object sender, ClipStatus.SubmitBuildEventArgs e)
        {
            BookmarkDetails bookmark = e.BuildParams;
            if (string.IsNullOrEmpty(bookmark.ID))
            {
                bookmark.ID = Guid.NewGuid().ToString().Substring(0, 8);
            }

            ProgressDetails progress = new ProgressDetails();
            progress.ID = bookmark.ID;
            progress.Mode = 0;
            progress.PercentageDone = 0;
            // Nothing has failed yet, so the server's window shows the new request as OK.
            progress.Success = true;
            lock (_sync)
            {
                _bookmarks[bookmark.ID] = bookmark;
                _progress[bookmark.ID] = progress;
            }

            try
            {
                string builder = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), BUILDER_EXE);
                // The ID is quoted, so one holding spaces reaches the builder as one argument.
                using (Process.Start(builder, "\"" + bookmark.ID + "\" " + this.Port.ToString()))
                {
                }
                e.Success = true;
            }
            catch (Exception ex)
            {
                progress.Success = false;
                progress.Completed = true;
                progress.StatusMessage = "Failed to start " + BUILDER_EXE + ", " + ex.Message;
            }
        }

        private void _clip_status_GetBookmarkReceived(object sender, ref BookmarkDetails bookmark)
        {
            BookmarkDetails kept = null;
            lock (_sync)
            {
                _bookmarks.TryGetValue(bookmark.ID, out kept);
            }
            bookmark = kept;
        }

        private void _clip_status_ClipStatusReceived(object sender, ClipStatus.ClipStatusEventArgs e)
        {
            if (e.Progress != null && e.Progress.ID != null)
            {
                lock (_sync)
                {
                    _progress[e.Progress.ID] = e.Progress;
                }
            }
        }

        private void _clip_status_GetStatusReceived(object sender, ClipStatus.GetStatusEventArgs e)
        {
            lock (_sync)
            {
                ProgressDetails progress;
                if (e.Progress.ID != null && _progress.TryGetValue(e.Progress.ID, out progress))
                {
                    e.Progress = progress;
                }
            }
        }

        private void _clip_status_GetStatusListReceived(object sender, ClipStatus.GetStatusListEventArgs e)
        {
            lock (_sync)
            {
                e.ProgressID.AddRange(_progress.Keys);
            }
        }

        private void _clip_status_DeleteBookmarkReceived(object sender, ClipStatus.GetStatusEventArgs e)
        {
            lock (_sync)
            {
                _bookmarks.Remove(e.Progress.ID);
                _progress.Remove(e.Progress.ID);
            }
        }

        private void _clip_status_GetApplicationStorage(object sender, ClipStatus.GetApplicationStorageEventArgs e)
        {
            ConfigurationStorage storage = new ConfigurationStorage();
            storage.ApplicationName = PROGRAM_NAME;
            e.Folder = storage.StorageFolder;
        }

        /// <summary>
        /// Passes a transfer's progress on to the window. The events of the chunks after the first
        /// carry neither the file's name nor its size, so both are taken from the first event.
        /// </summary>
        private void _clip_status_FileProgress(object sender, ClipStatus.FileProgressEventArgs e)
        {
            if (e.FileID != null)
            {
                lock (_sync)
                {
                    ClipStatus.FileProgressEventArgs first;
                    if (!string.IsNullOrEmpty(e.Filename))
                    {
                        _transfers[e.FileID] = e;
                    }
                    else if (_transfers.TryGetValue(e.FileID, out first))
                    {
                        e.Filename = first.Filename;
                        e.FileSize = first.FileSize;
                    }
                    if (e.LengthTransferred >= e.FileSize)
                    {
                        _transfers.Remove(e.FileID);
                    }
                }
            }

            if (this.FileDownloadProgress != null)
            {
                this.FileDownloadProgress(this, e);
            }
        }
        #endregion

        #region Files to run and DVR restarts
        /// <summary>
        /// Starts the file; the message stays empty when it started and holds the reason otherwise
        /// (a missing file is reported here, since a shell may otherwise accept it and fail later).
        /// </summary>
        private void _clip_status_ExecuteFileRequest(object sender, ClipStatus.ExecuteFileEventArgs e)
        {
            e.ErrorMessage = string.Empty;
            try
            {
                if (!File.Exists(e.Filename))
                {
                    e.ErrorMessage = "File not found : " + e.Filename;
                    return;
                }
                Process.Start(e.Filename);
            }
            catch (Exception ex)
            {
                e.ErrorMessage = ex.Message;
            }
        }

        /// <summary>
        /// Ends the DVR main program's process, found by the name of its executable (a setting,
        /// under the program files folder like the DVR's other files), and starts it again. When the
        /// executable is missing the running program is left alone and the reason is reported.
        /// </summary>
        private void _clip_status_RestartDVRMainRequest(object sender, ClipStatus.RestartDVRMainEventArgs e)
        {
            string executable = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), Properties.Settings.Default.DVRMainExecutable);
            if (!File.Exists(executable))
            {
                e.ErrorMessage = "DVR main program not found : " + Path.GetFullPath(executable);
                return;
            }
            try
            {
                foreach (Process process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(executable)))
                {
                    process.Kill();
                    process.WaitForExit(10000);
                }
                Process.Start(executable);
                e.Success = true;
            }
            catch (Exception ex)
            {
                e.ErrorMessage = ex.Message;
            }
        }
        #endregion

        #region System actions
        private void _clip_status_RequestSystemAction(object sender, ClipStatus.RequestSystemActionEventArgs e)
        {
            DVRMainUtilities dvr_utilities = new DVRMainUtilities();
            string key = e.Action.ToString();
            int max = dvr_utilities.GetMaximumSupportedCameras();
            e.Success = true;

            switch (e.Action)
            {
                case ClipStatus.SystemActions.ChangeCameraName:
                    e.Success = dvr_utilities.SetCameraName((int)e.InData["camera"], (string)e.InData["name"]);
                    break;
                case ClipStatus.SystemActions.GetCameraEnabledStatus:
                    e.OutData[key] = dvr_utilities.GetCameraStatus();
                    break;
                case ClipStatus.SystemActions.SetCameraEnabledStatus:
                    dvr_utilities.SetCameraStatus((bool[])e.InData[key]);
                    break;
                case ClipStatus.SystemActions.GetMaximumSupportedCameras:
                    e.OutData[key] = max;
                    break;
                case ClipStatus.SystemActions.GetCameraNames:
                    e.OutData[key] = dvr_utilities.GetCameraNames();
                    break;
                case ClipStatus.SystemActions.GetPTZTypes:
                    e.OutData[key] = dvr_utilities.GetSupportedPTZTypes();
                    break;
                case ClipStatus.SystemActions.GetPTZTypeDetail:
                    e.OutData[key] = dvr_utilities.GetPTZTypeInformation((int)e.InData[key]);
                    e.Success = (e.OutData[key] != null);
                    break;
                case ClipStatus.SystemActions.SetCameraPTZInformation:
                    e.Success = dvr_utilities.SetCameraPTZParameters((int)e.InData["camera"], (PTZCameraTypeParameters)e.InData[key]);
                    break;
                case ClipStatus.SystemActions.GetCameraPTZInformation:
                    e.OutData[key] = dvr_utilities.GetCameraPTZParameters((int)e.InData["camera"]);
                    e.Success = (e.OutData[key] != null);
                    break;
                case ClipStatus.SystemActions.GetVNCPort:
                    e.OutData[key] = dvr_utilities.GetVNCPort();
                    break;
                case ClipStatus.SystemActions.GetCameraOutputStatus:
                {
                    bool[] visible = new bool[max];
                    for (int i = 0; i < max; i++)
                    {
                        visible[i] = dvr_utilities.GetCameraOutputStatus(i, (string)e.InData[key]);
                    }
                    e.OutData[key] = visible;
                    break;
                }
                case ClipStatus.SystemActions.SetCameraOutputStatus:
                {
                    bool[] visible = (bool[])e.InData[key];
                    for (int i = 0; i < visible.Length && i < max; i++)
                    {
                        dvr_utilities.SetCameraOutputStatus(i, visible[i], (string)e.InData["display"]);
                    }
                    break;
                }
                case ClipStatus.SystemActions.GetCameraVideoLossStatus:
                {
                    bool[] enabled = new bool[max];
                    for (int i = 0; i < max; i++)
                    {
                        enabled[i] = dvr_utilities.GetVideoLossAlertStatus(i);
                    }
                    e.OutData[key] = enabled;
                    break;
                }
                case ClipStatus.SystemActions.SetCameraVideoLossStatus:
                {
                    bool[] enabled = (bool[])e.InData[key];
                    for (int i = 0; i < enabled.Length && i < max; i++)
                    {
                        dvr_utilities.SetVideoLossAlertStatus(i, enabled[i]);
                    }
                    break;
                }
                case ClipStatus.SystemActions.GetCameraFrameRate:
                {
                    int[] rate = new int[max];
                    for (int i = 0; i < max; i++)
                    {
                        rate[i] = dvr_utilities.GetCameraFrameRate(i);
                    }
                    e.OutData[key] = rate;
                    break;
                }
                case ClipStatus.SystemActions.SetCameraFrameRate:
                {
                    int[] rate = (int[])e.InData[key];
                    for (int i = 0; i < rate.Length && i < max; i++)
                    {
                        dvr_utilities.SetCameraFrameRate(i, rate[i]);
                    }
                    break;
                }
                case ClipStatus.SystemActions.GetCameraResolution:
                {
                    int[] resolution = new int[max];
                    for (int i = 0; i < max; i++)
                    {
                        resolution[i] = dvr_utilities.GetCameraResolution(i);
                    }
                    e.OutData[key] = resolution;
                    break;
                }
                case ClipStatus.SystemActions.SetCameraResolution:
                {
                    int[] resolution = (int[])e.InData[key];
                    for (int i = 0; i < resolution.Length && i < max; i++)
                    {
                        dvr_utilities.SetCameraResolution(i, resolution[i]);
                    }
                    break;
                }
                case ClipStatus.SystemActions.GetTime:
                    e.OutData[key] = dvr_utilities.GetSystemTime();
                    break;
                case ClipStatus.SystemActions.SetTime:
                    try
                    {
                        dvr_utilities.SetSystemTime((DateTime)e.InData[key]);
                    }
                    catch (Exception ex)
                    {
                        // No right to set the clock, or no way to do it here (mono: not supported).
                        e.Success = false;
                        e.Message = ex.Message;
                    }
                    break;
                case ClipStatus.SystemActions.Version:
                    e.OutData[key] = Assembly.GetExecutingAssembly().GetName().Version.Major;
                    break;
                case ClipStatus.SystemActions.VersionMinor:
                    e.OutData[key] = Assembly.GetExecutingAssembly().GetName().Version.Minor;
                    break;
                case ClipStatus.SystemActions.ShutdownServer:
                    if (this.ServerShutdownRequest != null)
                    {
                        this.ServerShutdownRequest(this, new ServerShutdownRequestArgs());
                    }
                    break;
                case ClipStatus.SystemActions.GetSystemInformation:
                    e.OutData[key] = new SafeGuard.Utilities.Binary.Serialize().ToArray(_GetSystemInformation());
                    break;
                case ClipStatus.SystemActions.ToggleServerDebugLogging:
                    _clip_status.LogDebugInformation = !_clip_status.LogDebugInformation;
                    break;
                case ClipStatus.SystemActions.GetServerDebugLoggingStatus:
                    e.OutData[key] = _clip_status.LogDebugInformation;
                    break;
                case ClipStatus.SystemActions.CopyDebugLogs:
                    e.Success = _CopyDebugLogs(false);
                    break;
                case ClipStatus.SystemActions.DeleteDebugLogs:
                    e.Success = _CopyDebugLogs(true);
                    break;
                case ClipStatus.SystemActions.GetRecordingExistStatus:
                {
                    bool[] recorded;
                    e.Success = _GetCamerasWithRecording(dvr_utilities, (int)e.InData[key], out recorded) && Array.IndexOf(recorded, true) > -1;
                    break;
                }
                case ClipStatus.SystemActions.GetCameraStatusVideoLoss:
                {
                    bool[] recorded;
                    e.Success = _GetCamerasWithRecording(dvr_utilities, (int)e.InData[key], out recorded);
                    bool[] enabled = dvr_utilities.GetCameraStatus();
                    List<int> lost = new List<int>();
                    for (int i = 0; i < enabled.Length && i < max; i++)
                    {
                        if (enabled[i] && !recorded[i])
                        {
                            lost.Add(i);
                        }
                    }
                    e.OutData[key] = lost.ToArray();
                    break;
                }
                default:
                    e.Success = false;
                    break;
            }
        }

        /// <summary>
        /// A text about this machine: name, operating system, processors and the free space of the
        /// drive holding the documents folder.
        /// </summary>
        private string _GetSystemInformation()
        {
            DriveInfo drive = new DriveInfo(Path.GetPathRoot(OperatingSystem.GetMyDocumentsFolder()));
            return "Machine Name : " + Environment.MachineName + Environment.NewLine +
                   "OS Version : " + Environment.OSVersion.ToString() + Environment.NewLine +
                   "Processors : " + Environment.ProcessorCount.ToString() + Environment.NewLine +
                   "Free Space : " + drive.AvailableFreeSpace.ToString() + " bytes on " + drive.Name;
        }

        /// <summary>
        /// Copies the debug log files into the documents folder, or deletes them with the copies
        /// made there.
        /// </summary>
        private bool _CopyDebugLogs(bool delete)
        {
            bool success = true;
            if (Directory.Exists(DebugLogging.LogFolder))
            {
                foreach (string file in Directory.GetFiles(DebugLogging.LogFolder))
                {
                    try
                    {
                        string copy = Path.Combine(OperatingSystem.GetMyDocumentsFolder(), Path.GetFileName(file));
                        if (delete)
                        {
                            File.Delete(copy);
                            File.Delete(file);
                        }
                        else
                            File.Copy(file, copy, true);
                    }
                    catch (Exception ex)
                    {
                        _debug_log.WriteToLog("Debug log " + file + " : " + ex.Message);
                        success = false;
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Connects a search to the DVR on this machine as its default user, and marks each camera
        /// that has images in an hour from hour_offset hours ago up to now. False when the search
        /// could not connect.
        /// </summary>
        private bool _GetCamerasWithRecording(DVRMainUtilities dvr_utilities, int hour_offset, out bool[] recorded)
        {
            recorded = new bool[32];
            bool success = false;
            UserInfo user = new UserManager().GetDefaultUser();
            if (user == null)
                return false;

            DivisHighLevelAPI divis = new DivisHighLevelAPI();
            divis.Initialize();
            DivisHighLevelAPI.ConnectionParameters connection = new DivisHighLevelAPI.ConnectionParameters();
            // One site key for every check: the SDK keeps a site per key, and a new key each time
            // (AddSite makes one up when it is empty) would use its sites up.
            connection.SiteKey = PROGRAM_NAME;
            connection.IPAddress = Properties.Settings.Default.DVRAddress;
            connection.GeneralPort = dvr_utilities.GetPortNumber(DVRMainUtilities.PortNames.Video);
            connection.Username = user.Name;
            connection.Password = user.Password;

            int site = divis.AddSite(connection);
            if (site > -1 && divis.ConnectSearch(site, user.Name, user.Password) == DivisHighLevelAPI.ConnectionStateInfo.LoginSuccess)
            {
                success = true;
                DateTime now = DateTime.Now;
                DateTime start = now.AddHours(-hour_offset);
                for (DateTime day = start.Date; day <= now.Date; day = day.AddDays(1))
                {
                    bool[,] hours;
                    if (divis.GetHoursWithImages(site, day, out hours) != DivisHighLevelAPI.ConnectionStateInfo.HourData)
                        continue;

                    for (int hour = 0; hour < hours.GetLength(0); hour++)
                    {
                        DateTime from = day.AddHours(hour);
                        if (from.AddHours(1) <= start || from > now)
                            continue;

                        for (int camera = 0; camera < hours.GetLength(1) && camera < recorded.Length; camera++)
                        {
                            recorded[camera] = recorded[camera] || hours[hour, camera];
                        }
                    }
                }
                divis.DisconnectSearch(site);
            }
            divis.UnInitialize();
            return success;
        }
        #endregion
    }
}
