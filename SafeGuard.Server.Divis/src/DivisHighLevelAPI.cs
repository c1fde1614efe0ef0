/*
 * Wraps a native DVR SDK (the static DivisLowLevelAPI calls) in an instance API for live channels,
 * recorded-image search, playback, camera colour settings, PTZ and user rights. The SDK answers
 * most requests asynchronously through callbacks registered in Initialize. Those callbacks write
 * what arrives into shared slots: a LiveConnectResultArgs per site, three SearchQueryResultArgs,
 * and one image stack per camera. Each slot has an AutoResetEvent; a public request method
 * initializes its slot, issues the SDK call, then blocks on that event with a timeout. Channel
 * disconnects are deferred: they are only marked, and a timer sweep sends them later and
 * reconnects the other channels.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;

namespace SafeGuard.Server.Divis
{
    /// <summary>
    /// Pairs the blocking request methods with the SDK callbacks through the private fields below.
    /// Initialize must run before the live-image, disconnect and callback paths are used, because
    /// it creates the stacks, disconnect slots, timer and delegates they rely on.
    /// </summary>
    public class DivisHighLevelAPI
    {
        #region Delegates

        /// <summary>
        /// Signature of ChannelDisconnected, which the timer sweep in _DisconnectChannels raises
        /// once for each channel whose deferred disconnect has just been sent to the SDK.
        /// </summary>
        public delegate void ChannelDisconnectedDelegate(object sender, DivisHighLevelAPI.ChannelDisconnectedEventArgs e);

        #endregion

        #region Enums

        /// <summary>
        /// SendPTZCommand casts these members to int and passes them straight to the SDK, so
        /// changing a member's number changes the command the device receives.
        /// </summary>
        public enum PTZCommand
        {
            MoveNorth = 1,
            MoveNorthEast = 2,
            MoveEast = 3,
            MoveSouthEast = 4,
            MoveSouth = 5,
            MoveSouthWest = 6,
            MoveWest = 7,
            MoveNorthWest = 8,
            Autopan = 9,
            ZoomIn = 10,
            ZoomOut = 11,
            FocusPlus = 12,
            FocusMinus = 13,
            PowerLeft = 14,
            PowerMiddle = 15,
            PowerRight = 16,
            Tour = 17,
            /// <summary>
            /// The preset number travels in the preset argument of the four-argument
            /// SendPTZCommand; the three-argument overload always sends preset 0.
            /// </summary>
            GotoPreset = 18
        };

        /// <summary>
        /// ShutdownCommand passes the member's int value (Restart is 1, Shutdown is 2) unchanged to
        /// the SDK.
        /// </summary>
        public enum ShutdownCommands
        {
            Restart = 1,
            Shutdown = 2
        }

        /// <summary>
        /// These members have no fixed numbers and never reach the SDK directly; IsUserAuthorized
        /// maps each one onto a low-level _USERAUTHORITY value.
        /// </summary>
        public enum AuthorizationRequest
        {
            Settings,
            Search,
            PTZControl
        }

        /// <summary>
        /// Raised on a thread-pool thread for every general (live) callback, including state-only
        /// ones, not just image frames.
        /// </summary>
        public delegate void GeneralCallbackEventDelegate(object sender, DivisHighLevelAPI.GeneralCallbackEventArgs e);
        public delegate void SearchCallbackEventDelegate(object sender, DivisHighLevelAPI.SearchCallbackEventArgs e);

        /// <summary>
        /// One enum holds the state codes of the general, tools and search callbacks. Raw SDK ints
        /// are cast to it only after Enum.IsDefined confirms a member exists; any other code
        /// becomes Undefined. This class also assigns Timeout itself when a wait expires, and uses
        /// Undefined as the "nothing reported yet" starting value of every result slot.
        /// </summary>
        public enum ConnectionStateInfo
        {
            #region General Callback States
            ImageFrameReceived = 0,
            VideoLoss = 1,
            ImageDataError = 2,
            ImageColourInformation = 20,
            NoImageDataFound = 94,
            /// <summary>
            /// When this arrives, Search2Callback empties the frame queue before signalling, so
            /// GetNextPresetImage returns this state with no image instead of a frame left from
            /// earlier.
            /// </summary>
            EndOfSearchFound = 97,
            TransmissionDataError = 98,
            CameraNotInUse = 99,
            /// <summary>
            /// Search2Callback treats every code from 110 upward as a connection code. Of these,
            /// only the three login codes (112, 113, 114) set its result and release a waiting
            /// ConnectSearch.
            /// </summary>
            Connected = 110,
            Disconnected = 111,
            LoginFailure = 112,
            LoginSuccess = 114,
            NotAuthorized = 113,
            #endregion

            #region Search Callback States
            /// <summary>
            /// These three codes arrive on the search callback and are answered through
            /// _search_query_args_time, which GetDaysWithImages, GetHoursWithImages and
            /// GetMinutesWithImages wait on.
            /// </summary>
            DateData = 10,
            HourData = 11,
            MinuteData = 12,
            #endregion

            Timeout = 999,
            Undefined = 1000

        }

        #endregion

        #region Event Args

        #region Connection
        /// <summary>
        /// Carries the channel index, 0 to 63, that the disconnect sweep has just disconnected.
        /// </summary>
        public class ChannelDisconnectedEventArgs : EventArgs
        {
            public int Channel { get; set; }
        }
        #endregion

        /// <summary>
        /// ImageData is the same instance that GeneralCallback pushed onto ImageStack, so a handler
        /// and a stack reader may hold the same object.
        /// </summary>
        public class GeneralCallbackEventArgs : EventArgs
        {
            public DivisImageData ImageData { get; set; }
        }

        /// <summary>
        /// Built by Search2Callback for each frame. ImageData is the same array instance as
        /// ExtendedImageData.BitmapData, and only ExtendedImageData is put on the search queue.
        /// </summary>
        public class SearchCallbackEventArgs : EventArgs
        {
            public int SiteIndex { get; set; }
            public int Camera { get; set; }
            public ConnectionStateInfo ConnectionState { get; set; }
            public byte[] ImageData { get; set; }
            public int Width { get; set; }
            public int Height { get; set; }
            public DivisImageData ExtendedImageData { get; set; }
        }

        #endregion

        #region Classes

        /// <summary>
        /// Filled by ToolsCallback from the SDK colour header. SetImageProperties checks IsValid
        /// before narrowing each value to a byte.
        /// </summary>
        [Serializable]
        public class ImageProperties
        {
            public int Siteindex { get; set; }
            public int Channel { get; set; }
            public int Camera { get; set; }
            public int Brightness { get; set; }
            public int Contrast { get; set; }
            public int Saturation { get; set; }
            public int Hue { get; set; }

            public bool IsValid()
            {
                // Every value must lie in 0 to 255 so that the byte casts in SetImageProperties
                // keep it. For example, Brightness 256 fails here instead of wrapping to 0 in the
                // cast.
                return (this.Brightness >= 0 && this.Brightness <= 255 &&
                        this.Contrast >= 0 && this.Contrast <= 255 &&
                        this.Saturation >= 0 && this.Saturation <= 255 &&
                        this.Hue >= 0 && this.Hue <= 255);
            }
        }

        /// <summary>
        /// Per-site connection settings that AddSite hands to the SDK. The constructor sets the
        /// default ports, and ResetPorts restores them.
        /// </summary>
        [Serializable]
        public class ConnectionParameters
        {
            [Serializable]
            public class VideoClipServerInfo
            {
                /// <summary>
                /// 3010 is the port ResetPorts derives from the default GeneralPort of 3000, so a
                /// fresh instance already agrees with a reset one.
                /// </summary>
                public VideoClipServerInfo()
                {
                    this.Port = 3010;
                }

                public string IPAddress { get; set; }
                public int Port { get; set; }
                public string ServiceName { get; set; }

                /// <summary>
                /// Keeps the leading digit of general_port at its place value and adds 10. For
                /// example, 3000 gives 3010, 4567 gives 4010, and 80 gives 90. Zero or negative
                /// input skips the logarithm, which has no real value there, and falls back to
                /// 3010.
                /// </summary>
                public void ResetPorts(int general_port)
                {
                    if (general_port > 0)
                    {
                        // The floored base-10 logarithm is the digit count minus one; for 4567,
                        // Log10 is about 3.66, so exp is 3.
                        int exp = Convert.ToInt32(Math.Floor(Math.Log10(general_port)));

                        // Integer division drops the lower digits, so 4567 / 1000 gives 4.
                        int leading_digit = general_port / Convert.ToInt32(Math.Pow(10.0, exp));

                        this.Port = (leading_digit * Convert.ToInt32(Math.Pow(10.0, exp)) + 10);

                    }
                    else
                    {
                        this.Port = 3010;
                    }
                }

            }

            /// <summary>
            /// The strings start empty rather than null. SerialNumber and VideoClipServer stay null
            /// until the caller sets them.
            /// </summary>
            public ConnectionParameters()
            {
                this.SiteKey = string.Empty;
                this.SiteName = string.Empty;
                this.IPAddress = string.Empty;
                this.Username = string.Empty;
                this.Password = string.Empty;
                // Set default ports.
                this.GeneralPort = 3000;
                this.ToolsPort = 3001;
                this.SoundPort = 3003;
                this.SetupPort = 8800;
            }

            /// <summary>
            /// Restores the default ports. GeneralPort must be set before the video clip server
            /// port is recomputed from it, which with 3000 gives 3010.
            /// </summary>
            public void ResetPorts()
            {
                this.GeneralPort = 3000;
                this.ToolsPort = 3001;
                this.SoundPort = 3003;
                this.SetupPort = 8800;

                if (this.VideoClipServer != null)
                    this.VideoClipServer.ResetPorts(this.GeneralPort);
            }

            public string SiteKey { get; set; }
            public string SiteName { get; set; }
            public string SerialNumber { get; set; }
            public string IPAddress { get; set; }
            public string Username { get; set; }
            public string Password { get; set; }
            public int GeneralPort { get; set; }
            public int ToolsPort { get; set; }
            public int SoundPort { get; set; }
            public int SetupPort { get; set; }
            public VideoClipServerInfo VideoClipServer { get; set; }
        }

        /// <summary>
        /// Connection and login result slot for one site. AddSite creates it at the index the SDK
        /// returns. GeneralCallback records the connected state, login state and inactive cameras
        /// here, and the site-aware ConnectChannel waits on it.
        /// </summary>
        private class LiveConnectResultArgs
        {
            private AutoResetEvent _signal;

            public ConnectionStateInfo ConnectedState { get; set; }
            public ConnectionStateInfo LoginState { get; set; }
            public int WaitTimeout { get; set; }
            /// <summary>
            /// Cameras reported as CameraNotInUse are appended and never removed; the list is
            /// emptied only when AddSite replaces the whole object. Repeated reports add duplicate
            /// entries.
            /// </summary>
            public List<int> InactiveCameras { get; set; }

            public LiveConnectResultArgs()
            {
                this.ConnectedState = ConnectionStateInfo.Undefined;
                this.LoginState = ConnectionStateInfo.Undefined;
                _signal = new AutoResetEvent(false);
                // A live login gets 10 seconds before ConnectChannel reports Timeout.
                this.WaitTimeout = 10000;
                InactiveCameras = new List<int>();
            }

            public void SetSignal()
            {
                _signal.Set();
           }

            /// <summary>
            /// After the wait, whatever its outcome, the event is set again, so it stays signalled.
            /// A later wait on the same site therefore returns at once and reads whatever
            /// ConnectedState and LoginState were stored last.
            /// </summary>
            public bool WaitOne()
            {
                bool ok = true;

                ok = _signal.WaitOne(this.WaitTimeout, true);

                _signal.Set();

                return ok;
            }
        }

        /// <summary>
        /// A request/reply slot: a result state, a locked queue of reply payloads, an event the
        /// callbacks set, and a retry counter. Three instances exist: one for the search session
        /// (login codes and playback frames), one for day/hour/minute queries, and one for colour
        /// properties.
        /// </summary>
        private class SearchQueryResultArgs
        {
            #region Private fields
            private AutoResetEvent _signal;
            /// <summary>
            /// A non-generic queue whose item type depends on the instance: byte[] for days,
            /// bool[,] for hours, bool[] for minutes, DivisImageData for frames, or
            /// ImageProperties. Readers cast to the type they expect.
            /// </summary>
            private Queue _result_data = new Queue();
            /// <summary>
            /// Stays 0 until ResetRetries runs; GetNextPresetImage calls it before its first wait.
            /// </summary>
            private int _retries = 0;
            private const int MAX_RETRIES = 3;
            #endregion

            #region Public properties

            public ConnectionStateInfo Result { get; set; }
            public int WaitTimeout { get; set; }
            public bool EnableSearchQueue { get; set; }
            /// <summary>
            /// ResetRetries sets the counter to this value plus one. GetNextPresetImage overwrites
            /// it when SearchGetNextImageRetries is positive.
            /// </summary>
            public int MaximumGetNextImageRetries { get; set; }
            #endregion

            public SearchQueryResultArgs()
            {
                this.WaitTimeout = 3000;
                this.MaximumGetNextImageRetries = MAX_RETRIES; 
                this.Initialize();
            }

            /// <summary>
            /// Dequeues the oldest payload, or returns null when the queue is empty. With clear set
            /// to true, any later payloads are discarded, so the time queries see only the first
            /// reply. GetNextPresetImage passes false so that extra frames stay queued for its next
            /// calls.
            /// </summary>
            public object GetResultData(bool clear)
            {
                object data = null;

                // The same lock guards every queue operation, because callbacks enqueue on their
                // own thread while the requesting thread dequeues.
                lock (this)
                {
                    if (_result_data.Count > 0)
                    {
                       data = _result_data.Dequeue();
                        if (clear)
                            _result_data.Clear();

                    }
                }
                return data;
            }

            public void AddResultData(object data)
            {
                lock (this)
                {
                    _result_data.Enqueue(data);
                }
            }

            public void ClearResultData()
            {
                lock (this)
                {
                    _result_data.Clear();
                }
            }

            /// <summary>
            /// Are there any data in the queue?
            /// </summary>
            /// <returns></returns>
            public bool ResultDataExists()
            {
                bool ok = false;
                lock (this)
                {
                    ok = (_result_data.Count > 0);
                }
                return ok;
            }

            /// <summary>
            /// Read by GetNextPresetImage only to log the queue size.
            /// </summary>
            public int ResultDataCount()
            {
                int count = 0;
                lock (this)
                {
                    count = _result_data.Count;
                }
                return count;
            }

            /// <summary>
            /// A new unsignalled event replaces the old one, so a Set left over from an earlier
            /// request cannot release the next wait. The result returns to Undefined and the queue
            /// is emptied; the retry counter is left as it is.
            /// </summary>
            public void Initialize()
            {
                _signal = new AutoResetEvent(false);
                this.Result = ConnectionStateInfo.Undefined;
                _result_data.Clear();
                this.EnableSearchQueue = true;
            }

            /// <summary>
            /// Every reply restores the full retry budget before waking the waiter.
            /// </summary>
            public void SetSignal()
            {
                this.ResetRetries();
                _signal.Set();
            }

            /// <summary>
            /// Callers call Initialize before sending their request, so a reply that comes before
            /// this wait is entered is still seen, while what came before the request is dropped.
            /// </summary>
            public bool WaitOne()
            {
                // Waits up to WaitTimeout, which defaults to 3000 ms, for a callback to call
                // SetSignal.
                bool ok = _signal.WaitOne(this.WaitTimeout, true);

                if (!ok)
                {
                    // Decrement retries if cannot connect.
                    _retries--;
                }
                else
                {
                    // Reset if getting images from advcntn.
                    this.ResetRetries();
                }

                return ok;
            }

            /// <summary>
            /// With the default maximum of 3, the counter becomes 4.
            /// </summary>
            public void ResetRetries()
            {
                _retries = MaximumGetNextImageRetries + 1;
            }

            /// <summary>
            /// Tests the counter and then decrements it. Together with the decrement in WaitOne,
            /// each timed-out attempt costs two. With maximum 3: the counter starts at 4; the first
            /// timeout takes it to 3 and Retry (true) to 2; the second timeout takes it to 1 and
            /// Retry (true) to 0; the third timeout takes it to -1 and Retry returns false. That is
            /// three attempts in all.
            /// </summary>
            public bool Retry()
            {
                bool ok = false;

                ok = (_retries > 0);
                _retries--;
                return ok;
            }
        }

        /// <summary>
        /// Deferred-disconnect record for one channel: the last connect time, whether a disconnect
        /// is pending, and the credentials the sweep uses to reconnect the channel.
        /// </summary>
        private class ChannelDisconnectRequests
        {
            public int DisconnectWaitSeconds { get; set; }
            public bool Connected { get; set; }
            public string Username { get; set; }
            public string Password { get; set; }
            private DateTime _connect_time;
            private bool _disconnect;

            public ChannelDisconnectRequests()
            {
                this.DisconnectWaitSeconds = 10;
                // Backdating the connect time by a day lets a disconnect requested before any
                // connect pass the wait window on the first sweep.
                _connect_time = System.DateTime.Now.AddDays(-1);
                _disconnect = false;
                this.Connected = false;
            }

            /// <summary>
            /// Restarts the wait window and cancels any pending disconnect, so reconnecting a
            /// channel before the sweep keeps it connected.
            /// </summary>
            public void SetConnected()
            {
                lock (this)
                {
                    _connect_time = System.DateTime.Now;
                    _disconnect = false;
                    this.Connected = true;
                }
            }

            /// <summary>
            /// Only marks the request; Connected stays true until CanDisconnect actually lets the
            /// disconnect through.
            /// </summary>
            public void SetDisconnected()
            {
                lock (this)
                {
                    _disconnect = true;
                }
            }

            /// <summary>
            /// True while a disconnect request waits for DisconnectWaitSeconds to pass.
            /// </summary>
            public bool DisconnectRequested()
            {
                // The lock keeps this read consistent with the timer thread, which clears the flag
                // inside CanDisconnect.
                lock (this)
                {
                    return _disconnect;
                }
            }

            /// <summary>
            /// The window is measured from the last connect, not from the request. With a 2-second
            /// window, a channel connected 1.5 s ago is held, while one connected 10 s ago is
            /// released on the next sweep. A true result consumes the request and marks the channel
            /// not connected, so each request releases at most once.
            /// </summary>
            public bool CanDisconnect()
            {
                bool ok = false;

                lock (this)
                {
                    if (_disconnect)
                    {
                        // The app has requested a disconnection

                        // Check each time since "DisconnectWaitSeconds" might change after the connection time is set.
                        TimeSpan ts = System.DateTime.Now.Subtract(_connect_time);

                        if (ts.TotalSeconds > this.DisconnectWaitSeconds)
                        {
                            ok = true;
                            _disconnect = false;
                            this.Connected = false;
                        }
                    }
                }
                return ok;
            }
        }

        #endregion

        #region Private fields

        /// <summary>
        /// Serves both as the timer period and as the per-channel window that the sweep copies into
        /// every ChannelDisconnectRequests.
        /// </summary>
        private int _DisconnectWaitSeconds;
        private bool _DebugLog;
        /// <summary>
        /// Created in Initialize. The DisconnectWaitSeconds setter calls Change on it, so that
        /// property must not be set before Initialize.
        /// </summary>
        private Timer _t_disconnect;

        /// <summary>
        /// Created in Initialize from this instance's callback methods and then handed to the SDK's
        /// Set...Callback calls.
        /// </summary>
        private DivisLowLevelAPI.GeneralCallbackDelegate _general_cb;
        private DivisLowLevelAPI.ToolsCallbackDelegate _tools_cb;
        private DivisLowLevelAPI.SoundCallbackDelegate _sound_cb;
        private DivisLowLevelAPI.EventCallbackDelegate _events_cb;
        private DivisLowLevelAPI.Search2CallbackDelegate _search2_cb;

        private SafeGuard.Utilities.Logging.DebugLogging _debug_log = new SafeGuard.Utilities.Logging.DebugLogging();
        /// <summary>
        /// Indexed directly by channel number, so channels must be 0 to 63. The elements stay null
        /// until Initialize fills them.
        /// </summary>
        private ChannelDisconnectRequests[] _channel_disconnects = new ChannelDisconnectRequests[64];
        /// <summary>
        /// Search-session slot: ConnectSearch login replies, playback frames, ImageDataError and
        /// EndOfSearchFound.
        /// </summary>
        private SearchQueryResultArgs _search_query_args = new SearchQueryResultArgs();
        /// <summary>
        /// Time-query slot shared by the day, hour and minute queries; each of those initializes it
        /// again before its own request.
        /// </summary>
        private SearchQueryResultArgs _search_query_args_time = new SearchQueryResultArgs();
        /// <summary>
        /// Colour-properties slot, filled by ToolsCallback and waited on by GetImageProperties.
        /// </summary>
        private SearchQueryResultArgs _image_properties_query_args = new SearchQueryResultArgs();
        /// <summary>
        /// Indexed by the site index that AddSite returns. GeneralCallback dereferences the entry
        /// for Connected, login and CameraNotInUse states, so a site must be added through AddSite
        /// before the SDK reports those states for it.
        /// </summary>
        private LiveConnectResultArgs[] _live_connect_args = new LiveConnectResultArgs[256];

        #endregion

        #region General Structures

        /// <summary>
        /// Image data used during a search operation
        /// </summary>
        public class DivisImageData
        {
            /// <summary>
            /// Raw 24-bit pixel rows copied from the SDK, width × |height| × 3 bytes. The array is
            /// empty when there was no frame or the copy failed.
            /// </summary>
            public byte[] BitmapData
            {
                get;
                set;
            }

            public int Width
            {
                get;
                set;
            }

            /// <summary>
            /// Keeps the sign the SDK delivered; GetBitmap flips the picture only when it is
            /// positive.
            /// </summary>
            public int Height
            {
                get;
                set;
            }

            /// <summary>
            /// For live frames this is the local clock when the callback ran; for playback frames
            /// it is the time decoded from the search header.
            /// </summary>
            public DateTime ReceiveTime
            {
                get;
                set;
            }

            /// <summary>
            /// Search2Callback sets neither SiteIndex nor Channel, so both stay 0 for playback
            /// frames.
            /// </summary>
            public int SiteIndex
            {
                get;
                set;
            }

            public int Channel
            {
                get;
                set;
            }

            public int Camera
            {
                get;
                set;
            }

            public ConnectionStateInfo ConnectionState
            {
                get;
                set;
            }

            /// <summary>
            /// Starting with an empty array keeps the Length checks, such as the one in
            /// Search2Callback, free of null.
            /// </summary>
            public DivisImageData()
            {
                this.BitmapData = new byte[0];
            }

            /// <summary>
            /// Creates a bitmap based on BitmapData at new_size. Implements a High Quality resize routine.
            /// The bitmap will be horizontally flipped
            /// </summary>
            /// <param name="new_size"></param>
            /// <returns></returns>
            public Bitmap GetBitmap(Size new_size)
            {
                Bitmap bitmap = null;


                // Any exception while building, resizing or flipping returns null, so callers must
                // check the result for null. Note that the resize happens before the flip.
                try
                {
                    // Create Bitmap
                    bitmap = this._GetBitmap();

                    // Resize
                    bitmap = this._ResizeImage(bitmap, new_size);

                    // Divis returns negative heights for their bitmaps.
                    if (this.Height > 0)
                    {
                        // Rotate180FlipX is the same as a top-to-bottom flip. A positive height
                        // marks bottom-up rows, as in a standard DIB, whose first stored row is
                        // the bottom of the picture.
                        bitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
                    }

                }
                catch (Exception)
                {
                    bitmap = null;
                }
                return bitmap;
            }

            public Bitmap GetBitmap()
            {
                Bitmap bitmap = null;

                // Same as the sized overload but keeps the original width and |height|; it also
                // returns null on any failure.
                try
                {
                    // Create Bitmap
                    bitmap = this._GetBitmap();

                    // Divis returns negative heights for their bitmaps.
                    if (this.Height > 0)
                    {
                        bitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
                    }

                }
                catch (Exception)
                {
                    bitmap = null;
                }
                return bitmap;
            }

            /// <summary>
            /// Adds a header with the video date of the image
            /// </summary>
            /// <param name="bm"></param>
            /// <returns></returns>
            public Bitmap DateImage(Bitmap bm, int header_height, Color header_colour)
            {
                // The text uses DateTime's default ToString, so its format follows the current
                // culture.
                string date = this.ReceiveTime.ToString();
                // The new bitmap is header_height pixels taller; for example, 640×480 with a
                // 24-pixel header becomes 640×504, and the picture is drawn starting at y = 24.
                Bitmap new_bm = new Bitmap(bm.Width, bm.Height + header_height);
                using (Graphics gr = Graphics.FromImage(new_bm))
                {
                    gr.Clear(header_colour);
                    gr.DrawImage(bm, new Point(0, header_height));
                    using (Brush brush = new SolidBrush(Color.White))
                    using (Font font = new Font("Tahoma", 15))
                    {
                        gr.DrawString(date, font, brush, new PointF(2, 0));
                    }
                }
                // The input bitmap is disposed here, so the caller must use only the returned
                // bitmap afterwards and dispose it when done.
                bm.Dispose();
                return new_bm;
            }

            public byte[] BitmapToJpegToBuffer(Bitmap bm)
            {
                // Stays an empty array when any step fails, since the catch below discards the
                // exception.
                byte[] jpeg = new byte[0];
                try
                {
                    // Encoding a copy leaves the caller's bitmap untouched; this overload always
                    // uses quality 50.
                    using (Bitmap bm_copy = new Bitmap(bm))
                    {
                        System.IO.MemoryStream ms = new System.IO.MemoryStream();
                        ImageFormat format = ImageFormat.Jpeg;
                        // The codec is whichever entry _GetEncoder finds with the JPEG format
                        // GUID.
                        ImageCodecInfo codec = this._GetEncoder(format);
                        bm_copy.Save(ms, codec, this._GetEncodeParams(50, format));
                        jpeg = new byte[ms.Length];
                        jpeg = ms.ToArray();
                        ms.Close();
                        ms.Dispose();
                    }
                }
                catch (Exception)
                {
                }

                return jpeg;
            }

            public byte[] BitmapToJpegToBuffer(Bitmap bm, int quality)
            {
                // The caller's quality goes into the JPEG Encoder.Quality parameter, which GDI+
                // reads on a 0 to 100 scale; an empty array is returned on failure.
                byte[] jpeg = new byte[0];
                try
                {
                    using (Bitmap bm_copy = new Bitmap(bm))
                    {
                        System.IO.MemoryStream ms = new System.IO.MemoryStream();
                        ImageFormat format = ImageFormat.Jpeg;
                        ImageCodecInfo codec = this._GetEncoder(format);
                        bm_copy.Save(ms, codec, this._GetEncodeParams(quality, format));
                        jpeg = new byte[ms.Length];
                        jpeg = ms.ToArray();
                        ms.Close();
                        ms.Dispose();
                    }
                }
                catch (Exception)
                {
                }

                return jpeg;
            }


            #region Private Methods
            /// <summary>
            /// Converts image format to the encoder used for image compression
            /// </summary>
            /// <param name="format"></param>
            /// <returns></returns>
            private ImageCodecInfo _GetEncoder(ImageFormat format)
            {
                // Scans the list from GetImageDecoders and keeps the last entry whose FormatID
                // equals format.Guid; it returns null when none matches.
                ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();
                ImageCodecInfo sel_codec = null;

                foreach (ImageCodecInfo codec in codecs)
                {
                    if (codec.FormatID == format.Guid)
                    {
                        sel_codec = codec;
                    }
                }

                codecs = null;

                return sel_codec;
            }

            /// <summary>
            /// Encode parameters translates into quality
            /// </summary>
            /// <param name="quality"></param>
            /// <returns></returns>
            private EncoderParameters _GetEncodeParams(int quality, ImageFormat image_format)
            {
                // Builds a one-entry parameter list that holds quality as a long under
                // Encoder.Quality.
                System.Drawing.Imaging.Encoder enc = System.Drawing.Imaging.Encoder.Quality;
                EncoderParameters eps = new EncoderParameters(1);
                EncoderParameter ep = new EncoderParameter(enc, (long)quality);
                eps.Param[0] = ep;

                return eps;
            }

            private Bitmap _GetBitmap()
            {
                // A zero width or height makes this constructor throw ArgumentException, which
                // both GetBitmap overloads turn into null.
                Bitmap bm = new Bitmap(this.Width, Math.Abs(this.Height), PixelFormat.Format24bppRgb);
                BitmapData bmd = bm.LockBits(new Rectangle(0, 0, bm.Width, bm.Height), ImageLockMode.WriteOnly, bm.PixelFormat);
                // BitmapData is copied as one block starting at Scan0, so its rows land in the
                // order the SDK delivered them; GetBitmap's flip then decides which row ends up on
                // top.
                Marshal.Copy(this.BitmapData, 0, bmd.Scan0, this.BitmapData.Length);
                bm.UnlockBits(bmd);
                bmd = null;
                return bm;
            }

            private Bitmap _ResizeImage(Bitmap bm, Size new_size)
            {

                // needed if resizing does happen.
                if (bm.Size.Width != new_size.Width || bm.Size.Height != new_size.Height)
                {
                    Bitmap map = new Bitmap(new_size.Width, new_size.Height);
                    using (Graphics gr = Graphics.FromImage(map))
                    {
                        gr.DrawImage(bm, new Rectangle(new Point(0, 0), new_size));
                    }
                    bm.Dispose();

                    return map;
                }

                return bm;
            }
            #endregion

        }

        #endregion

        #region Properties

        /// <summary>
        /// 32 stacks indexed by camera, created in Initialize. GeneralCallback pushes onto them and
        /// GetLiveImageFromStack pops from them. Each stack is guarded by the SyncObject entry with
        /// the same index.
        /// </summary>
        public Stack<DivisImageData>[] ImageStack { get; set; }
        public object[] SyncObject { get; set; }
        /// <summary>
        /// Zero keeps the SearchQueryResultArgs default of 3. A positive value is copied into the
        /// search slot by GetNextPresetImage.
        /// </summary>
        public int SearchGetNextImageRetries { get; set; }

        /// <summary>
        /// Enables/disables log file logging
        /// </summary>
        public bool DebugLog
        {
            get
            {
                return _DebugLog;
            }
            set
            {
                this._DebugLog = value;

                // Only the text-file switch of the shared logger changes; console output is
                // controlled separately by DebugConsole.
                _debug_log.TextFileLoggingEnabled = this._DebugLog;
            }
        }

        /// <summary>
        /// Enables/disables console logging
        /// </summary>
        public bool DebugConsole
        {
            get
            {
                return _debug_log.Enabled;
            }
            set
            {
                _debug_log.Enabled = value;
            }
        }

        public int DisconnectWaitSeconds
        {
            get
            {
                return _DisconnectWaitSeconds;
            }
            set
            {
                // Changes both the per-channel window (copied in at each sweep) and the timer
                // period; for example, 5 makes the timer fire every 5000 ms and holds each
                // disconnect until the channel has been connected for over 5 s.
                _DisconnectWaitSeconds = value;
                _t_disconnect.Change(this.DisconnectWaitSeconds * 1000, this.DisconnectWaitSeconds * 1000);
            }
        }

        #endregion

        #region Events

        #region General Event Delegate
        /// <summary>
        /// Each general callback queues its own thread-pool work item, so handlers run off the SDK
        /// callback thread and successive frames may reach handlers in any order.
        /// </summary>
        public event GeneralCallbackEventDelegate GeneralEventCallback;

        #endregion

        #region Channel Disconnected Delegate

        /// <summary>
        /// Raised synchronously from the timer sweep while lock(this) is held. Until a handler
        /// returns, ConnectChannel, DisconnectAll and ChannelsStillConnected block on other
        /// threads.
        /// </summary>
        public event ChannelDisconnectedDelegate ChannelDisconnected;

        #endregion

        #endregion

        #region General Methods

        #region Initialization Methods

        /// <summary>
        /// Sets up everything the callbacks touch and only then registers the callbacks, so the
        /// first callback finds its stacks, disconnect slots and delegates already in place.
        /// </summary>
        public void Initialize()
        {
            this.SearchGetNextImageRetries = 0;
            
            // Live state is sized for cameras 0 to 31, so camera numbers that reach
            // GeneralCallback must be below 32.
            this.SyncObject = new object[32];
            ImageStack = new Stack<DivisImageData>[32];
            for (int i = 0; i < this.ImageStack.Length; i++)
            {
                ImageStack[i] = new Stack<DivisImageData>();
                this.SyncObject[i] = new object();
            }

            DivisLowLevelAPI.InitializeSDK();

            // Create all necessary callbacks.

            // Delegates need to have a reference  so it does not get garbage collected.

            _general_cb = new DivisLowLevelAPI.GeneralCallbackDelegate(this.GeneralCallback);
            _tools_cb = new DivisLowLevelAPI.ToolsCallbackDelegate(this.ToolsCallback);
            _sound_cb = new DivisLowLevelAPI.SoundCallbackDelegate(this.SoundCallback);
            _events_cb = new DivisLowLevelAPI.EventCallbackDelegate(this.EventCallback);
            _search2_cb = new DivisLowLevelAPI.Search2CallbackDelegate(this.Search2Callback);

            for (int i = 0; i < _channel_disconnects.Length; i++)
            {
                _channel_disconnects[i] = new ChannelDisconnectRequests();
            }

            // Set to have 2 second delay
            _DisconnectWaitSeconds = 2;
            // The timer's first tick comes after DisconnectWaitSeconds and then repeats at that
            // period; with 2 it fires every 2000 ms.
            _t_disconnect = new Timer(_DisconnectChannels);
            _t_disconnect.Change(this.DisconnectWaitSeconds * 1000, this.DisconnectWaitSeconds * 1000);

            // The delegates are kept in fields and registered last, after the state they write has
            // been created.
            DivisLowLevelAPI.SetGeneralCallback(_general_cb);
            DivisLowLevelAPI.SetToolsCallback(_tools_cb);
            DivisLowLevelAPI.SetSoundCallback(_sound_cb);
            DivisLowLevelAPI.SetEventCallback(_events_cb);
            DivisLowLevelAPI.SetSearch2Callback(_search2_cb);
        }

        public void UnInitialize()
        {
            // Any exception from the SDK shutdown is discarded, so the caller gets no sign of
            // failure.
            try
            {
                DivisLowLevelAPI.UnInitializeSDK();
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Wrappers
        public int AddSite(ConnectionParameters connect_params)
        {
            // Stays -1 if the SDK rejects the site; a non-negative value is the site index that
            // later calls take.
            int index = -1;

            if (string.IsNullOrEmpty(connect_params.SiteKey))
            {
                // An empty key is replaced with the first 8 hex digits of a new GUID and written
                // back into connect_params, so the caller can read the key that was used.
                connect_params.SiteKey = Guid.NewGuid().ToString().Substring(0,8);
            }

            // The strings are marshaled as ANSI into unmanaged memory for the SDK call.
            IntPtr sitekey = Marshal.StringToCoTaskMemAnsi(connect_params.SiteKey);
            IntPtr ip = Marshal.StringToCoTaskMemAnsi(connect_params.IPAddress);
            IntPtr uname = Marshal.StringToCoTaskMemAnsi(connect_params.Username);
            IntPtr pwd = Marshal.StringToCoTaskMemAnsi(connect_params.Password);

            index = DivisLowLevelAPI.AddSiteInformation(sitekey, ip, uname, pwd, 0, connect_params.GeneralPort, connect_params.ToolsPort, connect_params.SoundPort, connect_params.SetupPort);

            // A site index of 256 or more would fall outside _live_connect_args and throw here.
            if (index > -1)
            {
                _live_connect_args[index] = new LiveConnectResultArgs();
            }

            return index;
        }

        public void DisconnectSearch(int site_index)
        {
            // Passes straight through to the SDK; no local search state is changed.
            DivisLowLevelAPI.DisconnectSearch(site_index);
        }

        public ConnectionStateInfo ConnectSearch(int site_index, string username, string password)
        {
            // Returns LoginSuccess, LoginFailure or NotAuthorized when one arrives within 3 s,
            // Timeout when none does, and Disconnected when the SDK call itself fails.
            return this._ConnectSearch(site_index, username, password);
        }

        private ConnectionStateInfo _ConnectSearch(int site_index, string username, string password)
        {
            // Stays Disconnected when the SDK refuses the request, because no wait happens then.
            ConnectionStateInfo state = ConnectionStateInfo.Disconnected;

            IntPtr uname = Marshal.StringToCoTaskMemAnsi(username);
            IntPtr pwd = Marshal.StringToCoTaskMemAnsi(password);

            // Reset before the request so that stale login results or frames from an earlier
            // search are not read as this reply.
            this._search_query_args.Initialize();
            bool ok = Convert.ToBoolean(DivisLowLevelAPI.ConnectSearch(site_index, uname, pwd));

            if (ok)
            {
                // The login result is reported through the search callback.
                if (this._search_query_args.WaitOne())
                {
                    // This is whatever Search2Callback stored last in the search slot, normally
                    // one of the three login codes.
                    state = this._search_query_args.Result;
                }
                else
                {
                    state = ConnectionStateInfo.Timeout;
                }
            }
            return state;
        }

        public ConnectionStateInfo GetDaysWithImages(int site_index, DateTime date, out bool[] days)
        {
            ConnectionStateInfo state = ConnectionStateInfo.Undefined;
            this._search_query_args_time.Initialize();

            // Stays empty unless the reply state is DateData.
            days = new bool[0];
            
            bool ok = Convert.ToBoolean(DivisLowLevelAPI.GetDaysWithImages(site_index, date.Year, date.Month));

            if (ok)
            {
                if (!this._search_query_args_time.WaitOne())
                {
                    state = ConnectionStateInfo.Timeout;
                }
                else
                {
                    state = this._search_query_args_time.Result;

                    if (state == ConnectionStateInfo.DateData)
                    {
                        // One bool per byte of the raw header, and any nonzero byte counts as
                        // true; for example, bytes {0, 5, 0} become {false, true, false}. Extra
                        // queued replies are dropped.
                        byte[] day_bytes = (byte[])this._search_query_args_time.GetResultData(true);

                        days = new bool[day_bytes.Length];

                        for (int i = 0; i < day_bytes.Length; i++)
                        {
                            days[i] = (day_bytes[i] == 0 ? false : true);
                        }
                    }
                }
            }
            else
            {
                // A failed request reports the search session's last state, not a time-query
                // state. Before any ConnectSearch that state is Undefined, which is reported as
                // Disconnected; after a rejected login it is LoginFailure.
                if (this._search_query_args.Result == ConnectionStateInfo.Undefined)
                {
                    state = ConnectionStateInfo.Disconnected;
                }
                else
                {
                    state = this._search_query_args.Result;
                }
            }

            return state;
        }

        public ConnectionStateInfo GetHoursWithImages(int site_index, DateTime date, out bool[,] hours)
        {
            ConnectionStateInfo state = ConnectionStateInfo.Undefined;
            this._search_query_args_time.Initialize();

            // Stays a 0×0 array unless the reply state is HourData. Otherwise the array is indexed
            // [hour, channel], as Search2Callback builds it.
            hours = new bool[0, 0];

            bool ok = Convert.ToBoolean(DivisLowLevelAPI.GetHoursWithImages(site_index, date.Year, date.Month, date.Day));

            if (ok)
            {
                if (!this._search_query_args_time.WaitOne())
                {
                    state = ConnectionStateInfo.Timeout;
                }
                else
                {
                    state = this._search_query_args_time.Result;

                    if (state == ConnectionStateInfo.HourData)
                    {
                        hours = (bool[,])this._search_query_args_time.GetResultData(true);
                    }
                }
            }
            else
            {
                if (this._search_query_args.Result == ConnectionStateInfo.Undefined)
                {
                    state = ConnectionStateInfo.Disconnected;
                }
                else
                {
                    state = this._search_query_args.Result;
                }
            }

            return state;
        }

        public ConnectionStateInfo GetMinutesWithImages(int site_index, DateTime date, int camera, out bool[] minutes)
        {
            ConnectionStateInfo state = ConnectionStateInfo.Undefined;
            this._search_query_args_time.Initialize();

            // Stays empty unless the reply state is MinuteData; otherwise there is one bool per
            // minute of the requested hour for the given camera.
            minutes = new bool[0];

            bool ok = Convert.ToBoolean(DivisLowLevelAPI.GetMinuteswithImages(site_index, date.Year, date.Month, date.Day, date.Hour, camera));

            if (ok)
            {
                if (!this._search_query_args_time.WaitOne())
                {
                    state = ConnectionStateInfo.Timeout;
                }
                else
                {

                    state = this._search_query_args_time.Result;

                    if (state == ConnectionStateInfo.MinuteData)
                    {
                        minutes = (bool[])this._search_query_args_time.GetResultData(true);
                    }
                }
            }
            else
            {
                if (this._search_query_args.Result == ConnectionStateInfo.Undefined)
                {
                    state = ConnectionStateInfo.Disconnected;
                }
                else
                {
                    state = this._search_query_args.Result;
                }
            }

            return state;
        }


        /// <summary>
        /// Sets the channel that will be used for getting the next image and to 
        /// which site the channel belongs.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="site_index"></param>
        /// <param name="camera"></param>
        /// <returns></returns>
        public bool SetChannelInformation(int channel, int site_index, int camera)
        {
            // The SDK's result is converted to bool, so any nonzero return counts as success.
            return Convert.ToBoolean(DivisLowLevelAPI.SetChannelInformation(channel, site_index, camera));
        }

        /// <summary>
        /// Connects to the DVR Device.
        /// 
        /// This is the old version without site index.  Make sure you call "AddSite()" first and that
        /// this has been added to "ConnectionParameters." 
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public bool ConnectChannel(int channel, string username, string password)
        {
            bool ok = false;

            // lock(this) keeps a connect from interleaving with the disconnect sweep, which also
            // reconnects channels under this lock. This overload does not wait for the login
            // result.
            lock (this)
            {
                ok = this._ConnectChannel(channel, username, password);
            }
            
            return ok;
        }

        public ConnectionStateInfo ConnectChannel(int site_index, int channel, string username, string password)
        {
            // Stays Disconnected when the SDK refuses the connect; a successful call then waits up
            // to 10 s on the site's slot while still holding lock(this).
            ConnectionStateInfo state = ConnectionStateInfo.Disconnected;
            bool ok = false;

            lock (this)
            {
                ok = this._ConnectChannel(channel, username, password);

                if (ok)
                {
                    // Wait to get connected / login state.
                    ok = this._live_connect_args[site_index].WaitOne();
                    if (!ok)
                    {
                        state = ConnectionStateInfo.Timeout;
                    }
                    else
                    {
                        // Get the state
                        state = this._live_connect_args[site_index].ConnectedState == ConnectionStateInfo.Connected ?
                            this._live_connect_args[site_index].LoginState :
                            ConnectionStateInfo.Disconnected;
                    }

                }
            }
            return state;
        }

        public List<int> GetInactiveCameras(int site_index)
        {
            // A site with no slot yields a new empty list. Otherwise the slot's own list is
            // returned, not a copy, so later callbacks show through and edits by the caller change
            // it.
            List<int> cameras = new List<int>();
            if (this._live_connect_args[site_index] != null)
            {
                cameras = this._live_connect_args[site_index].InactiveCameras;
            }
            return cameras;

        }

        public Dictionary<int, string> GetCameraNames(int site_index)
        {
            Dictionary<int, string> cameras = new Dictionary<int, string>();

            // NOTE : Bug in Divis: there might not be camera 0 connected, but will state camera 0 is connected in state
            // even if not present.
            //
            int i;

            // Only indices 0 to 31 are tried; each one is passed to GetCameraName as a channel,
            // and a camera appears only if its caption can be read.
            List<int> inactive = this.GetInactiveCameras(site_index);
            string name;
            for (i = 0; i < 32; i++)
            {
                if (!inactive.Contains(i))
                {
                    if (this.GetCameraName(i, out name))
                    {
                        cameras.Add(i, name);
                    }
                }
            }

            return cameras;
        }


        private bool _ConnectChannel(int channel, string username, string password)
        {
            bool ok = false;

            IntPtr uname = Marshal.StringToCoTaskMemAnsi(username);
            IntPtr pwd = Marshal.StringToCoTaskMemAnsi(password);

            // The SDK's int result becomes false only when it is zero.
            ok = Convert.ToBoolean(DivisLowLevelAPI.ConnectChannel(channel, uname, pwd, 0));

            // The slot is marked connected, and the credentials are stored, even when the SDK call
            // failed, so the sweep may later reconnect this channel with them.
            this._channel_disconnects[channel].SetConnected();
            this._channel_disconnects[channel].Username = username;
            this._channel_disconnects[channel].Password = password;

            return ok;
        }

        /// <summary>
        /// Asynchronous call to disconnect a channel.  Timings might be slightly 
        /// different than "DisconnectWaitSeconds"
        /// </summary>
        /// <param name="channel"></param>
        public void DisconnectChannel(int channel)
        {
            // No lock(this) is taken here; the slot's own lock is enough, and the timer sweep
            // performs the actual disconnect later.
            this._channel_disconnects[channel].SetDisconnected();
        }

        /// <summary>
        /// Disconnects all channels
        /// </summary>
        public void DisconnectAll()
        {
            // Every slot is only marked. Each channel is actually disconnected on the first sweep
            // after its own connect window has passed.
            lock (this)
            {
                for (int i = 0; i < 64; i++)
                {
                    this._channel_disconnects[i].SetDisconnected();
                }
            }
        }

        private void _DisconnectChannels(object state)
        {

            // Runs on a timer thread. Holding lock(this) keeps connects and the connected-channel
            // query from seeing a half-finished sweep.
            lock (this)
            {
                bool im_credentials_req = false;

                for (int i = 0; i < 64; i++)
                {
                    // Always check to get the disconnect seconds like its changed in real time.
                    this._channel_disconnects[i].DisconnectWaitSeconds = this._DisconnectWaitSeconds;

                    if (this._channel_disconnects[i].CanDisconnect())
                    {

                        // enables disconnection between live connection and playback
                        DivisLowLevelAPI.DisconnectChannel(i);

                        // IM credentials might need to be re-requested after disconnection
                        im_credentials_req = im_credentials_req || true;

                        // Handlers run right here on the timer thread, still inside lock(this).
                        if (ChannelDisconnected != null)
                        {
                            ChannelDisconnectedEventArgs arg = new ChannelDisconnectedEventArgs();
                            arg.Channel = i;
                            ChannelDisconnected(this, arg);
                        }
                    }
                }

                // For example, with channels 1 and 2 connected and DisconnectChannel(1) called,
                // the sweep disconnects 1, raises the event with Channel 1, and then reconnects 2
                // with its stored credentials.
                if (im_credentials_req)
                {
                    // Reconnect the channels that are still marked as connected.
                    for (int i = 0; i < 64; i++)
                    {
                        // Channels whose disconnect has gone through are no longer Connected, so
                        // only channels that were not disconnected on this pass are reconnected,
                        // using the credentials stored at their last connect. Channels still waiting
                        // for their disconnect are left to it, as a reconnect would cancel it.
                        if (this._channel_disconnects[i].Connected && !this._channel_disconnects[i].DisconnectRequested())
                        {
                            // The result is ignored. SetConnected inside _ConnectChannel restarts
                            // this channel's connect window, so a disconnect requested soon
                            // afterwards waits the full period again.
                            this._ConnectChannel(i, this._channel_disconnects[i].Username, this._channel_disconnects[i].Password);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if there is still one or more channels connected
        /// </summary>
        /// <param name="connected_channels"></param>
        /// <returns></returns>
        public bool ChannelsStillConnected(out List<int> connected_channels)
        {
            // A channel with a pending disconnect still counts as connected until a sweep releases
            // it.
            connected_channels= new List<int>();

            lock (this)
            {
                for (int i = 0; i < 64; i++)
                {
                    if (this._channel_disconnects[i].Connected)
                    {
                        connected_channels.Add(i);
                    }
                }
            }
            return connected_channels.Count > 0;
        }

        #endregion

        #region Callbacks
        public void GeneralCallback(IntPtr pOwner, int nSiteIndex, int nState, int nChannel, int nCamera,
                                                  int nWidth, int nHeight, IntPtr lpData, uint dwLen,
                                                  IntPtr lpTextHeader, IntPtr lpTextData)
        {
            // One object per callback serves three uses: it goes onto the camera's stack, into the
            // event, and drives the per-site state updates below.
            DivisImageData data = new DivisImageData();
            
            data.SiteIndex = nSiteIndex;
            // Save both camera and channel as camera as many applications
            // uses / implements the concepts of receiving images only
            // on a camera basis.
            data.Channel = nCamera;
            data.Camera = nCamera;

            // Codes that are not enum members, such as 50, are stored as Undefined.
            if (Enum.IsDefined(typeof(ConnectionStateInfo), nState))
            {
                data.ConnectionState = (ConnectionStateInfo)nState;
            }
            else
            {
                data.ConnectionState = ConnectionStateInfo.Undefined;
            }

            // NOTE NOTE NOTE - Time seems to be local and not utc
            data.ReceiveTime = System.DateTime.Now;
              
            if (data.ConnectionState == ConnectionStateInfo.ImageFrameReceived)
            {
                // Pixels are copied during the callback. Width and Height keep the SDK's values,
                // including a negative height.
                data.BitmapData = this.GetImageData(lpData, nWidth, nHeight);
                data.Width = nWidth;
                data.Height = nHeight;
            }

            if (data.ConnectionState == ConnectionStateInfo.Connected)
            {
                // This only records the connection; ConnectChannel is released later, when a login
                // code arrives.
                this._live_connect_args[nSiteIndex].ConnectedState = ConnectionStateInfo.Connected;
            }

            if (data.ConnectionState == ConnectionStateInfo.LoginSuccess || data.ConnectionState == ConnectionStateInfo.LoginFailure)
            {
                this._live_connect_args[nSiteIndex].LoginState = data.ConnectionState;
                this._live_connect_args[nSiteIndex].SetSignal();
            }

            if (data.ConnectionState == ConnectionStateInfo.CameraNotInUse)
            {
                // Each report appends the camera, so a repeated report adds a duplicate entry.
                this._live_connect_args[nSiteIndex].InactiveCameras.Add( nCamera);
            }

            // Use the Camera to store images.  To get a live image you need a camera and
            // not the channel
            // Each camera will have its own image queue.
            if (data.Camera > -1 && data.Channel > -1)
            {
                lock (this.SyncObject[data.Channel])
                {
                    // Clearing when more than one entry is present keeps each stack at one or two
                    // items: the count goes 0, 1, 2, then back to 1 on the next push.
                    if (this.ImageStack[data.Channel].Count > 1)
                        this.ImageStack[data.Channel].Clear();

                    this.ImageStack[data.Channel].Push(data);
                }
            }

            if (data.ConnectionState != ConnectionStateInfo.ImageFrameReceived &&
                data.ConnectionState != ConnectionStateInfo.VideoLoss)
            {
                this._debug_log.WriteToLog("General Callback State : " + nState.ToString() + ", Ch:" + data.Channel + ", Cam:" + data.Camera);
            }

            if (this.GeneralEventCallback != null)
            {
                // The SDK callback returns without waiting for handlers. The same data object is
                // already on the stack.
                ThreadPool.QueueUserWorkItem(this._DoGeneralEventCallback, data);
            }
        }

        private void _DoGeneralEventCallback(object state)
        {
            // Runs on a thread-pool thread; the state argument is the DivisImageData queued by
            // GeneralCallback.
            GeneralCallbackEventArgs eventargs = new GeneralCallbackEventArgs();

            eventargs.ImageData = (DivisImageData)state;

            // The last handler may have gone since this call was queued.
            GeneralCallbackEventDelegate callback = this.GeneralEventCallback;
            if (callback != null)
                callback(this, eventargs);
        }

        /// <summary>
        /// Retrieves image data as 24bit RGB. Call only once on a data pointer. The next time the pointer is
        /// free by its owner.
        /// </summary>
        /// <param name="lpdata"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        private byte[] GetImageData(IntPtr lpdata, int width, int height)
        {
            byte[] data = new byte[0];

            int bmpdata_len = 0;

            // Only the sign is dropped here, for the size calculation; the callers store the
            // signed height separately.
            if (height < 0)
                height *= -1;

            if (width > 0 && height > 0)
            {
                // For example, 352 wide and -288 high gives 352 × 288 × 3 = 304128 bytes. A width
                // or height of zero gives an empty array.
                bmpdata_len = height * width * 3;

                try
                {
                    data = new byte[bmpdata_len];
                    Marshal.Copy(lpdata, data, 0, bmpdata_len);
                    lpdata = IntPtr.Zero;
                }
                catch (Exception)
                {
                    // Any failed allocation or copy yields an empty array, which Search2Callback
                    // then treats as "no frame".
                    data = new byte[0];
                }
            }
            return data;
        }

        private void ToolsCallback(IntPtr pOwner, uint nSiteIndex, Int32 State, Int32 Channel, Int32 Camera, IntPtr lpHeader, uint dwHeaderLen)
        {
            // Every tools state is logged; only ImageColourInformation is acted on below.
            this._debug_log.WriteToLog("Tools Callback State : " + State.ToString());

            if (State == (int)ConnectionStateInfo.ImageColourInformation)
            {
                DivisLowLevelAPI._COLOURHEADER_PARAMS_DIVIS colours = new DivisLowLevelAPI._COLOURHEADER_PARAMS_DIVIS();
                // Read here for logging only; the branch below reads the header again into its own
                // structure.
                colours = (DivisLowLevelAPI._COLOURHEADER_PARAMS_DIVIS)Marshal.PtrToStructure(lpHeader, typeof(DivisLowLevelAPI._COLOURHEADER_PARAMS_DIVIS));

                this._debug_log.WriteToLog("Tools Callback, Colour Information" + Environment.NewLine +
                                           "Channel/Camera : " + Channel.ToString() + "/" + Camera.ToString() + Environment.NewLine +
                                           "Brightness:" + colours.Brightness.ToString() +
                                           ", Contrast:" + colours.Contrast.ToString() +
                                           ", Saturation:" + colours.Saturation.ToString() +
                                           ", Hue:" + colours.Hue.ToString());
            }
            if (State == (int)ConnectionStateInfo.ImageColourInformation)
            {
                DivisLowLevelAPI._COLOURHEADER_PARAMS_DIVIS colours = new DivisLowLevelAPI._COLOURHEADER_PARAMS_DIVIS();
                colours = (DivisLowLevelAPI._COLOURHEADER_PARAMS_DIVIS)Marshal.PtrToStructure(lpHeader, typeof(DivisLowLevelAPI._COLOURHEADER_PARAMS_DIVIS));

                ImageProperties properties = new ImageProperties();

                properties.Siteindex = (int)nSiteIndex;
                properties.Channel = Channel;
                properties.Camera = Camera;
                properties.Brightness = colours.Brightness;
                properties.Contrast = colours.Contrast;
                properties.Hue = colours.Hue;
                properties.Saturation = colours.Saturation;

                // The result and payload are written before the signal, so GetImageProperties sees
                // both once its wait returns.
                this._image_properties_query_args.Result = ConnectionStateInfo.ImageColourInformation;
                this._image_properties_query_args.AddResultData(properties);
                this._image_properties_query_args.SetSignal();
            }
        }

        private void EventCallback(IntPtr pOwner, uint nSiteIndex,
                                                  Int32 State, Int32 Camera)
        {
            // Event-callback states are only logged; no request waits on them.
            this._debug_log.WriteToLog("Event Callback State : " + State.ToString());
        }

        private void SetupCallback(IntPtr pOwner, uint nSiteIndex,
                                                   Int32 State,
                                                   IntPtr lpData,
                                                   uint dwLen)
        {
            // Only logs the state.
            this._debug_log.WriteToLog("Setup Callback State : " + State.ToString());
        }

        /// <summary>
        /// Registered in Initialize. Its body is empty, so sound callbacks are dropped.
        /// </summary>
        private void SoundCallback(IntPtr pOwner, uint nSiteIndex,
                                                  Int32 State,
                                                  Int32 Camera,
                                                  IntPtr lpData,
                                                  uint dwLen)
        {
        }

        /// <summary>
        /// Information could be sent in chronological order as follows:
        /// 1. Date information (10)
        /// 2. Hour information (11)
        /// 3. Minute information (12)
        /// 4. Camera image (0)
        /// </summary>
        /// <param name="pOwner"></param>
        /// <param name="nSiteIndex"></param>
        /// <param name="nState"></param>
        /// <param name="nCamera"></param>
        /// <param name="lpHeader"></param>
        /// <param name="dwHeaderLen"></param>
        /// <param name="nWidth"></param>
        /// <param name="nHeight"></param>
        /// <param name="lpData"></param>
        /// <param name="dwLen"></param>
        /// <param name="lpTextHeader"></param>
        /// <param name="lpTextData"></param>
        /// <param name="lpEncData"></param>
        /// <param name="dwEncLen"></param>
        /// <param name="nCodecType"></param>
        /// <param name="nKey"></param>
        private void Search2Callback(IntPtr pOwner, int nSiteIndex, int nState, int nCamera, IntPtr lpHeader, uint dwHeaderLen, int nWidth, int nHeight, IntPtr lpData, uint dwLen, IntPtr lpTextHeader, IntPtr lpTextData, IntPtr lpEncData, uint dwEncLen, int nCodecType, int nKey)
        {
            // The states are tested with separate if blocks; since their codes are all different,
            // at most one block acts on each callback.
            this._debug_log.WriteToLog("Search Callback State : " + nState.ToString());

            #region Connection

            // Connected (110) and Disconnected (111) pass this test but set nothing, so
            // ConnectSearch keeps waiting for a login code until it times out.
            if (nState >= (int)ConnectionStateInfo.Connected)
            {
                if (nState == (int)ConnectionStateInfo.LoginSuccess)
                {
                    this._search_query_args.Result = ConnectionStateInfo.LoginSuccess;
                    this._search_query_args.SetSignal();
                }

                if (nState == (int)ConnectionStateInfo.LoginFailure)
                {
                    this._search_query_args.Result = ConnectionStateInfo.LoginFailure;
                    this._search_query_args.SetSignal();
                }

                if (nState == (int)ConnectionStateInfo.NotAuthorized)
                {
                    this._search_query_args.Result = ConnectionStateInfo.NotAuthorized;
                    this._search_query_args.SetSignal();
                }
            }

            #endregion

            #region Search Information
            if (nState == (int)ConnectionStateInfo.DateData)
            {
                // The raw header bytes are kept as they are; GetDaysWithImages turns each byte
                // into a bool.
                byte[] data = new byte[dwHeaderLen];
                Marshal.Copy(lpHeader, data, 0, (int)dwHeaderLen);
                this._search_query_args_time.Result = ConnectionStateInfo.DateData;
                this._search_query_args_time.AddResultData(data);
                this._search_query_args_time.SetSignal();
            }

            if (nState == (int)ConnectionStateInfo.HourData)
            {
                DivisLowLevelAPI._HOUR_INFO_PARAMS_DIVIS divis_hours;
                divis_hours = new DivisLowLevelAPI._HOUR_INFO_PARAMS_DIVIS();
                divis_hours = (DivisLowLevelAPI._HOUR_INFO_PARAMS_DIVIS)Marshal.PtrToStructure(lpHeader, typeof(DivisLowLevelAPI._HOUR_INFO_PARAMS_DIVIS));

                DivisLowLevelAPI.HOUR_INFO_PARAMS hours;
                hours = new DivisLowLevelAPI.HOUR_INFO_PARAMS();
                // 24 x 64 array for representing all hours x channels
                hours.Hours = new bool[divis_hours.Hours.Length, divis_hours.Hours[0].Channels.Length];
                for (int i = 0; i < divis_hours.Hours.Length; i++)
                {
                    for (int j = 0; j < divis_hours.Hours[i].Channels.Length; j++)
                    {
                        hours.Hours[i, j] = false;
                        // Only bytes 1 to 254 mark an hour as having images; 0 and 255 both give
                        // false. For example, 3 gives true and 255 gives false.
                        if (divis_hours.Hours[i].Channels[j] > 0 && divis_hours.Hours[i].Channels[j] < 255)
                        {
                            hours.Hours[i, j] = true;
                        }
                    }
                }

                this._search_query_args_time.Result = ConnectionStateInfo.HourData;
                this._search_query_args_time.AddResultData(hours.Hours);
                this._search_query_args_time.SetSignal();
            }

            if (nState == (int)ConnectionStateInfo.MinuteData)
            {
                DivisLowLevelAPI._MINUTE_INFO_PARAMS_DIVIS divis_minutes;
                divis_minutes = new DivisLowLevelAPI._MINUTE_INFO_PARAMS_DIVIS();
                divis_minutes.Minutes = new byte[60];
                divis_minutes = (DivisLowLevelAPI._MINUTE_INFO_PARAMS_DIVIS)Marshal.PtrToStructure(lpHeader, typeof(DivisLowLevelAPI._MINUTE_INFO_PARAMS_DIVIS));

                DivisLowLevelAPI.MINUTE_INFO_PARAMS minutes;
                minutes = new DivisLowLevelAPI.MINUTE_INFO_PARAMS();
                minutes.Minutes = new bool[divis_minutes.Minutes.Length];
                for (int i = 0; i < divis_minutes.Minutes.Length; i++)
                {
                    minutes.Minutes[i] = false;
                    // The same rule as for hours: only bytes 1 to 254 count as true.
                    if (divis_minutes.Minutes[i] > 0 && divis_minutes.Minutes[i] < 255)
                    {
                        minutes.Minutes[i] = true;
                    }
                }

                this._search_query_args_time.Result = ConnectionStateInfo.MinuteData;
                this._search_query_args_time.AddResultData(minutes.Minutes);
                this._search_query_args_time.SetSignal();

            }
            #endregion


            // dwLen is not used for any meaningful data even when documentation
            // states it to be used.

            #region Frame data received.
            if (nState == (int)ConnectionStateInfo.ImageFrameReceived)
            {
                DivisLowLevelAPI._SEARCHHEADER_PARAMS_DIVIS header;
                header = new DivisLowLevelAPI._SEARCHHEADER_PARAMS_DIVIS();
                // The header supplies the recording time, used both for the log line and for
                // ReceiveTime.
                header = (DivisLowLevelAPI._SEARCHHEADER_PARAMS_DIVIS)Marshal.PtrToStructure(lpHeader, typeof(DivisLowLevelAPI._SEARCHHEADER_PARAMS_DIVIS));
                this._debug_log.WriteToLog("Camera:" + nCamera.ToString() + " time:" + header.ToDateTime().ToString() + ":" + header.ToDateTime().Millisecond.ToString());
                

                SearchCallbackEventArgs data = new SearchCallbackEventArgs();
                data.SiteIndex = nSiteIndex;
                data.Camera = nCamera;

                // Inside this block nState is always 0, so the state is always ImageFrameReceived.
                if (Enum.IsDefined(typeof(ConnectionStateInfo), nState))
                {
                    data.ConnectionState = (ConnectionStateInfo)nState;
                }
                else
                {
                    data.ConnectionState = ConnectionStateInfo.Undefined;
                }

                DivisImageData extended_data = new DivisImageData();
                extended_data.Camera = data.Camera;
                extended_data.ReceiveTime = header.ToDateTime();
                extended_data.ConnectionState = data.ConnectionState;

                // With no data pointer, BitmapData stays empty. The frame is then neither queued
                // nor signalled, and the waiter times out or takes a later frame.
                if (data.ConnectionState == ConnectionStateInfo.ImageFrameReceived && lpData != IntPtr.Zero)
                {
                    data.ImageData = this.GetImageData(lpData, nWidth, nHeight);
                    data.Width = nWidth;
                    data.Height = nHeight;
                    extended_data.BitmapData = data.ImageData;
                    extended_data.Height = data.Height;
                    extended_data.Width = data.Width;
                }



                if (data.Camera > -1 && extended_data.BitmapData.Length > 0)
                {
                    // Frames accumulate in the queue when several arrive for one request, and
                    // GetNextPresetImage drains them before sending a new request.
                    this._search_query_args.Result = ConnectionStateInfo.ImageFrameReceived;
                    this._search_query_args.AddResultData(extended_data);
                    this._search_query_args.SetSignal();
                }
            }
            #endregion

            #region Other : Errors and End of Search.
            if (nState == (int)ConnectionStateInfo.ImageDataError)
            {
                this._search_query_args.Result = ConnectionStateInfo.ImageDataError;
                // Emptying the queue before signalling means the waiter gets the error state with
                // no image, and any frames still queued are lost.
                this._search_query_args.ClearResultData();
                this._search_query_args.SetSignal();
            }

            if (nState == (int)ConnectionStateInfo.EndOfSearchFound)
            {
                this._search_query_args.Result = ConnectionStateInfo.EndOfSearchFound;
                // As with the error above, queued frames are dropped so that the end-of-search
                // state is what the waiter returns.
                this._search_query_args.ClearResultData();
                this._search_query_args.SetSignal();

            }

            #endregion
        }

        #endregion

        # region Playback methods

        public bool StartPlayback(int site_index, DateTime date, int camera, int delay, int skip, int move_type)
        {
            // These are 32-entry flag arrays: only the requested camera is set in play, and allow
            // is all zeros. The camera must therefore be 0 to 31.
            int[] allow = new int[32];
            allow.Initialize();
            int[] play = new int[32];
            play.Initialize();
            // The SDK's result is converted to bool, so any nonzero value counts as success.
            play[camera] = 1;

            return Convert.ToBoolean(DivisLowLevelAPI.StartPlayback(site_index,
                                                                date.Year,
                                                                date.Month, 
                                                                date.Day, 
                                                                date.Hour, 
                                                                date.Minute, 
                                                                date.Second,
                                                                play, 
                                                                allow, 
                                                                delay,
                                                                skip,
                                                                0,
                                                                move_type,
                                                                0));                                                                
        }

        /// <summary>
        /// This function is used in loop (no actual effect) and is not a user call 
        /// required since a preset is requested / movetype == 4
        /// </summary>
        /// <returns></returns>
        public int SetSearchStartingSecond(int site_index, DateTime date, int camera)
        {
            // Milliseconds appear only in the log; the SDK receives the date down to whole
            // seconds.
            this._debug_log.WriteToLog("Camera :" + camera.ToString()
                                       + " Time:" + date.ToString() + ":" + date.Millisecond.ToString()
                                       );

            return DivisLowLevelAPI.SetSearchStartingSecond(site_index,
                                                            date.Year,
                                                            date.Month,
                                                            date.Day,
                                                            date.Hour,
                                                            date.Minute,
                                                            date.Second,
                                                            camera);
        }

        public void ClearImageBackupQueue()
        {
            // Drops queued playback frames so that the next GetNextPresetImage sends a fresh
            // request instead of serving old frames.
            this._search_query_args.ClearResultData();
        }

        /// <summary>
        /// direction = 8 goes up on stack (forward in time) - live direction
        /// 4 goes down on stack ( backward in time and reversing time at beginning)
        /// direction = 8  main loop
        /// </summary>
        /// <param name="site_index"></param>
        /// <param name="type">PLAYBACK_DOWN_DIVIS | PLAYBACK_FORCE_DIVIS</param>
        /// <param name="skip"></param>
        /// <param name="image_data"></param>
        /// <returns></returns>
        public ConnectionStateInfo GetNextPresetImage(int site_index, int type, int skip, out DivisImageData image_data)
        {
            // direction = 4 goes down on stack ( backward in time) - not live direction
            image_data = null;
            // Stays Disconnected when StartPresetPlayback fails, since the loop then ends without
            // a wait. Queued frames are served first, without any SDK call.
            ConnectionStateInfo state = ConnectionStateInfo.Disconnected;

            bool loop = true;

            // The budget is reset with the current maximum. A new SearchGetNextImageRetries value
            // copied in below takes effect only at the next reset, which comes with the next reply
            // or the next call.
            this._search_query_args.ResetRetries();


            while (loop)
            {
                this._debug_log.WriteToLog("Getting new image");
                loop = false;
                this._debug_log.WriteToLog("Image Backup Queue Count :" + this._search_query_args.ResultDataCount());

                // Check if there already are an earlier request in the backup queue
                if (this._search_query_args.ResultDataExists())
                {
                    this._debug_log.WriteToLog("Got image from queue");
                    // Takes the oldest queued frame and leaves the rest for later calls.
                    image_data = (DivisImageData)this._search_query_args.GetResultData(false);
                    state = ConnectionStateInfo.ImageFrameReceived;
                }
                else
                {
                    // If there are not images in queue then request new ones.
                    this._search_query_args.Initialize();
                    bool ok = Convert.ToBoolean(DivisLowLevelAPI.StartPresetPlayback(site_index, type, skip));
                    this._debug_log.WriteToLog("StartPresetPlayback, result:" + ok.ToString()
                            + " [index:" + site_index.ToString()
                            + ",type:" + type.ToString()
                            + ",skip:" + skip.ToString()
                            + "]");

                    if (ok)
                    {
                        // modifies the maximum amount of retries
                        if (this.SearchGetNextImageRetries > 0)
                        {
                            this._search_query_args.MaximumGetNextImageRetries = this.SearchGetNextImageRetries;
                        }

                        if (!this._search_query_args.WaitOne())
                        {
                            state = ConnectionStateInfo.Timeout;

                            // Did the timeout generate actual image data
                            if (this._search_query_args.ResultDataExists())
                            {
                                // A frame that arrived just after the wait gave up is still
                                // queued; the next pass serves it and changes the state to
                                // ImageFrameReceived.
                                loop = true;
                            }
                            else
                            {

                                // If not check for a new request
                                loop = this._search_query_args.Retry();
                            }
                            this._debug_log.WriteToLog("Timeout, retry :" + loop.ToString());

                        }
                        else
                        {
                            // The reply can be a frame, ImageDataError, EndOfSearchFound, or a
                            // late login code. Only a frame yields image data.
                            state = this._search_query_args.Result;
                        }

                        // After a timeout the state is Timeout, so this block is skipped and any
                        // late frame is taken on the next pass.
                        if (state == ConnectionStateInfo.ImageFrameReceived)
                        {
                            this._debug_log.WriteToLog("got image from new call");
                            image_data = (DivisImageData)this._search_query_args.GetResultData(false);
                        }
                    }
                }
            }
            return state;
        }

        private void GetSecondsWithImages(int site_index, DateTime date, int camera)
        {

            // Issues the request for the given minute and camera; the call's result is not
            // returned to the caller.
            bool success = Convert.ToBoolean(DivisLowLevelAPI.GetSecondsWithImages(site_index,
                                                                    date.Year,
                                                                    date.Month,
                                                                    date.Day,
                                                                    date.Hour,
                                                                    date.Minute,
                                                                    camera));
        }
        #endregion

        #region Image Properties (colour information)
        public bool GetCameraName(int channel, out string name)
        {
            // The caption buffer is 256 characters, and the same size is passed to the SDK.
            StringBuilder caption = new StringBuilder(256);
            // Stays empty when the SDK call fails.
            name = string.Empty;

            bool success = Convert.ToBoolean(DivisLowLevelAPI.GetCameraCaption(channel, caption, 256));

            if (success)
            {
                name = caption.ToString();
            }

            return success;
        }

        public bool GetImageProperties(int channel, out ImageProperties properties)
        {
            // Reset before the request so that a reply arriving before the wait begins is still
            // seen.
            this._image_properties_query_args.Initialize();
            bool success = Convert.ToBoolean(DivisLowLevelAPI.GetImageProperties(channel));

            properties = null;
            if (success)
            {

                // A missing reply within 3 s turns an accepted request into false, and properties
                // stays null.
                if (!this._image_properties_query_args.WaitOne())
                {
                    success = false;
                }
                else
                {
                    // Takes the first reply and drops any extras.
                    properties = (ImageProperties)this._image_properties_query_args.GetResultData(true);
                }
            }

            return success;
        }

        // Colours need valid settings according to the Divis documentation
        public bool SetImageProperties(int channel, ImageProperties properties)
        {
            // IsValid guarantees each value fits a byte before the casts below.
            bool success = properties.IsValid();

            if (success)
            {
                DivisLowLevelAPI._COLOURHEADER_PARAMS_DIVIS colours = new DivisLowLevelAPI._COLOURHEADER_PARAMS_DIVIS();

                colours.Brightness = (byte)properties.Brightness;
                colours.Contrast = (byte)properties.Contrast;
                colours.Hue = (byte)properties.Hue;
                colours.Saturation = (byte)properties.Saturation;

                // The structure is copied into a fresh unmanaged block for the SDK call, and the
                // block is freed as soon as that call returns.
                IntPtr lpdata = Marshal.AllocHGlobal(Marshal.SizeOf(colours));
                Marshal.StructureToPtr(colours, lpdata, true);

                success = Convert.ToBoolean(DivisLowLevelAPI.SetImageProperties(channel, lpdata));
                Marshal.FreeHGlobal(lpdata);
            }
            return success;
        }

        #endregion

        #region Shutdown

        /// <summary>
        /// Callback must be set prior to calling or a null callback 
        /// occurs in the method
        /// </summary>
        /// <param name="site_index"></param>
        /// <param name="command"></param>
        public bool ShutdownCommand(int site_index, ShutdownCommands command)
        {
            // The command's int value is passed through (Restart is 1, Shutdown is 2), and a
            // nonzero SDK result means true.
            return Convert.ToBoolean(DivisLowLevelAPI.ShutDownCommandTest(site_index, (int)command));
        }

        #endregion
        #endregion

        #region Live Video
        public bool GetLiveImageFromStack(int camera, out DivisImageData image_data)
        {
            bool ok = false;
            image_data = null;
            // Only the upper bound is checked, so a negative camera throws
            // IndexOutOfRangeException.
            if (camera < 32)
            {
                lock (this.SyncObject[camera])
                {
                    if (ImageStack[camera].Count > 0)
                    {
                        // Pops the newest entry and clears the rest, so each entry is read at most
                        // once. The method returns false until GeneralCallback pushes again.
                        image_data = ImageStack[camera].Pop();
                        this.ImageStack[camera].Clear();
                        ok = true;
                    }
                }
            }
            return ok;
        }
        #endregion

        #region PTZ camera control
        public bool SendPTZCommand(int channel, PTZCommand command, bool start)
        {
            // Commands without a preset always send preset 0.
            return SendPTZCommand(channel, command, start, 0);
        }

        public bool SendPTZCommand(int channel, PTZCommand command, bool start, int preset)
        {
            // The start flag is sent inverted: true is passed as 0 and false as 1.
            return Convert.ToBoolean(DivisLowLevelAPI.SendPTZCommand(
                                        channel,
                                        (int)command,
                                        (start ? 0 : 1),
                                        preset));

        }
        #endregion

        #region Authorization
        public bool IsUserAuthorized(int site_index, AuthorizationRequest request)
        {
            bool ok = false;
            // Settings is the starting value, and any request outside the three listed members
            // keeps it.
            DivisLowLevelAPI._USERAUTHORITY authority = DivisLowLevelAPI._USERAUTHORITY.USERAUTHORITY_SETTING;

            switch (request)
            {
                case AuthorizationRequest.Settings:
                    authority = DivisLowLevelAPI._USERAUTHORITY.USERAUTHORITY_SETTING;
                    break;
                case AuthorizationRequest.Search:
                    authority = DivisLowLevelAPI._USERAUTHORITY.USERAUTHORITY_SEARCH;
                    break;
                case AuthorizationRequest.PTZControl:
                    authority = DivisLowLevelAPI._USERAUTHORITY.USERAUTHORITY_CONTROL;
                    break;
            }

            int response = DivisLowLevelAPI.IsUserAuthorized(site_index, (int)authority);

            // Any response other than RETURNAUTH_SUCCESS counts as not authorized.
            ok = (response == (int)DivisLowLevelAPI._RETURNAUTH.RETURNAUTH_SUCCESS ? true : false);

            return ok;
        }
        #endregion

        #region State information
        public ConnectionStateInfo GetChannelConnectionState(int channel)
        {
            int state = DivisLowLevelAPI.GetChannelConnectionState(channel);

            ConnectionStateInfo state_info = ConnectionStateInfo.Undefined;
            // A raw state that is not an enum member, such as 50, is reported as Undefined.
            if (Enum.IsDefined(typeof(ConnectionStateInfo), state))
            {
                state_info = (ConnectionStateInfo)state;
            }
            else
            {
                state_info = ConnectionStateInfo.Undefined;
            }

            return state_info;
        }
        #endregion
    }
}
