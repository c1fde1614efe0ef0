using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using SafeGuard.Utilities;
using SafeGuard.Utilities.Logging;
using VideoClipBuilder.Common;
using VideoClipBuilder.Common.ServiceContract;
using UserInformation = VideoClipBuilder.Common.UserInformation;

namespace VideoClipServer
{
    /// <summary>
    /// The service contract for all status and miscellaneous calls available with the server
    /// </summary>
    [System.ServiceModel.ServiceBehaviorAttribute(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true, AddressFilterMode = AddressFilterMode.Any)]
    public class ClipStatus : IClipStatus, SafeGuard.WCF.IServiceContractBase
    {
        /// <summary>
        /// Delegate for receiving the clip status update via method
        /// </summary>
        public delegate void ClipStatusReceivedDelegate( object sender, ClipStatusEventArgs e );
        /// <summary>
        /// Delegate notification for receiving clip status updates
        /// </summary>
        public event ClipStatusReceivedDelegate ClipStatusReceived;

        /// <summary>
        /// Format for carrying status information
        /// </summary>
        public class ClipStatusEventArgs : EventArgs
        {
            /// <summary>
            /// Contains all progress information carried through the threading mechanism
            /// </summary>
            public ProgressDetails Progress { get; set; }
        }

        /// <summary>
        /// Receives the progress information from threaded tasks and packages them into the 
        /// appropriate format for notification
        /// </summary>
        /// <param name="progress"></param>
        public void ProgressUpdate( ProgressDetails progress )
        {
            _debug_log.WriteToLog( "RPC" );
            if ( ClipStatusReceived != null )
            {
                ClipStatusEventArgs args = new ClipStatusEventArgs();
                args.Progress = progress;
                ClipStatusReceived( this, args );
            }
        }

        /// <summary>
        /// Delegate for a get status request via method
        /// </summary>
        public delegate void GetStatusReceivedDelegate( object sender, GetStatusEventArgs e );
        /// <summary>
        /// Delegate notification for when a client is requesting progress information
        /// at a specific interval
        /// </summary>
        public event GetStatusReceivedDelegate GetStatusReceived;
        /// <summary>
        /// Event args for a requested status update
        /// </summary>
        public class GetStatusEventArgs : EventArgs
        {
            /// <summary>
            /// Contains all the relevant ID information being requested by clients
            /// </summary>
            public ProgressDetails Progress { get; set; }
            /// <summary>
            /// Sets up a default state
            /// </summary>
            public GetStatusEventArgs()
            {
                Progress = new ProgressDetails();
            }
        }

        /// <summary>
        /// Called by WCF clients to make a status of their task by an individual ID
        /// </summary>
        /// <param name="build_id"></param>
        public ProgressDetails GetStatus( string build_id )
        {
            _debug_log.WriteToLog( "RPC" );
            GetStatusEventArgs args = new GetStatusEventArgs();
            args.Progress.Success = false;
            args.Progress.StatusMessage = "Status Unknown";
            args.Progress.ID = build_id;

            if ( GetStatusReceived != null )
            {
                GetStatusReceived( this, args );
            }

            return args.Progress;
        }

        /// <summary>
        /// Event for requesting a bookmark to be deleted by its ID
        /// </summary>
        public event GetStatusReceivedDelegate DeleteBookmarkReceived;

        /// <summary>
        /// Specify a single bookmark ID to be deleted
        /// </summary>
        /// <param name="id"></param>
        public void DeleteBookmark( string id )
        {
            _debug_log.WriteToLog( "RPC" );
            if ( DeleteBookmarkReceived != null )
            {
                GetStatusEventArgs args = new GetStatusEventArgs();
                args.Progress.ID = id;
                DeleteBookmarkReceived( this, args );
            }
        }

        /// <summary>
        /// Delegate for a submit build request via method
        /// </summary>
        public delegate void SubmitBuildReceivedDelegate( object sender, SubmitBuildEventArgs e );
        /// <summary>
        /// Delegate notification for send a build request to start a new build
        /// </summary>
        public event SubmitBuildReceivedDelegate SubmitBuildReceived;
        /// <summary>
        /// Event args for carrying relevant information about a new build
        /// </summary>
        public class SubmitBuildEventArgs : EventArgs
        {
            /// <summary>
            /// All parameters associated with the build information
            /// </summary>
            public BookmarkDetails BuildParams { get; set; }
            /// <summary>
            /// The status of whether a build was started
            /// </summary>
            public bool Success { get; set; }
        }

        /// <summary>
        /// The types a build's bytes may hold: a BookmarkDetails and what it is made of
        /// </summary>
        private static readonly Type[] BUILD_PARAMS_TYPES = { typeof( BookmarkDetails ), typeof( BuildParameters ),
            typeof( SafeGuard.Utilities.UI.CaptionParameters ), typeof( System.Drawing.Size ), typeof( System.Drawing.Color ),
            typeof( SafeGuard.Server.Divis.DivisHighLevelAPI.ConnectionParameters ),
            typeof( SafeGuard.Server.Divis.DivisHighLevelAPI.ConnectionParameters.VideoClipServerInfo ),
            typeof( Dictionary<string, object> ), typeof( KeyValuePair<string, object> ), EqualityComparer<string>.Default.GetType() };

        /// <summary>
        /// Receives the call for starting a new build and is converted to a notification
        /// event
        /// </summary>
        /// <param name="build_params"></param>
        public bool SubmitBuild( byte[] build_params )
        {
            _debug_log.WriteToLog( "RPC" );
            SubmitBuildEventArgs args = new SubmitBuildEventArgs();
            if ( SubmitBuildReceived != null )
            {
                Binary.Serialize serialize = new Binary.Serialize();
                args.BuildParams = (BookmarkDetails)serialize.FromArray( build_params, BUILD_PARAMS_TYPES );
                if ( args.BuildParams != null )
                {
                    SubmitBuildReceived( this, args );
                }
                else
                {
                    args.Success = false;
                }
            }
            return args.Success;
        }

        /// <summary>
        /// Allows clients to verify the service is reachable
        /// </summary>
        public void Ping()
        {
        }

        /// <summary>
        /// Delegate for requesting a file to be executed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void ExecuteFileRequestDelegate( object sender, ExecuteFileEventArgs e );
        /// <summary>
        /// Event for allowing a user to request a file to be executed
        /// </summary>
        public event ExecuteFileRequestDelegate ExecuteFileRequest;

        /// <summary>
        /// Event argument that contains all information for determining the action result
        /// </summary>
        public class ExecuteFileEventArgs : EventArgs
        {
            /// <summary>
            /// The filename to execute
            /// </summary>
            public string Filename { get; set; }
            /// <summary>
            /// The error message if the action was not successful
            /// </summary>
            public string ErrorMessage { get; set; }
        }
        /// <summary>
        /// As simple an event as I can describe, there isn't any real detail worth storing here
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void RestartDVRMainRequestDelegate( object sender, RestartDVRMainEventArgs e );
        /// <summary>
        /// An event request for attempting to restart the main application
        /// </summary>
        public event RestartDVRMainRequestDelegate RestartDVRMainRequest;

        /// <summary>
        /// Information coming in and out from the delegate handler
        /// </summary>
        public class RestartDVRMainEventArgs : EventArgs
        {
            /// <summary>
            /// Was the request system to close DVRView successful
            /// </summary>
            public bool Success { get; set; }
            /// <summary>
            /// The message for which a failure occurred
            /// </summary>
            public string ErrorMessage { get; set; }
            /// <summary>
            /// Sets up a default state
            /// </summary>
            public RestartDVRMainEventArgs()
            {
                Success = false;
                ErrorMessage = string.Empty;
            }
        }

        /// <summary>
        /// An action to take place based on the request by the DVRView client
        /// </summary>
        public enum SystemActions
        {
            /// <summary>
            /// Rename the camera number based upon the data contained within the root package
            /// </summary>
            ChangeCameraName,
            /// <summary>
            /// Determine the active and inactive status for each camera number
            /// </summary>
            GetCameraEnabledStatus,
            SetCameraEnabledStatus ,
            /// <summary>
            /// Retrieve the actual number of cameras supported by the underlying system
            /// </summary>
            GetMaximumSupportedCameras,
            /// <summary>
            /// The current software version of DVRView on the Server
            /// </summary>
            Version,
            /// <summary>
            /// The current software minor version of DVRView on the server
            /// </summary>
            VersionMinor,
            /// <summary>
            /// The supported PTZ device types
            /// </summary>
            GetPTZTypes,
            /// <summary>
            /// Retrieve the supported features of a specific PTZ device type
            /// </summary>
            GetPTZTypeDetail,                
            /// <summary>
            /// Set the PTZ properties of a camera input
            /// </summary>
            SetCameraPTZInformation,
            /// <summary>
            /// Retrieve the PTZ configuration for a camera input
            /// </summary>
            GetCameraPTZInformation,
            /// <summary>
            /// Get the VNC Port of the server
            /// </summary>
            GetVNCPort,
            /// <summary>
            /// Set the DVR Time
            /// </summary>
            SetTime,
            /// <summary>
            /// Get the DVR Time
            /// </summary>
            GetTime,
            /// <summary>
            /// Shut down the _current_ server
            /// </summary>
            ShutdownServer,
            /// <summary>
            /// Get the display status for a specific camera view
            /// </summary>
            GetCameraOutputStatus,
            /// <summary>
            /// Set the display status for a specific camera view
            /// </summary>
            SetCameraOutputStatus,
            /// <summary>
            /// Get the detection status for video-loss per camera
            /// </summary>
            GetCameraVideoLossStatus,
            /// <summary>
            /// Set the detection status for a specific camera for video-loss
            /// </summary>
            SetCameraVideoLossStatus,
            /// <summary>
            /// Get the frame rate for each camera
            /// </summary>
            GetCameraFrameRate,
            SetCameraFrameRate,
            GetCameraResolution,
            SetCameraResolution,
            GetSystemInformation,
            CopyDebugLogs,
            DeleteDebugLogs,
            GetRecordingExistStatus,
            GetCameraStatusVideoLoss,
            GetCameraStatusInactive,
            GetCameraStatusActive,
            GetCameraNames,
            ToggleServerDebugLogging,
            GetServerDebugLoggingStatus
        }
        public class RequestSystemActionEventArgs : EventArgs 
        {
            public SystemActions Action { get; set; }
            public bool Success { get; set; }
            public string Message { get; set; }
            public Dictionary<string, object> InData { get; set; }
            public Dictionary<string, object> OutData { get; set; }
            public RequestSystemActionEventArgs()
            {
                Success = false;
                Message = string.Empty;
                InData = new Dictionary<string, object>();
                OutData = new Dictionary<string, object>();
            }
        }
        /// <summary>
        /// Delegate for a RequestSystemActionReceived event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void RequestSystemActionDelegate(object sender, RequestSystemActionEventArgs e);
        /// <summary>
        /// Generic event for when a RequestSystemAction is received
        /// </summary>
        public event RequestSystemActionDelegate RequestSystemAction;

        /// <summary>
        /// Request the server to shut down
        /// </summary>
        /// <returns></returns>
        public bool ShutDownServer()
        {
            _debug_log.WriteToLog("RPC");
            _debug_log.WriteToLog("Shutdown server request received");
            bool success = false;
            if (RequestSystemAction != null)
            {
                RequestSystemActionEventArgs args = new RequestSystemActionEventArgs();
                args.Action = SystemActions.ShutdownServer;
                RequestSystemAction(this, args);
                success = args.Success;
            }
            return success;
        }
        
        /// <summary>
        /// Notify the DVR main application to restart
        /// </summary>
        /// <returns></returns>
        public bool RestartDVRMain()
        {
            _debug_log.WriteToLog( "RPC" );
            bool success = false;
            if ( RestartDVRMainRequest != null )
            {
                RestartDVRMainEventArgs args = new RestartDVRMainEventArgs();
                RestartDVRMainRequest( this, args );
                success = args.Success;
            }
            return success;
        }

        /// <summary>
        /// Change the PTZ Type for a specified camera index
        /// </summary>
        /// <param name="camera"></param>
        /// <param name="ptz_params"></param>
        /// <returns></returns>
        public bool SetCameraPTZInformation( int camera, PTZCameraTypeParameters ptz_params )
        {
            _debug_log.WriteToLog( "RPC" );
            bool success = false;
            if ( RequestSystemAction != null )
            {
                RequestSystemActionEventArgs args = new RequestSystemActionEventArgs();
                args.Action = SystemActions.SetCameraPTZInformation;
                args.InData.Add( SystemActions.SetCameraPTZInformation.ToString(), ptz_params );
                args.InData.Add("camera", camera );
                RequestSystemAction( this, args );
                success = args.Success;
            }
            return success;
        }

        /// <summary>
        /// Get the PTZ Type information for a specified camera index
        /// </summary>
        /// <param name="camera"></param>
        /// <param name="ptz_params"></param>
        /// <returns></returns>
        public bool GetCameraPTZInformation( int camera, out PTZCameraTypeParameters ptz_params )
        {
            _debug_log.WriteToLog( "RPC" );
            bool success = false;
            ptz_params = null;
            if ( RequestSystemAction != null )
            {
                RequestSystemActionEventArgs args = new RequestSystemActionEventArgs();
                args.Action = SystemActions.GetCameraPTZInformation;
                args.InData.Add( "camera", camera );
                RequestSystemAction( this, args );
                success = args.Success;
                if ( success )
                {
                    ptz_params = ( PTZCameraTypeParameters )args.OutData[ SystemActions.GetCameraPTZInformation.ToString() ];
                }
            }
            return success;
        }

        /// <summary>
        /// Return the supported PTZ types that can be assigned to a camera
        /// </summary>
        /// <returns></returns>
        public string[] GetSupportedPTZCameraTypes()
        {
            _debug_log.WriteToLog( "RPC" );
            string[] available_ptz_types = new string[ 0 ];
            if ( RequestSystemAction != null )
            {
                RequestSystemActionEventArgs args = new RequestSystemActionEventArgs();
                args.Action = SystemActions.GetPTZTypes;
                RequestSystemAction( this, args );
                if ( args.Success )
                {
                    available_ptz_types = ( string[] )args.OutData[ SystemActions.GetPTZTypes.ToString() ];
                }
            }
            return available_ptz_types;
        }

        /// <summary>
        /// Return the type information for a specified index
        /// </summary>
        /// <param name="type_index"></param>
        /// <param name="type_param"></param>
        /// <returns></returns>
        public bool GetPTZTypeInformation( int type_index, out PTZCameraTypeParameters type_param )
        {
            _debug_log.WriteToLog( "RPC" );
            bool success = false;
            type_param = null;
            if ( RequestSystemAction != null )
            {
                RequestSystemActionEventArgs args = new RequestSystemActionEventArgs();
                args.Action = SystemActions.GetPTZTypeDetail;
                args.InData.Add( SystemActions.GetPTZTypeDetail.ToString(), type_index );
                RequestSystemAction( this, args );
                success = args.Success;
                if ( success )
                {
                    type_param = ( PTZCameraTypeParameters )args.OutData[ SystemActions.GetPTZTypeDetail.ToString() ];
                }
            }
            return success;
        }
        /// <summary>
        /// Notify the server to change the camera name for a specified index
        /// </summary>
        /// <param name="camera_number"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool SetCameraName( int camera_number, string name )
        {
            _debug_log.WriteToLog( "RPC" );
            bool success = false;
            if ( RequestSystemAction != null )
            {
                RequestSystemActionEventArgs args = new RequestSystemActionEventArgs();
                args.Action = SystemActions.ChangeCameraName;
                args.InData.Add( "camera", camera_number );
                args.InData.Add( "name", name );
                RequestSystemAction( this, args );
                success = args.Success;
            }
            return success;
        }
        /// <summary>
        /// Determine if there are any current tasks registered
        /// </summary>
        /// <returns></returns>
        public string[] GetStatusList()
        {
            _debug_log.WriteToLog( "RPC" );
            string[] id_list = new string[0];
            if ( GetStatusListReceived != null )
            {
                GetStatusListEventArgs args = new GetStatusListEventArgs();
                GetStatusListReceived( this, args );
                if ( args.ProgressID.Count > 0 )
                {
                    id_list = new string[ args.ProgressID.Count ];
                    args.ProgressID.CopyTo( id_list, 0 );
                }
            }
            return id_list;
        }

        public delegate void GetStatusListReceivedDelegate( object sender, GetStatusListEventArgs e );
        public event GetStatusListReceivedDelegate GetStatusListReceived;

        /// <summary>
        /// Event args for carrying the IDs of all registered tasks
        /// </summary>
        public class GetStatusListEventArgs : EventArgs
        {
            /// <summary>
            /// The IDs of all registered tasks
            /// </summary>
            public List<string> ProgressID { get; set; }
            public GetStatusListEventArgs()
            {
                ProgressID = new List<string>();
            }
        }

        /// <summary>
        /// Get a single bookmark based upon the given Id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public BookmarkDetails GetBookmark(string id)
        {
            _debug_log.WriteToLog("RPC");
            BookmarkDetails details = null;
            if (GetBookmarkReceived != null)
            {
                details = new BookmarkDetails();
                details.ID = id;
                GetBookmarkReceived(this, ref details);
            }
            return details;
        }

        /// <summary>
        /// Event for requesting the build parameters for a build already done 
        /// </summary>
        public event GetBookmarkReceivedDelegate GetBookmarkReceived;
        /// <summary>
        /// Delegate for requesting the build parameters of a build already done
        /// </summary>
        public delegate void GetBookmarkReceivedDelegate( object sender, ref BookmarkDetails bookmark );

        /// <summary>
        /// Delegate for requesting the application storage folder
        /// </summary>
        public delegate void GetApplicationStorageDelegate( object sender, GetApplicationStorageEventArgs e );
        /// <summary>
        /// Event for requesting the application storage folder
        /// </summary>
        public event GetApplicationStorageDelegate GetApplicationStorage;
        /// <summary>
        /// Event args for carrying the application storage folder
        /// </summary>
        public class GetApplicationStorageEventArgs : EventArgs
        {
            /// <summary>
            /// The folder used for application storage
            /// </summary>
            public string Folder { get; set; }
        }

        /// <summary>
        /// Retrieve the major version of the server
        /// </summary>
        /// <returns></returns>
        public int GetServerVersion()
        {
            _debug_log.WriteToLog( "RPC" );
            int version = 0;
            if ( RequestSystemAction != null )
            {
                RequestSystemActionEventArgs args = new RequestSystemActionEventArgs();
                args.Action = SystemActions.Version;
                RequestSystemAction( this, args );
                if ( args.OutData.ContainsKey( SystemActions.Version.ToString() ) )
                {
                    version = ( int )args.OutData[ SystemActions.Version.ToString() ];
                }
            }
            return version;
        }

        /// <summary>
        /// Retrieve the minor version of the server
        /// </summary>
        /// <returns></returns>
        public int GetServerVersionMinor()
        {
            _debug_log.WriteToLog( "RPC" );
            int version = 0;
            if ( RequestSystemAction != null )
            {
                RequestSystemActionEventArgs args = new RequestSystemActionEventArgs();
                args.Action = SystemActions.VersionMinor;
                RequestSystemAction( this, args );
                if ( args.OutData.ContainsKey( SystemActions.VersionMinor.ToString() ) )
                {
                    version = ( int )args.OutData[ SystemActions.VersionMinor.ToString() ];
                }
            }
            return version;
        }

        /// <summary>
        /// Retrieve the network vnc port assigned to the video clip server
        /// </summary>
        /// <returns></returns>
        public int GetVNCPort()
        {
            _debug_log.WriteToLog( "RPC" );
            int port = -1;
            if ( RequestSystemAction != null )
            {
                RequestSystemActionEventArgs args = new RequestSystemActionEventArgs();
                args.Action = SystemActions.GetVNCPort;
                RequestSystemAction( this, args );
                if ( args.OutData.ContainsKey( SystemActions.GetVNCPort.ToString() ) )
                {
                    port = ( int )args.OutData[ SystemActions.GetVNCPort.ToString() ];
                }
            }
            return port;
        }

        /// <summary>
        /// Set the date and time on the DVR with the supplied settings
        /// </summary>
        /// <param name="date_time"></param>
        /// <returns></returns>
        public bool SetDVRTime( DateTime date_time )
        {
            _debug_log.WriteToLog( "RPC" );
            bool success = false;
            if ( RequestSystemAction != null )
            {
                RequestSystemActionEventArgs args = new RequestSystemActionEventArgs();
                args.Action = SystemActions.SetTime;
                args.InData.Add( SystemActions.SetTime.ToString(), date_time );
                RequestSystemAction( this, args );
                success = args.Success;
            }
            return success;
        }

        /// <summary>
        /// Set the date and time on the DVR with the supplied settings
        /// </summary>
        /// <returns></returns>
        public bool SetDVRTimeEx( int year, int month, int day, int hour, int minute, int second )
        {
            _debug_log.WriteToLog( "RPC" );
            return SetDVRTime( new DateTime( year, month, day, hour, minute, second ) );
        }

        /// <summary>
        /// Retrieve the date and time from the DVR and return it to the requested client
        /// </summary>
        /// <returns></returns>
        public DateTime GetDVRTime()
        {
            _debug_log.WriteToLog( "RPC" );
            DateTime date_time = DateTime.Now;
            if ( RequestSystemAction != null )
            {
                RequestSystemActionEventArgs args = new RequestSystemActionEventArgs();
                args.Action = SystemActions.GetTime;
                RequestSystemAction( this, args );
                date_time = ( DateTime )args.OutData[ SystemActions.GetTime.ToString() ];
            }
            return date_time;
        }

        /// <summary>
        /// Retrieve the date and time from the DVR and return it to the requested client
        /// </summary>
        /// <returns></returns>
        public int[] GetDVRTimeEx()
        {
            _debug_log.WriteToLog( "RPC" );
            int[] date_time = new int[ 6 ];
            DateTime current_time = GetDVRTime();

            date_time[ 0 ] = current_time.Year;
            date_time[ 1 ] = current_time.Month;
            date_time[ 2 ] = current_time.Day;
            date_time[ 3 ] = current_time.Hour;
            date_time[ 4 ] = current_time.Minute;
            date_time[ 5 ] = current_time.Second;
            
            return date_time;
        }

        /// <summary>
        /// Try to execute the request file
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public string ExecuteFile( string filename )
        {
            _debug_log.WriteToLog( "RPC" );
            string message = "ERROR UNKNOWN : Failed to start file, " + filename;

            if ( ExecuteFileRequest != null )
            {
                ExecuteFileEventArgs args = new ExecuteFileEventArgs();
                args.Filename = _ParseFilename(filename);
                ExecuteFileRequest( this, args );
                message = args.ErrorMessage;
            }
            return message;
        }

        /// <summary>
        /// Places the file name into the application storage folder when it starts with "%appdata%",
        /// otherwise into "My Documents"
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        private string _ParseFilename( string filename )
        {
            string folder = string.Empty;
            if ( filename.StartsWith( "%appdata%" ) && GetApplicationStorage != null )
            {
                GetApplicationStorageEventArgs args = new GetApplicationStorageEventArgs();
                GetApplicationStorage( this, args );
                folder = args.Folder;
            }
            if ( string.IsNullOrEmpty( folder ) )
            {
                folder = OperatingSystem.GetMyDocumentsFolder();
            }
            filename = System.IO.Path.Combine( folder, System.IO.Path.GetFileName( filename ) );
            return filename;
        }

        /// <summary>
        /// Delegate for requesting binary file length information
        /// </summary>
        ///  <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void FileProgressDelegate( object sender, FileProgressEventArgs e );
        /// <summary>
        /// Event used for getting file length information
        /// </summary>
        public event FileProgressDelegate FileProgress;

        /// <summary>
        /// Data transfer event args for reading or writing a file
        /// </summary>
        public class FileProgressEventArgs : EventArgs
        {
            public string Filename { get; set; }
            public string FileID { get; set; }
            public long FileSize { get; set; }
            public long LengthTransferred { get; set; }

            public bool Success { get; set; }
            public string ErrorMessage { get; set; }
        }
        
        /// <summary>
        /// Binary Transfer object for sending and receiving files as well as binary data
        /// </summary>
        private BinaryFileTransfer _file_transfer = new BinaryFileTransfer();

        /// <summary>
        /// Called by clients wishing to write a binary file to the server
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="data"></param>
        /// <param name="overwrite"></param>
        /// <returns></returns>
        public FindFirstInformation WriteFileFirst( string filename, byte[] data, bool overwrite, string optional_fileid, long file_size )
        {
            _debug_log.WriteToLog( "RPC" );
            filename = _ParseFilename(filename);

            FindFirstInformation first = _file_transfer.WriteFirst( filename, data, overwrite, optional_fileid, file_size );
            if ( FileProgress != null )
            {
                FileProgressEventArgs args = new FileProgressEventArgs();
                args.FileID = first.FindID;
                args.Filename = filename;
                args.FileSize = first.FileSize;
                args.LengthTransferred = _file_transfer.GetWriteLength( first.FindID );
                args.Success = first.Success;
                args.ErrorMessage = first.ErrorMessage;
                FileProgress( this, args );
            }
            return first;
        }
        /// <summary>
        /// Called by clients to send the subsequent chunks of a file being sent
        /// </summary>
        /// <param name="fileid"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public FindNextInformation WriteFileNext( string fileid, byte[] data )
        {
            _debug_log.WriteToLog( "RPC" );
            FindNextInformation next = _file_transfer.WriteNext( fileid, data );
            if ( FileProgress != null )
            {
                FileProgressEventArgs args = new FileProgressEventArgs();
                args.FileID = fileid;
                args.Filename = string.Empty;
                args.FileSize = 0;
                args.LengthTransferred = _file_transfer.GetWriteLength( fileid );
                args.Success = next.Success;
                args.ErrorMessage = next.ErrorMessage;
                FileProgress( this, args );
            }
            return next;
        }

        /// <summary>
        /// Set the buffer size for the current file transfer being performed
        /// </summary>
        /// <param name="fileid"></param>
        /// <param name="buffer_size"></param>
        public void SetFileTransferBufferSize( string fileid, int buffer_size )
        {
            _file_transfer.SetFileTransferBufferSize( fileid, buffer_size );
        }
        /// <summary>
        /// Called by clients wishing to read a file from the server
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public FindFirstInformation ReadFileFirst( string filename, string optional_fileid )
        {
            _debug_log.WriteToLog( "RPC" );
            _debug_log.WriteToLog( "Initial Read, filename : " + filename + ", id : " + optional_fileid );
            filename = CheckFileNameForPath(filename);
            _debug_log.WriteToLog( "Starting _file_transfer.ReadFirst" );
            FindFirstInformation first = _file_transfer.ReadFirst( filename, optional_fileid );
            _debug_log.WriteToLog( "Finished _file_transfer.ReadFirst" );
            _debug_log.WriteToLog( "Chunks : " + first.Chunks.ToString() );
            if ( FileProgress != null )
            {
                _debug_log.WriteToLog( "id:" + first.FindID + ", success:" + first.Success.ToString() + filename );
                FileProgressEventArgs args = new FileProgressEventArgs();
                args.FileID = first.FindID;
                args.Filename = filename;
                args.FileSize = first.FileSize;
                _debug_log.WriteToLog( "starting _file_transfer.GetReadLength" );
                args.LengthTransferred = _file_transfer.GetReadLength( first.FindID );
                _debug_log.WriteToLog( "findished _file_transfer.GetReadLength" );
                args.Success = first.Success;
                args.ErrorMessage = first.ErrorMessage;
                _debug_log.WriteToLog( "id:" + first.FindID + ", bytes transferred:" + args.LengthTransferred.ToString() );
                if ( args.Success == false )
                {
                    _debug_log.WriteToLog( "id:" + first.FindID + ", error:" + args.ErrorMessage );
                }
                
                FileProgress( this, args );
                _debug_log.WriteToLog( "Return from FileProgress delegate" );
            }
            return first;
        }

        

        /// <summary>
        /// Called by clients wishing to read a subsequent portion of file from the server
        /// </summary>
        /// <param name="fileid"></param>
        /// <returns></returns>
        public FindNextInformation ReadFileNext( string fileid )
        {
            return ReadFileNext(-1, fileid);//allow server to assume chunk
        }

        public FindNextInformation ReadFileNext(int chunk_position, string fileid)
        {
            _debug_log.WriteToLog("RPC");
            _debug_log.WriteToLog("Starting _file_transfer.ReadNext");
            FindNextInformation next = _file_transfer.ReadNext(chunk_position, fileid );
            _debug_log.WriteToLog("Ending _file_transfer.ReadNext");
            if (FileProgress != null)
            {
                FileProgressEventArgs args = new FileProgressEventArgs();
                args.FileID = fileid;
                args.Filename = string.Empty;
                args.FileSize = 0;
                _debug_log.WriteToLog("Starting _file_transfer.GetReadLength");
                args.LengthTransferred = _file_transfer.GetReadLength(fileid);
                _debug_log.WriteToLog("Ending _file_transfer.GetReadLength");
                args.Success = next.Success;
                args.ErrorMessage = next.ErrorMessage;
                _debug_log.WriteToLog("id:" + args.FileID + ", success:" + args.Success.ToString() + ", bytes transferred:" + args.LengthTransferred.ToString());
                if (args.Success == false)
                {
                    _debug_log.WriteToLog("id:" + args.FileID + ", error:" + args.ErrorMessage);
                }
                FileProgress(this, args);
                _debug_log.WriteToLog("Return from FileProgress delegate");
            }
            return next;
        }
        /// <summary>
        /// Checks to see if reading the client attempting to read file is complete
        /// </summary>
        /// <param name="fileid"></param>
        /// <returns></returns>
        public bool IsReadComplete( string fileid,long file_size )
        {
            _debug_log.WriteToLog( "RPC" );
            return _file_transfer.IsReadComplete( fileid, file_size );
        }

        /// <summary>
        /// Checks to see if a client is finished writing a file
        /// </summary>
        /// <param name="fileid"></param>
        public bool IsWriteComplete( string fileid, long file_size )
        {
            _debug_log.WriteToLog( "RPC" );
            return _file_transfer.IsWriteComplete( fileid, file_size );
        }

        /// <summary>
        /// Called by the client to verify how much of a file has been transferred from the server
        /// </summary>
        /// <param name="fileid"></param>
        /// <returns></returns>
        public long GetReadLength( string fileid )
        {
            _debug_log.WriteToLog( "RPC" );
            return _file_transfer.GetReadLength( fileid );
        }

        /// <summary>
        /// Called by clients to verify how much of a file has been sent to the server
        /// </summary>
        /// <param name="fileid"></param>
        /// <returns></returns>
        public long GetWriteLength( string fileid )
        {
            _debug_log.WriteToLog( "RPC" );
            return _file_transfer.GetWriteLength( fileid );
        }
        /// <summary>
        /// Closes off the read stream for a specific file read access
        /// </summary>
        /// <param name="fileid"></param>
        public void CloseRead( string fileid )
        {
            _debug_log.WriteToLog( "RPC" );
            _file_transfer.CloseRead(fileid);
        }

        /// <summary>
        /// Closes off the write stream of a specific write task
        /// </summary>
        /// <param name="fileid"></param>
        /// <param name="delete"></param>
        public void CloseWrite( string fileid, bool delete )
        {
            _debug_log.WriteToLog( "RPC" );
            _file_transfer.CloseWrite( fileid, delete );
        }

        /// <summary>
        /// Checks the specified filename for path information, if not found it will assume a path
        /// of "My Documents" and keep only the name's last part
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        private string CheckFileNameForPath( string filename )
        {
            if ( !string.IsNullOrEmpty( filename ) && System.IO.Path.GetPathRoot( filename ) == string.Empty )
            {
                filename = System.IO.Path.Combine( OperatingSystem.GetMyDocumentsFolder(), System.IO.Path.GetFileName( filename ) );
            }
            return filename;
        }

        public int GetMaximumSupportedCameras() 
        {
            _debug_log.WriteToLog( "RPC" );
            int max_cameras = 0;
            if ( RequestSystemAction != null )
            {
                RequestSystemActionEventArgs args = new RequestSystemActionEventArgs();
                args.Action = SystemActions.GetMaximumSupportedCameras;
                RequestSystemAction( this, args );
                if ( args.Success )
                {
                    max_cameras = ( int )args.OutData[ SystemActions.GetMaximumSupportedCameras.ToString() ];
                }
            }
            return max_cameras;
        }

        /// <summary>
        /// Determine which cameras are enabled and disabled
        /// </summary>
        /// <returns></returns>
        public bool[] GetCameraEnabledStatus()
        {
            _debug_log.WriteToLog("RPC");
            bool[] cameras = new bool[0];
            if (RequestSystemAction != null)
            {
                RequestSystemActionEventArgs args = new RequestSystemActionEventArgs();
                args.Action = SystemActions.GetCameraEnabledStatus;
                RequestSystemAction(this, args);
                if (args.Success)
                {
                    cameras = (bool[])args.OutData[SystemActions.GetCameraEnabledStatus.ToString()];
                }
            }
            return cameras;
        }
        public bool SetCameraEnabledStatus( bool [] status )
        {
            _debug_log.WriteToLog("RPC");
            bool success = false;
            if (RequestSystemAction != null)
            {
                RequestSystemActionEventArgs args = new RequestSystemActionEventArgs();
                args.Action = SystemActions.SetCameraEnabledStatus;
                args.InData.Add(SystemActions.SetCameraEnabledStatus.ToString(), status );
                RequestSystemAction(this, args);
                success = args.Success;
            }
            return success;
        }

        /// <summary>
        /// Copy the debug logs on the server
        /// </summary>
        /// <returns></returns>
        public bool CopyDebugLogs()
        {
            _debug_log.WriteToLog("RPC");
            bool success = false;
            if (RequestSystemAction != null)
            {
                RequestSystemActionEventArgs args = new RequestSystemActionEventArgs();
                args.Action = SystemActions.CopyDebugLogs;
                RequestSystemAction(this, args);
                success = args.Success;
            }
            return success;
        }

        /// <summary>
        /// Delete the debug logs on the server
        /// </summary>
        /// <returns></returns>
        public bool DeleteDebugLogs()
        {
            _debug_log.WriteToLog("RPC");
            bool success = false;
            if (RequestSystemAction != null)
            {
                RequestSystemActionEventArgs args = new RequestSystemActionEventArgs();
                args.Action = SystemActions.DeleteDebugLogs;
                RequestSystemAction(this, args);
                success = args.Success;
            }
            return success;
        }

        /// <summary>
        /// Determine if a recording exists for a time span from the current time spanning the specified hour offset, where a valid
        /// recording exists return true, otherwise false
        /// </summary>
        /// <param name="hour_offset"></param>
        /// <returns></returns>
        public bool RecordingExistsFromOffset( int hour_offset )
        {
            _debug_log.WriteToLog("RPC");
            bool success = false;
            if (RequestSystemAction != null)
            {
                RequestSystemActionEventArgs args = new RequestSystemActionEventArgs();
                args.Action = SystemActions.GetRecordingExistStatus;
                args.InData.Add(SystemActions.GetRecordingExistStatus.ToString(), hour_offset );
                RequestSystemAction(this, args);
                success = args.Success;
            }
            return success;
        }

        /// <summary>
        /// For backwards compatibility support the default 'hour_offset' of 24 hours
        /// </summary>
        /// <returns></returns>
        public int[] CamerasWithVideoLoss()
        {
            return CamerasWithVideoLossEx( 24 );
        }
        
        /// <summary>
        /// Retrieve a list of cameras which have had video-loss over a specified time span, which is computed by 
        /// span = now - hour_offset, 
        /// </summary>
        /// <returns></returns>
        public int[] CamerasWithVideoLossEx( int hour_offset )
        {
            _debug_log.WriteToLog("RPC");
            int[] cameras = new int[0];
            if (RequestSystemAction != null)
            {
                RequestSystemActionEventArgs args = new RequestSystemActionEventArgs();
                args.Action = SystemActions.GetCameraStatusVideoLoss;
                args.InData.Add(SystemActions.GetCameraStatusVideoLoss.ToString(), hour_offset);
                RequestSystemAction(this, args);
                if (args.Success)
                {
                    cameras = (int[])args.OutData[SystemActions.GetCameraStatusVideoLoss.ToString()];
                }
            }
            return cameras;
        }

        /// <summary>
        /// Get the list of set camera names
        /// </summary>
        /// <returns></returns>
        public string[] GetCameraNames()
        {
            _debug_log.WriteToLog("RPC");
            string[] cameras = new string[0];
            if (RequestSystemAction != null)
            {
                RequestSystemActionEventArgs args = new RequestSystemActionEventArgs();
                args.Action = SystemActions.GetCameraNames;
                RequestSystemAction(this, args);
                if (args.Success)
                {
                    cameras = (string[])args.OutData[SystemActions.GetCameraNames.ToString()];
                }
            }
            return cameras;
        }

        /// <summary>
        /// Get the current server debug status for logging, true for performing logging , otherwise false for no logging
        /// </summary>
        /// <returns></returns>
        public bool GetServerDebugStatus()
        {
            _debug_log.WriteToLog("RPC");
            bool success = false;
            if (RequestSystemAction != null)
            {
                RequestSystemActionEventArgs args = new RequestSystemActionEventArgs();
                args.Action = SystemActions.GetServerDebugLoggingStatus;
                RequestSystemAction(this, args);
                if (args.Success)
                {
                    success = (bool)args.OutData[SystemActions.GetServerDebugLoggingStatus.ToString()];
                }
            }
            return success;
        }

        /// <summary>
        /// Toggle the debug logging on the server
        /// </summary>
        public void ToggleServerDebugStatus()
        {
            _debug_log.WriteToLog("RPC");
            if (RequestSystemAction != null)
            {
                RequestSystemActionEventArgs args = new RequestSystemActionEventArgs();
                args.Action = SystemActions.ToggleServerDebugLogging;
                RequestSystemAction(this, args);
            }
        }

        /// <summary>
        /// Determines the show status of a display (0 through 8) for eight cameras
        /// </summary>
        /// <param name="display"></param>
        /// <returns></returns>
        public bool[] GetCameraOutputStatus(string display)
        {
            bool[] status = new bool[0];
            if (RequestSystemAction != null)
            {
                RequestSystemActionEventArgs args = new RequestSystemActionEventArgs();
                args.Action = SystemActions.GetCameraOutputStatus;
                args.InData.Add(SystemActions.GetCameraOutputStatus.ToString(), display );
                RequestSystemAction(this, args);
                if (args.Success)
                {
                    status = (bool[])args.OutData[SystemActions.GetCameraOutputStatus.ToString()];
                }
            }
            return status;
        }

        public bool SetCameraOutputStatus(bool [] visible, string display)
        {
            bool success = false;
            if (RequestSystemAction != null)
            {
                RequestSystemActionEventArgs args = new RequestSystemActionEventArgs();
                args.Action = SystemActions.SetCameraOutputStatus;
                args.InData.Add(SystemActions.SetCameraOutputStatus.ToString(), visible );
                args.InData.Add("display", display);
                RequestSystemAction(this, args);
                success = args.Success;
            }
            return success;
        }

        public bool[] GetVideoLossAlertStatus()
        {
            bool[] status = new bool[0];
            if (RequestSystemAction != null)
            {
                RequestSystemActionEventArgs args = new RequestSystemActionEventArgs();
                args.Action = SystemActions.GetCameraVideoLossStatus;
                RequestSystemAction(this, args);
                if (args.Success)
                {
                    status = (bool[])args.OutData[SystemActions.GetCameraVideoLossStatus.ToString()];
                }
            }
            return status;
        }

        public bool SetVideoLossAlertStatus(bool [] enabled)
        {
            bool success = false;
            if (RequestSystemAction != null)
            {
                RequestSystemActionEventArgs args = new RequestSystemActionEventArgs();
                args.Action = SystemActions.SetCameraVideoLossStatus;
                args.InData.Add(SystemActions.SetCameraVideoLossStatus.ToString(), enabled );
                RequestSystemAction(this, args);
                success = args.Success;
            }
            return success;
        }

        public int[] GetCameraFrameRate()
        {
            int[] rate = new int[0];
            if (RequestSystemAction != null)
            {
                RequestSystemActionEventArgs args = new RequestSystemActionEventArgs();
                args.Action = SystemActions.GetCameraFrameRate;
                RequestSystemAction(this, args);
                if (args.Success)
                {
                    rate = (int[])args.OutData[SystemActions.GetCameraFrameRate.ToString()];
                }
            }
            return rate;
        }

        public bool SetCameraFrameRate(int [] frame_rate)
        {
            bool success = false;
            if (RequestSystemAction != null)
            {
                RequestSystemActionEventArgs args = new RequestSystemActionEventArgs();
                args.Action = SystemActions.SetCameraFrameRate;
                args.InData.Add(SystemActions.SetCameraFrameRate.ToString(), frame_rate );
                RequestSystemAction(this, args);
                success = args.Success;
            }
            return success;
        }
        public int[] GetCameraResolution()
        {
            int[] resolution = new int[0];
            if (RequestSystemAction != null)
            {
                RequestSystemActionEventArgs args = new RequestSystemActionEventArgs();
                args.Action = SystemActions.GetCameraResolution;
                RequestSystemAction(this, args);
                if (args.Success)
                {
                    resolution = (int[])args.OutData[SystemActions.GetCameraResolution.ToString()];
                }
            }
            return resolution;
        }

        public bool SetCameraResolution(int[] resolution)
        {
            bool success = false;
            if (RequestSystemAction != null)
            {
                RequestSystemActionEventArgs args = new RequestSystemActionEventArgs();
                args.Action = SystemActions.SetCameraResolution;
                args.InData.Add(SystemActions.SetCameraResolution.ToString(), resolution );
                RequestSystemAction(this, args);
                success = args.Success;
            }
            return success;
        }

        public byte[] GetSystemInformation()
        {
            _debug_log.WriteToLog("RPC");
            byte[] data = new byte[0];
            if (RequestSystemAction != null)
            {
                RequestSystemActionEventArgs args = new RequestSystemActionEventArgs();
                args.Action = SystemActions.GetSystemInformation;
                RequestSystemAction(this, args);
                data = ( byte [] )args.OutData[ SystemActions.GetSystemInformation.ToString() ];
            }
            return data;
        }

        public string[] GetFiles()
        {
            _debug_log.WriteToLog("RPC");
            string[] files = new string[0];
            try
            {
                files = System.IO.Directory.GetFiles(OperatingSystem.GetMyDocumentsFolder());
                for (int index = 0; index < files.Length; ++index)
                {
                    files[index] = System.IO.Path.GetFileName(files[index]);
                }
            }
            catch (Exception)
            {
            }

            return files;
        }

        public bool DeleteFile(string filename)
        {
            _debug_log.WriteToLog("RPC");
            bool result = true;
            try
            {
                System.IO.File.Delete(System.IO.Path.Combine(OperatingSystem.GetMyDocumentsFolder(), System.IO.Path.GetFileName(filename)));
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }
	#region USER_MANAGEMENT
        private const string CATEGORY_USERMANAGEMENT = "User Management";
        private DebugLogging _debug_log = new DebugLogging();
        private string _errormessage;

        /// <summary>
        /// Logs debug messages to the console and text file if enabled
        /// </summary>
        public bool LogDebugInformation
        {
            get
            {
                return _debug_log.TextFileLoggingEnabled;
            }
            set
            {
                _debug_log.TextFileLoggingEnabled = value;
            }
        }

		public bool UserManagemenIsAuthorizedForSettings(string username, string password)
		{
            _debug_log.WriteToLog("RPC");
			_errormessage = string.Empty;
			UserInformation.UserAuthority required_authority = new UserInformation.UserAuthority();
			required_authority.Settings = true;
            UserManager um = new UserManager();
            return um.IsAuthorized( username, password, required_authority );
        }

        public bool UserManagemenIsAuthorizedForPTZ( string username, string password )
        {
            _debug_log.WriteToLog("RPC");
            _errormessage = string.Empty;
            UserInformation.UserAuthority required_authority = new UserInformation.UserAuthority();
            required_authority.PTZControl = true;
            UserManager um = new UserManager();
            return um.IsAuthorized( username, password, required_authority );
        }

        public bool UserManagemenIsAuthorizedForSearch( string username, string password )
        {
            _debug_log.WriteToLog("RPC");
            _errormessage = string.Empty;
            UserInformation.UserAuthority required_authority = new UserInformation.UserAuthority();
            required_authority.Search = true;
            UserManager um = new UserManager();
            return um.IsAuthorized( username, password, required_authority );
        }

		public List<UserInformation.UserInfo> UserManagementGetUsers()
		{
            _debug_log.WriteToLog("RPC");
			_errormessage = string.Empty;
			List<UserInformation.UserInfo> list = new List<UserInformation.UserInfo>();
            UserManager um = new UserManager();
            ArrayList users = um.GetUsers();
			foreach (UserInformation.UserInfo ui in users)
			{
				list.Add( ui );
			}
			return list;
		}

		public bool UserManagementAdd(UserInformation.UserInfo user_info)
		{
            _debug_log.WriteToLog("RPC");
			_errormessage = string.Empty;
			bool result = false;
			UserManager um = new UserManager();
			result = um.Add( user_info );
			if ( result == false )
			{
				_errormessage = um.Message;
			}
			else
			{
				_errormessage = "User added successfully";
			}
			return result;
		}

		public bool UserManagementDelete(string username)
		{
            _debug_log.WriteToLog("RPC");
			_errormessage = string.Empty;
			bool result = false;
            UserManager um = new UserManager();
            result = um.Delete( username );
			if ( result == false )
			{
				_errormessage = um.Message;
			}
			else
			{
				_errormessage = "User deleted successfully.";
			}
			return result;
		}
		public bool UserManagementExists(string name, out int index, out UserInformation.UserInfo userinfo)
		{
            _debug_log.WriteToLog("RPC");
			_errormessage = string.Empty;
			bool result = false;
			index = 0;
			userinfo = null;
            UserManager um = new UserManager();
            result = um.Exists( name, out index, out userinfo );
			if (result == false)
			{
				_errormessage = um.Message;
			}
			else
			{
				_errormessage = "User Found";
			}
			return result;
		}
		public bool UserManagementUpdate(int index, UserInformation.UserInfo user_info)
		{
            _debug_log.WriteToLog("RPC");
			_errormessage = string.Empty;
			bool result = false;
            UserManager um = new UserManager();
            result = um.Update( index, user_info );
			if ( result == false )
			{
				_errormessage = um.Message;
			}
			else
			{
				_errormessage = "User updated successfully";
			}
			return result;
		}
	#endregion
	}
}
