using System;
using System.Collections.Generic;
using System.ServiceModel;
using SafeGuard.Utilities;
using SafeGuard.WCF;
using VideoClipBuilder.Common.UserInformation;

namespace VideoClipBuilder.Common.ServiceContract
{
    /// <summary>
    /// The video clip server's service: builds and their progress, file transfers, DVR settings
    /// and users. Object-typed data (BookmarkDetails.OtherData) may hold strings and ints.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(string))]
    [ServiceKnownType(typeof(int))]
    public interface IClipStatus : IServiceContractBase
    {
        #region Builds
        /// <summary>The builder reports a bookmark's progress.</summary>
        [OperationContract]
        void ProgressUpdate(ProgressDetails progress);
        /// <summary>The latest progress of a bookmark.</summary>
        [OperationContract]
        ProgressDetails GetStatus(string build_id);
        /// <summary>IDs of the bookmarks the server keeps.</summary>
        [OperationContract]
        string[] GetStatusList();
        /// <summary>Forgets a bookmark and its progress.</summary>
        [OperationContract]
        void DeleteBookmark(string id);
        /// <summary>Starts a build of a BookmarkDetails serialized with Binary.Serialize.</summary>
        [OperationContract]
        bool SubmitBuild(byte[] build_params);
        /// <summary>A kept bookmark by ID.</summary>
        [OperationContract]
        BookmarkDetails GetBookmark(string id);
        #endregion

        #region Server and DVR
        /// <summary>Asks the server to shut down.</summary>
        [OperationContract]
        bool ShutDownServer();
        /// <summary>Asks the server to restart the DVR's main program.</summary>
        [OperationContract]
        bool RestartDVRMain();
        /// <summary>Sets a camera's PTZ device.</summary>
        [OperationContract]
        bool SetCameraPTZInformation(int camera, PTZCameraTypeParameters ptz_params);
        /// <summary>A camera's PTZ device; false when it has none.</summary>
        [OperationContract]
        bool GetCameraPTZInformation(int camera, out PTZCameraTypeParameters ptz_params);
        /// <summary>Names of the PTZ types the DVR knows.</summary>
        [OperationContract]
        string[] GetSupportedPTZCameraTypes();
        /// <summary>Details of a PTZ type by index.</summary>
        [OperationContract]
        bool GetPTZTypeInformation(int type_index, out PTZCameraTypeParameters type_param);
        /// <summary>Renames a camera.</summary>
        [OperationContract]
        bool SetCameraName(int camera_number, string name);
        /// <summary>The server's major version.</summary>
        [OperationContract]
        int GetServerVersion();
        /// <summary>The server's minor version.</summary>
        [OperationContract]
        int GetServerVersionMinor();
        /// <summary>The VNC server's port, -1 when unknown.</summary>
        [OperationContract]
        int GetVNCPort();
        /// <summary>Sets the DVR's clock.</summary>
        [OperationContract]
        bool SetDVRTime(DateTime date_time);
        /// <summary>Sets the DVR's clock from its parts.</summary>
        [OperationContract]
        bool SetDVRTimeEx(int year, int month, int day, int hour, int minute, int second);
        /// <summary>The DVR's clock.</summary>
        [OperationContract]
        DateTime GetDVRTime();
        /// <summary>The DVR's clock as year, month, day, hour, minute, second.</summary>
        [OperationContract]
        int[] GetDVRTimeEx();
        /// <summary>Runs a file kept on the server; returns the error message.</summary>
        [OperationContract]
        string ExecuteFile(string filename);
        /// <summary>Number of cameras the DVR supports.</summary>
        [OperationContract]
        int GetMaximumSupportedCameras();
        /// <summary>Which cameras are enabled.</summary>
        [OperationContract]
        bool[] GetCameraEnabledStatus();
        /// <summary>Enables or disables the cameras.</summary>
        [OperationContract]
        bool SetCameraEnabledStatus(bool[] status);
        /// <summary>Copies the server's debug logs.</summary>
        [OperationContract]
        bool CopyDebugLogs();
        /// <summary>Deletes the server's debug logs.</summary>
        [OperationContract]
        bool DeleteDebugLogs();
        /// <summary>True when there is a recording in the last hour_offset hours.</summary>
        [OperationContract]
        bool RecordingExistsFromOffset(int hour_offset);
        /// <summary>Cameras with video loss in the last 24 hours.</summary>
        [OperationContract]
        int[] CamerasWithVideoLoss();
        /// <summary>Cameras with video loss in the last hour_offset hours.</summary>
        [OperationContract]
        int[] CamerasWithVideoLossEx(int hour_offset);
        /// <summary>The cameras' names.</summary>
        [OperationContract]
        string[] GetCameraNames();
        /// <summary>True when the server logs debug text.</summary>
        [OperationContract]
        bool GetServerDebugStatus();
        /// <summary>Turns the server's debug logging on or off.</summary>
        [OperationContract]
        void ToggleServerDebugStatus();
        /// <summary>Which cameras a display shows.</summary>
        [OperationContract]
        bool[] GetCameraOutputStatus(string display);
        /// <summary>Sets which cameras a display shows.</summary>
        [OperationContract]
        bool SetCameraOutputStatus(bool[] visible, string display);
        /// <summary>Which cameras alert on video loss.</summary>
        [OperationContract]
        bool[] GetVideoLossAlertStatus();
        /// <summary>Sets which cameras alert on video loss.</summary>
        [OperationContract]
        bool SetVideoLossAlertStatus(bool[] enabled);
        /// <summary>Each camera's frame rate setting.</summary>
        [OperationContract]
        int[] GetCameraFrameRate();
        /// <summary>Sets each camera's frame rate.</summary>
        [OperationContract]
        bool SetCameraFrameRate(int[] frame_rate);
        /// <summary>Each camera's resolution setting.</summary>
        [OperationContract]
        int[] GetCameraResolution();
        /// <summary>Sets each camera's resolution.</summary>
        [OperationContract]
        bool SetCameraResolution(int[] resolution);
        /// <summary>The server's system information, serialized with Binary.Serialize.</summary>
        [OperationContract]
        byte[] GetSystemInformation();
        #endregion

        #region Files
        /// <summary>Names of the files in the server's documents folder.</summary>
        [OperationContract]
        string[] GetFiles();
        /// <summary>Deletes a file of the server's documents folder.</summary>
        [OperationContract]
        bool DeleteFile(string filename);
        /// <summary>Starts writing a file to the server with its first chunk.</summary>
        [OperationContract]
        FindFirstInformation WriteFileFirst(string filename, byte[] data, bool overwrite, string optional_fileid, long file_size);
        /// <summary>Writes the next chunk of a file.</summary>
        [OperationContract]
        FindNextInformation WriteFileNext(string fileid, byte[] data);
        /// <summary>Sets the chunk size of the following reads.</summary>
        [OperationContract]
        void SetFileTransferBufferSize(string fileid, int buffer_size);
        /// <summary>Starts reading a file from the server; holds chunk 0.</summary>
        [OperationContract]
        FindFirstInformation ReadFileFirst(string filename, string optional_fileid);
        /// <summary>The chunk after the last one read.</summary>
        [OperationContract]
        FindNextInformation ReadFileNext(string fileid);
        /// <summary>The chunk at chunk_position (-1: the next one).</summary>
        [OperationContract(Name = "ReadFileNextAt")]
        FindNextInformation ReadFileNext(int chunk_position, string fileid);
        /// <summary>True when file_size bytes have been read.</summary>
        [OperationContract]
        bool IsReadComplete(string fileid, long file_size);
        /// <summary>True when file_size bytes have been written.</summary>
        [OperationContract]
        bool IsWriteComplete(string fileid, long file_size);
        /// <summary>Bytes read so far.</summary>
        [OperationContract]
        long GetReadLength(string fileid);
        /// <summary>Bytes written so far.</summary>
        [OperationContract]
        long GetWriteLength(string fileid);
        /// <summary>Ends a read.</summary>
        [OperationContract]
        void CloseRead(string fileid);
        /// <summary>Ends a write; delete removes the file.</summary>
        [OperationContract]
        void CloseWrite(string fileid, bool delete);
        #endregion

        #region Users
        /// <summary>True when the user may change settings.</summary>
        [OperationContract]
        bool UserManagemenIsAuthorizedForSettings(string username, string password);
        /// <summary>True when the user may move PTZ cameras.</summary>
        [OperationContract]
        bool UserManagemenIsAuthorizedForPTZ(string username, string password);
        /// <summary>True when the user may search recordings.</summary>
        [OperationContract]
        bool UserManagemenIsAuthorizedForSearch(string username, string password);
        /// <summary>The DVR's users.</summary>
        [OperationContract]
        List<UserInfo> UserManagementGetUsers();
        /// <summary>Adds a user.</summary>
        [OperationContract]
        bool UserManagementAdd(UserInfo user_info);
        /// <summary>Deletes a user.</summary>
        [OperationContract]
        bool UserManagementDelete(string username);
        /// <summary>Finds a user by name.</summary>
        [OperationContract]
        bool UserManagementExists(string name, out int index, out UserInfo userinfo);
        /// <summary>Replaces the user at index.</summary>
        [OperationContract]
        bool UserManagementUpdate(int index, UserInfo user_info);
        #endregion
    }
}
