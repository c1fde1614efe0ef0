using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace SafeGuard.Server.Divis
{
    /// <summary>
    /// Every import below loads the library from this path. It begins with a backslash, so Windows
    /// resolves it from the root of the current drive, not from the application folder.
    /// </summary>
    public class DivisLowLevelAPI
    {
        // DLL Location
        private const string DLL_LOCATION = @"\DivisH264\MFCDivisNetH264.dll";

        //------------------------------------------------------------
        // Enumeration declaration
        //------------------------------------------------------------
        public struct _RELAYHEADER_PARAMS_DIVIS
        {
            /// <summary>
            /// The native layout always reserves 16 relay slots and 32 sensor slots, whatever
            /// counts are passed to Init.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public int[] bRelay;  // This value contains 0 or 1
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]        
            public int[] bSensor; // This value contains 0 or 1

            /// <summary>
            /// Using specified number of cameras, allocate arrays.
            /// </summary>
            public void Init(int relay_count, int sensor_count)
            {
                // The lengths come from the arguments, not from the SizeConst values above. Use 16
                // and 32 here if the struct will be marshalled.
                bRelay = new int[relay_count];
                bSensor = new int[sensor_count];
            }
        }

        /// <summary>
        /// Only RETURNAUTH_SUCCESS means authorised. ERROR and NOLOGIN are negative, so a simple
        /// non-zero test would wrongly treat them as success.
        /// </summary>
        public enum _RETURNAUTH
        {
            RETURNAUTH_SUCCESS = 1,
            RETURNAUTH_ERROR = -2,
            RETURNAUTH_NOAUTH = 0,
            RETURNAUTH_NOLOGIN = -1
        }

        /// <summary>
        /// Values count up from 1 in declaration order: MOVE_W = 7, ZOOM_PLUS = 10, POWER_RIGHT =
        /// 16, PRESET = 18. Inserting or reordering a member shifts every value after it.
        /// </summary>
        private enum _PTZCOMMAND_DIVIS
        {
            PTZCOMMAND_MOVE_N = 1,
            PTZCOMMAND_MOVE_NE,
            PTZCOMMAND_MOVE_E,
            PTZCOMMAND_MOVE_SE,
            PTZCOMMAND_MOVE_S,
            PTZCOMMAND_MOVE_SW,
            PTZCOMMAND_MOVE_W,
            PTZCOMMAND_MOVE_NW,
            PTZCOMMAND_AUTOPAN,
            PTZCOMMAND_ZOOM_PLUS,
            PTZCOMMAND_ZOOM_MINUS,
            PTZCOMMAND_FOCUS_PLUS,
            PTZCOMMAND_FOCUS_MINUS,
            PTZCOMMAND_POWER_LEFT,
            PTZCOMMAND_POWER_MID,
            PTZCOMMAND_POWER_RIGHT,
            PTZCOMMAND_TOUR,
            PTZCOMMAND_PRESET,
        }

        /// <summary>
        /// The numbers are fixed by the library and have gaps, so match them exactly. ENDOFSEARCH
        /// is 97 even though it is listed after ERROR (98).
        /// </summary>
        public enum StateInformation
        {
            STATEDEFINE_DATA_NORMAL = 0,			// Normal Image list
            STATEDEFINE_DATA_LOSS = 1,			// A loss on a channel
            STATEDEFINE_DATA_NODRAW = 2,				// A video is stopped
            STATEDEFINE_DATA_NORESPONSE = 3,			// No reaction on read order from server
            STATEDEFINE_DATA_DATETABLE = 10,		//The date table received while in the mode of searching
            STATEDEFINE_DATA_TIMETABLE = 11,		//The table received on minutes while in the mode of searching
            STATEDEFINE_DATA_MINUTETABLE = 12,	// The table received on hours while in the mode of searching
            STATEDEFINE_DATA_SECONDTABLE = 13,	// The table received on seconds while in the mode of searching
            STATEDEFINE_TOOL_COLOR = 20,		// Normal tool response
            STATEDEFINE_TOOL_RELAY = 21,		// Normal tool response
            STATEDEFINE_DATA_NODATA = 94,		// No data to send
            STATEDEFINE_DATA_ERROR = 98,			// Receive Error Data in Communicating with the server
            STATEDEFINE_DATA_ENDOFSEARCH = 97,	// Finish to search after starting the playback
            STATEDEFINE_DATA_NOTUSE = 99,		// Unused data
            //============================================================
            STATEDEFINE_INFO_CONNECTED = 110,	// Connect with a server
            STATEDEFINE_INFO_DISCONNECTED = 111,	// Disconnect with a server
            STATEDEFINE_INFO_LOGINFAIL = 112,			// Fail to log in
            STATEDEFINE_INFO_NOAUTHORITY = 113,	// No authority for login
            STATEDEFINE_INFO_LOGINSUCCESS = 114,	// Success to log in
            STATEDEFINE_INFO_CHECKAUTH = 115,			// Confirm the Authority
            STATEDEFINE_INFO_NOLOGIN = 116,			// No log in
            STATEDEFINE_INFO_TOOLSCONNECTED = 117,// Connect with Tools server
            STATEDEFINE_INFO_TOOLSDISCONNECTED = 118, // Disconnect with Tools server
            STATEDEFINE_INFO_ERROR = 999,						// Clientsite Error
        }

        /// <summary>
        /// These values are not contiguous, so they cannot serve as an array index. CONTROL (6)
        /// shares the bit for 4 with BACKUP, so a bitwise test for BACKUP also matches CONTROL.
        /// </summary>
        public enum _USERAUTHORITY
        {
            USERAUTHORITY_SETTING = 0,
            USERAUTHORITY_SEARCH = 1,
            USERAUTHORITY_BACKUP = 4,
            USERAUTHORITY_CONTROL = 6
        }

        /// <summary>
        /// With Pack = 1 this is exactly 32 bytes, one per camera, with no padding. It is the unit
        /// repeated 24 times in the hour table.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ByteArray
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] Channels;
        };

        /// <summary>
        /// With Pack = 1 this is 4 bytes for Cameras plus 24 hours of 32 bytes each: 4 + 768 = 772
        /// bytes. Changing either SizeConst changes the size the library writes into.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct _HOUR_INFO_PARAMS_DIVIS
        { // <- this must be the same as public HOUR_INFO_PARAMS.Hours

            /// Interpretation unknown
            public int Cameras;

            /// <summary>
            /// Hours[h].Channels[c] holds one byte for hour h and camera c. Only the first N
            /// entries of the 32 are meaningful for an N-camera recorder.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
            public ByteArray[] Hours;    // This is the same format as HOUR_INFO_PARAMS.Hours,
                                         // so it is kept simple.
        }

        public struct HOUR_INFO_PARAMS
        {
            /// <summary>
            /// Unlike the _DIVIS form, this has no marshalling attributes and no fixed size.
            /// </summary>
            public bool[,] Hours; // 24 hours * N cameras containing boolean whether images are available at this hour
        }

        /// <summary>
        /// Seven Int16 fields laid out in order make 14 bytes with no padding, since every field is
        /// 2-byte aligned. Field order must match the native search header.
        /// </summary>
        public struct _SEARCHHEADER_PARAMS_DIVIS
        {
            public Int16 Year;  // Using Int16s here, because if C# would use Int32s,
            public Int16 Month;  // the structure could not be passed to the unmanaged DLL
            public Int16 Day;
            public Int16 Hour;
            public Int16 Minute;
            public Int16 Second;
            public Int16 Millisecond;

            /// <summary>
            /// The casts cannot overflow: DateTime keeps Year at most 9999 and Millisecond at most
            /// 999, both within Int16.
            /// </summary>
            public void Init(DateTime date)
            {
                Year = (Int16) date.Year;
                Month = (Int16) date.Month;
                Day = (Int16)date.Day;
                Hour = (Int16)date.Hour;
                Minute = (Int16)date.Minute;
                Second = (Int16)date.Second;
                Millisecond = (Int16)date.Millisecond;
            }

            public DateTime ToDateTime()
            {
                // Throws ArgumentOutOfRangeException if any field is out of range. A default
                // header with Year, Month and Day all 0 fails here, so check the fields before
                // converting a header that may be empty.
                return new DateTime(Year, Month, Day, Hour, Minute, Second, Millisecond);
            }
        }

        /// <summary>
        /// With Pack = 1 this is exactly 60 bytes, one per minute of the hour, with index 0 for
        /// minute 0.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct _MINUTE_INFO_PARAMS_DIVIS
        { // <- this must be the same format as public MINUTE_INFO_PARAMS
            /// <summary>
            /// A non-zero byte means recordings exist in that minute.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)]
            public byte[] Minutes;
        }

        public struct MINUTE_INFO_PARAMS
        {
            /// <summary>
            /// Has no size attribute; 60 entries corresponds to one per minute of the raw table.
            /// </summary>
            public bool[] Minutes;
        }

        /// <summary>
        /// Four single bytes in this order, each 0 to 255. The order must match the native colour
        /// header, which SetImageProperties receives through a pointer.
        /// </summary>
        public struct _COLOURHEADER_PARAMS_DIVIS
        {
            public byte Brightness;
            public byte Contrast;
            public byte Saturation;
            public byte Hue;
        }

        /// <summary>
        /// Keep a live reference to any delegate handed to a Set...Callback import for as long as
        /// the library may call it. The native side holds only a function pointer, so a delegate
        /// collected by the garbage collector leaves it calling freed code.
        /// </summary>
        public delegate void GeneralCallbackDelegate(
            IntPtr pOwner,				// This is pointer to MainDlg
            int nSiteIndex,				// Index of a server connected - 0~7
            int nState,					// The state of image data
            int nChannel,					// A channel no. 0~15 - if -1, invalid
            int nCamera,					// A camera no. 0~3
            int nWidth,					// A width of an image
            int nHeight,					// A height of an image
            IntPtr lpData,              // A data of an image
            uint dwLen,					// The length of lpData - the size of video
            IntPtr lpTextHeader,		// The text added to an image - You need to define structure
            IntPtr lpTextData			// The text added to an image - You need to define structure
        );

        /// <summary>
        /// nSiteIndex is uint here and in the Sound, Event and Setup callbacks, but int in the
        /// General and Search2 callbacks.
        /// </summary>
        public delegate void ToolsCallbackDelegate(
            IntPtr pOwner,     // This is pointer to MainDlg
            uint nSiteIndex,   // Index of a server connected - 0~7
            int State,         // The state of image data
            int Channel,       // A channel no. 0~15
            int Camera,        // A camera no. 0~3
            IntPtr lpHeader,   // A header of corresponding data
            uint dwHeaderLen   // The length of a header - : Normal state - Sizeof(ColourHeader)
        );

        public delegate void SoundCallbackDelegate(
            IntPtr pOwner,   // This is pointer to Cdlg1
            uint nSiteIndex, // Index of a server connected - 0~7
            int State,       // State of an image data
            int Camera,      // A camera no corresponding to a sound - 0~3
            IntPtr lpData,   // A sound data
            uint dwLen       // The length of a Sound - It is fixed 800 in this project
        );

        /// <summary>
        /// Split Camera at 100: below it, the value is a camera number or -1; at 100 or above, it
        /// is a state value.
        /// </summary>
        public delegate void EventCallbackDelegate(
            IntPtr pOwner,     // This is pointer to MainDlg
            uint nSiteIndex, // Index of a server connected - 0~7
            int State,       // State of Event information
            int Camera       // A camera no - 0~7 : to -1, if no camera - If the value is smaller than 100, it is camera numbers
                             //							; otherwise, show state values.
        );

        public delegate void SetupCallbackDelegate(
            IntPtr pOwner, 	// A Pointer to MainWnd
            uint nSiteIndex,// Having state
            int State,		// Indicating state
            IntPtr lpData,  // Containing the system information to set user's computer
            uint dwLen		// Length of lpData
        );

        /// <summary>
        /// The sixteen parameters must stay in the same order and with the same widths as the
        /// native typedef documented on SetSearch2Callback, or every later argument is read from
        /// the wrong place.
        /// </summary>
        public delegate void Search2CallbackDelegate(
            IntPtr pOwner,
            int nSiteIndex,
            int nState,
            int nCamera,
            IntPtr lpHeader,
            uint dwHeaderLen,
            int nWidth,
            int nHeight,
            IntPtr lpData,
            uint dwLen,
            IntPtr lpTextHeader,
            IntPtr lpTextData,
            IntPtr lpEncData,
            uint dwEncLen,
            int nCodecType,
            int nKey
        );

        //------------------------------------------------------------
        // Method declaration
        //------------------------------------------------------------
        /// Required method to initialize the system
        /// This method loads the library and initializes variables.
        /// It must be called once and returns nothing.
        [DllImport(DLL_LOCATION, CharSet = CharSet.Auto)]
        public static extern void InitializeSDK();

        /// Required method to deinitialize the system.
        /// It must be called once and returns nothing.
        [DllImport(DLL_LOCATION, CharSet=CharSet.Auto)]
        public static extern void UnInitializeSDK();

        /// Sets the login information of server
        /// Login information including TFTP site information,
        /// user ID, password and port numbers needed to connect DVR
        /// Maximum # of DVR is 8  
        /// Also a DVR that can not be connected to can be set for connection.
        /// nPort is mainly with -1 normally. Expect 5001.
        [DllImport(DLL_LOCATION, CharSet = CharSet.Auto)]
        public static extern int AddSiteInformation(IntPtr lpSiteKey, IntPtr lpAddress, IntPtr lpUser, IntPtr lpPassword, int nMode, int nGeneralPort, int nToolsPort, int nSoundPort, int nSetupPort);

        /// Sets the callback function to receive general data
        /// This callback function is on call for each image to receive the image.
        /// dwLen of the definition on GeneralCallback is about 307200.
        [DllImport(DLL_LOCATION, CharSet = CharSet.Auto)]
        public static extern void SetGeneralCallback(GeneralCallbackDelegate GeneralCallback);

        /// Sets the callback function to receive the tools data(Tools : PTZ control, monitor color setup...)
        /// This function is on call when relay, pan/tilt control or adjust message of color are received.
        [DllImport(DLL_LOCATION, CharSet = CharSet.Auto)]
        public static extern void SetToolsCallback(ToolsCallbackDelegate ToolsCallback);
        /// This function is on call when sound message is received.
        [DllImport(DLL_LOCATION, CharSet = CharSet.Auto)]
        public static extern void SetSoundCallback(SoundCallbackDelegate SoundCallback);
        /// This function is on call when status change
        [DllImport(DLL_LOCATION, CharSet = CharSet.Auto)]
        public static extern void SetEventCallback(EventCallbackDelegate EventCallback);

        /// Sets the channel to be connected.
        /// After this method, it should be sure to call connect function in
        /// order to make socket connection.
        [DllImport(DLL_LOCATION, CharSet = CharSet.Auto)]
        public static extern int SetChannelInformation(int nChannel, int nSiteIndex, int nCamera);

        /// Socket connection method
        /// If the user is successfully logged in, system serves data based on
        /// the previous authorized status.
        [DllImport(DLL_LOCATION, CharSet = CharSet.Auto)]
        public static extern int ConnectChannel(int nChannel, IntPtr lpUser, IntPtr lpPassword, int nRsMode);

        /// disconnect
        [DllImport(DLL_LOCATION, CharSet = CharSet.Auto)]
        public static extern int DisconnectChannel(int nChannel);

        /// Requests the color setup information of a monitor
        /// If succeeds, requested message is delivered by CallBack in the type of ColorHeader.
        [DllImport(DLL_LOCATION, CharSet = CharSet.Auto)]
        public static extern int GetImageProperties(int nChannel);
        /// Sets the channel color setup information
        [DllImport(DLL_LOCATION, CharSet = CharSet.Auto)]
        public static extern int SetImageProperties(int nChannel, IntPtr structColourHeader);
        /// Sets the search2 callback function to playback in the mode of searching.
        /// This method is used to call when frame data are received in search2 mode.
        /// The definition of Search2CallbackDelegate looks like following.
        /// typedef void ( *Search2CallbackDelegate)(
        ///		IntPtr pOwner,					// Window handler
        ///		int nSiteIndex,				// index of server - 0~7
        ///     int nState,					// state of data
        ///		int nCamera,					// A Camera to be searched.If return to remote, it is -1
        ///		IntPtr lpHeader,				// Header - SEARCHHEADER
        ///		uint dwHeaderLen,				// Length of a header - fixed 18
        ///		int nWidth,					// width of the saved image
        ///		int nHeight,					// height of the saved image
        ///		IntPtr lpData,					// data of the image
        ///		uint dwLen,					// length of image data
        ///		IntPtr lpTextHeader,			// Text data added
        ///		IntPtr lpTextData,				// Text data added
        ///		IntPtr lpEncData,				// Encoding data
        ///		uint dwEncLen,				// length of lpEncData
        ///		int nCodecType,				// Codec type
        ///		int nKey					// If it is 1, key frame.
        /// )
        [DllImport(DLL_LOCATION, CharSet = CharSet.Auto)]
        public static extern void SetSearch2Callback(Search2CallbackDelegate SearchCallback);
        /// Goes into search mode.
        /// This method is to inform the server that changes into search2 mode.
        [DllImport(DLL_LOCATION, CharSet = CharSet.Auto)]
        public static extern int ConnectSearch(int nSiteIndex, IntPtr lpUser, IntPtr lpPassword);
        /// The connection in search mode is being finished.
        [DllImport(DLL_LOCATION, CharSet = CharSet.Auto)]
        public static extern void DisconnectSearch(int nSiteIndex);
        /// Gets the date information in search mode.
        /// Approximate number of days are saved at each bit to nCamera indicated by criteria of
        /// number of images and alarms of nYear and nMonth.
        /// It is also with the type of boolean to determine whether data exist.
        /// If it is Jan 20, 2006, at  bit 20 in every DAYS arrangement, and xxx0 is false, 
        /// and xxx1 is true.
        [DllImport(DLL_LOCATION, CharSet = CharSet.Auto)]
        public static extern int GetDaysWithImages(int nSiteIndex, int nYear, int nMonth);
        /// Gets the hour information in search mode
        /// Having an hour at each bit in the HOUR_INFO_PARAMS(24 times 4)
        /// It is also with the type of boolean to determine whether data exist.
        /// 24-hour is described in local time.
        [DllImport(DLL_LOCATION, CharSet = CharSet.Auto)]
        public static extern int GetHoursWithImages(int nSiteIndex, int nYear, int nMonth, int nDay);
        /// Gets the minute information in search mode
        /// Minutes searched by hour at each bit
        /// It is also with the type of boolean to determine whether data exist.
        [DllImport(DLL_LOCATION, CharSet = CharSet.Auto)]
        public static extern int GetMinuteswithImages(int nSiteIndex, int nYear, int nMonth, int nDay, int nHour, int nCamera);
        /// Gets the second information in search mode
        /// It is also with the type of boolean to determine whether data exist.
        [DllImport(DLL_LOCATION, CharSet = CharSet.Auto)]
        public static extern int GetSecondsWithImages(int nSiteIndex, int nYear, int nMonth, int nDay, int nHour, int nMin, int nCamera);
        /// Sets the starting minute in search mode
        [DllImport(DLL_LOCATION, CharSet = CharSet.Auto)]
        public static extern int SetSearchStartingMinute(int nSiteIndex, int nYear, int nMonth, int nDay, int nHour, int nMinute, int nCamera);
        /// Sets the starting second in search mode
        [DllImport(DLL_LOCATION, CharSet = CharSet.Auto)]
        public static extern int SetSearchStartingSecond(int nSiteIndex, int nYear, int nMonth, int nDay, int nHour, int nMinute, int nSecond, int nCamera);
        /// Sets the starting millisecond in search mode
        [DllImport(DLL_LOCATION, CharSet = CharSet.Auto)]
        public static extern int SetSearchStartingMilliSecond(int nSiteIndex, int nYear, int nMonth, int nDay, int nHour, int nMinute, int nSecond, int nMilisecond, int nCamera);
        /// Starts playback
        [DllImport(DLL_LOCATION, CharSet = CharSet.Auto)]
        public static extern int StartPlayback(int nSiteIndex, int nYear, int nMonth, int nDay, int nHour, int nMin, int nSecond, int[] nCameras, int[] nAudios, int nDelay, int skip, int sync, int movetype, int nNeedKey);

        /// Gets the state of relay information
        [DllImport(DLL_LOCATION, CharSet = CharSet.Auto)]
        public static extern int GetRelayStatus(int nChannel);
        /// Sends order of relay setup
        [DllImport(DLL_LOCATION, CharSet = CharSet.Auto)]
        public static extern int SetRelay(int nChannel, int nRelay, int bOn); //DVR's set the value of BOOL to 0x00 and 0xFF, respectively.
        /// Sends the pan/tilt order
        [DllImport(DLL_LOCATION, CharSet = CharSet.Auto)]
        public static extern int SendPTZCommand(int nChannel, int nCommand, int bStop, int nPreset);

        /// Plays one hour before
        /// Pushing preset on remote control makes a reaction through high speed playback for one hour, starting at the current time.
        [DllImport(DLL_LOCATION, CharSet = CharSet.Auto)]
        public static extern int StartPresetPlayback(int nSiteIndex, int nType, int nSkip);

        /// <summary>
        /// This is the only import using ANSI, so the caption is converted from the system code
        /// page. Give the StringBuilder a capacity of at least length so the native write fits.
        /// </summary>
        [DllImport(DLL_LOCATION, CharSet = CharSet.Ansi)]
        public static extern int GetCameraCaption(int nChannel, StringBuilder name, int length);
        [DllImport(DLL_LOCATION, CharSet = CharSet.Auto)]
        public static extern int IsUserAuthorized(int nSiteIndex, int mode);
        [DllImport(DLL_LOCATION, CharSet = CharSet.Auto)]
        public static extern int GetChannelConnectionState(int nChannel);
        [DllImport(DLL_LOCATION, CharSet = CharSet.Auto)]
        public static extern int ShutDownCommandTest(int nSiteIndex, int commandType);
    }
}
