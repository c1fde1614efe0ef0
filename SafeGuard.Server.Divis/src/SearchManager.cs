using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Drawing;
using System.Drawing.Imaging;
using SafeGuard.Utilities.Logging;
using SafeGuard.Server.Divis.ClientUtilities;

namespace SafeGuard.Server.Divis
{
    /// <summary>
    /// Drives image playback from a DivisHighLevelAPI connection through a System.Timers.Timer, and
    /// answers day, hour and minute queries into an ImageTable. ImageDataReceived is raised on the
    /// timer's thread-pool thread, not the UI thread.
    /// </summary>
    public class SearchManager
    {
        public delegate void ImageDataReceivedDelegate(object                   sender,
                                                       ImageReceivedEventArgs e);

        public enum SearchDirection
        {
            Forward,
            Reverse,
            SingleForward,
            SingleReverse,
            Stop
        };

        public class ImageReceivedEventArgs : EventArgs
        {
            /// <summary>
            /// Gets or sets the image data.
            /// </summary>
            /// <value>The image data.</value>
            public DivisHighLevelAPI.DivisImageData ImageData
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the fatal error in search.
            /// </summary>
            /// <value>
            /// <c>true</c> if [fatal error]; otherwise, <c>false</c>.
            /// </value>
            public bool FatalError
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the error message.
            /// </summary>
            /// <value>The error message.</value>
            public String ErrorMessage
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets whether reverse play has passed the oldest recording; such an event
            /// carries no image data.
            /// </summary>
            public bool EndSearchTimeReached
            {
                get;
                set;
            }
            public ImageReceivedEventArgs()
            {
                FatalError = false;
                ErrorMessage = String.Empty;
                EndSearchTimeReached = false;
            }
        };

        public bool DebugLog
        {
            get
            {
                return _DebugLog;
            }
            set
            {
                _DebugLog = value;

                // Text-file logging follows the DebugLog flag. The flag is passed to the recorder
                // connection only when one was supplied.
                _debug_log.TextFileLoggingEnabled = _DebugLog;

                if(_divis != null)
                    _divis.DebugLog = _DebugLog;
            }
        }

        #region Private types
        /// <summary>
        /// Holds the time and camera of the most recently delivered image. IsSet becomes true only
        /// through the LastImageTime setter, never by setting Camera.
        /// </summary>
        private class LastImageInformation
        {
            private DateTime _LastImageTime;

        #region Public properties

            public bool     IsSet 
            { 
                get; 
                set;
            }

            public int      Camera 
            { 
                get; 
                set; 
            }

            public DateTime LastImageTime 
            { 
                get { return _LastImageTime; } 
                set 
                {
                    _LastImageTime = value;
                    IsSet = true;
                }
            }
        #endregion Public properties

        #region Constructor

            public LastImageInformation()
            {
                IsSet = false;
                // -1 marks that no camera has been recorded yet.
                this.Camera = -1;
            }

        #endregion Constructor
        };

        /// <summary>
        /// Playback settings shared by the calling thread and the timer thread. Only Speed is read
        /// and written under a lock.
        /// </summary>
        private class SearchParameters
        {
            private object  _sync = new object();
            private int     _Speed;

        #region Public properties

            /// <summary>
            /// Gets or sets the speed.
            /// </summary>
            /// <value>The speed.</value>
            public int Speed 
            {
                get
                {
                    int speed=0;

                    lock(_sync)
                    {
                        speed = _Speed;
                    }

                    return speed;
                }

                // Out-of-range speeds are clamped, not rejected. For example, 45 becomes 30 and -5
                // becomes 0.
                set
                {
                    int speed;

                    lock(_sync)
                    {
                      speed = value;

                      if (speed < 0)
                          speed = 0;

                      if (speed > 30)
                          speed = 30;

                      _Speed = speed;
                    }
                }       
            }

            /// <summary>
            /// Gets or sets the direction.
            /// </summary>
            /// <value>The direction.</value>
            public SearchDirection Direction 
            { 
                get; 
                set; 
            }

            /// <summary>
            /// Gets or sets the selected month image table.
            /// </summary>
            /// <value>The selected month image table.</value>
            public ImageTable SelectedMonthImageTable 
            { 
                get; 
                set; 
            }

            /// <summary>
            /// Gets or sets the index of the site.
            /// </summary>
            /// <value>The index of the site.</value>
            public int SiteIndex 
            { 
                get; 
                set; 
            }
        #endregion Public properties

        #region Constructor
            public SearchParameters()
            {
                this.SelectedMonthImageTable = null;
                this.Direction               = SearchDirection.Forward;
                this._Speed                  = 0;
                // -1 means no site has been chosen. Play sets the real index before the timer
                // first runs.
                this.SiteIndex               = -1;
            }
        #endregion Constructor

        #region Public methods
        /// <summary>
        /// 
        /// Converts the direction.
        /// </summary>
        /// <returns>converts the direction to the int form </returns>
        public int ConvertDirectionToDivis()
        {
            int direction_int = 3;

            switch(this.Direction)
            {
                case SearchDirection.Forward:
                {
                    direction_int = 3;
                    break;
                }
                case SearchDirection.Reverse:
                {
                    direction_int = 2;
                    break;
                }   
                case SearchDirection.SingleForward:
                {
                    direction_int = 3;
                    break;
                }
                case SearchDirection.SingleReverse:
                {
                    direction_int = 2;
                    break;
                }
                default:
                {
                    //direction_int remains default.
                    break;
                }              
            }

            return direction_int;
        }

        #endregion Public methods
    };
#endregion Private types

        private DivisHighLevelAPI     _divis;

        private Timer                 _t_play      = new Timer();

        private bool                  _stop;
        private object                _sync_object = new object();

        private DebugLogging          _debug_log   = new SafeGuard.Utilities.Logging.DebugLogging();

        private LastImageInformation  _last_image_info = new LastImageInformation();
        private SearchParameters      _search_params   = new SearchParameters();

        private bool                  _DebugLog;

        //Events
        public event ImageDataReceivedDelegate ImageDataReceived;

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchManager"/> class.
        /// </summary>
        /// <param name="divis">The divis.</param>
        public SearchManager(DivisHighLevelAPI divis)
        {
            // Logging stays off until enabled by the owner of this instance.
            _debug_log.Enabled = false;

            this._divis = divis;

            // The handler is attached once here, so each Play call only changes the interval and
            // starts the timer.
            this._t_play.Elapsed += new ElapsedEventHandler(this._t_play_Elapsed);
        }

        #region Timer
        /// <summary>
        /// Handles the Elapsed event of the _t_play control
        /// Retrieves image and raises event informing of new image
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Timers.ElapsedEventArgs"/> instance containing the event data.</param>
        private void _t_play_Elapsed(object sender, ElapsedEventArgs e)
        {
            this._debug_log.WriteToLog("Play Timer Triggered");

            // The timer is switched off first because System.Timers.Timer raises Elapsed on a
            // thread-pool thread and repeats by default. Without this, a slow GetNextPresetImage
            // call could overlap with the next tick. Every branch below turns the timer back on as
            // needed.
            this._t_play.Enabled = false;

            //Stop _t_play from being triggered and raise ImageDataReceived Event
            DivisHighLevelAPI.DivisImageData          imageData       = null;
            DivisHighLevelAPI.ConnectionStateInfo     divisResult     = DivisHighLevelAPI.ConnectionStateInfo.Undefined;
            bool                                      endOfArchive    = false;

            //Check to see if the previous image sent by the Divis API was the last image in the archive
            //if it was, then no new image data can be received b/c there is no more image data
            // (the first image of a search is always requested).
            if ((this._search_params.Direction == SearchDirection.Reverse) || 
                (this._search_params.Direction == SearchDirection.SingleReverse))
            {
                if ((this._last_image_info.IsSet == false)                                 ||
                    ((this._search_params.SelectedMonthImageTable != null)                 &&
                     (this._search_params.SelectedMonthImageTable.IsOnOrAfterOldestTimeWithRecording(this._last_image_info.LastImageTime,
                                                                        this._last_image_info.Camera) == true)))
                {
                    divisResult = DivisHighLevelAPI.ConnectionStateInfo.DateData;

                }
                else
                {
                    endOfArchive = true;
                }
            }
            else
            {
                // Forward and single-forward requests always go ahead. No end-of-archive check is
                // made in this direction.
                divisResult = DivisHighLevelAPI.ConnectionStateInfo.DateData;
            }
            
            if (divisResult == DivisHighLevelAPI.ConnectionStateInfo.DateData)
            {
			    // The direction is sent as the recorder's integer code from
			    // ConvertDirectionToDivis, and the speed is the value already clamped to 0–30.
			    divisResult = this._divis.GetNextPresetImage(this._search_params.SiteIndex,
                                                             this._search_params.ConvertDirectionToDivis(),
                                                             this._search_params.Speed,
                                                             out imageData);

                this._debug_log.WriteToLog("_divis.GetNextPresetImage result : " + divisResult.ToString());
            }

            if(divisResult == DivisHighLevelAPI.ConnectionStateInfo.ImageFrameReceived)
            {
                this._debug_log.WriteToLog("ImageFrameReceived");

                // A frame result can still come with null image data. In that case no event is
                // raised and the last-image information is left as it was.
                if ((imageData != null))
                {
                  if (this.ImageDataReceived != null)
                  {
                    ImageReceivedEventArgs  eventArgs = new ImageReceivedEventArgs();

                    eventArgs.ImageData                  = imageData;
                    // The last image's time and camera are recorded only when there is a
                    // subscriber. A later resume or reverse end-check therefore relies on someone
                    // handling ImageDataReceived.
                    this._last_image_info.LastImageTime = imageData.ReceiveTime;
                    this._last_image_info.Camera        = imageData.Camera;

                    this._debug_log.WriteToLog("Begin raising ImageDataReceived Event");

                    this.ImageDataReceived(this, eventArgs);

                    this._debug_log.WriteToLog("Returned from ImageDataReceived Event");
                  }
                }
                else
                {
                  this._debug_log.WriteToLog("**null image data received");
                }


                //Resume playing if play button has not been pressed
                if((this._search_params.Direction == SearchDirection.SingleForward) || 
                   (this._search_params.Direction == SearchDirection.SingleReverse))
                {
                    this._divis.ClearImageBackupQueue();
                    this._debug_log.WriteToLog("Image Backup Queue Cleared");
                }

                // Play sets the stop flag before starting the timer for single-step directions. So
                // a single step re-enables nothing here, and exactly one image is fetched per
                // call.
                this._t_play.Enabled = !this._GetStop();
                this._debug_log.WriteToLog("Play timer re-enabled : " + this._t_play.Enabled.ToString());
            }
            else if(divisResult == DivisHighLevelAPI.ConnectionStateInfo.ImageDataError)
            {
                // On an image data error the timer restarts without checking the stop flag, so the
                // request is retried on the next tick.
                this._t_play.Enabled = true;
                this._debug_log.WriteToLog("Image data Error, should retry GetNextPresetImage");
            }
            else if(endOfArchive)
            {
                // No recording is known before the previous image (or there is no table to tell):
                // the end of the archive is reported and the timer stays off.
                if (this.ImageDataReceived != null)
                {
                    ImageReceivedEventArgs  eventArgs = new ImageReceivedEventArgs();

                    eventArgs.EndSearchTimeReached       = true;
                    this.ImageDataReceived(this, eventArgs);
                }
            }
            else
            {
                this._debug_log.WriteToLog("Other Error : " + divisResult.ToString());
                this._t_play.Enabled = true;
                this._debug_log.WriteToLog("Image data Error, should retry GetNextPresetImage");
            }
        }

        #region Stop
        /// <summary>
        /// Stops play.
        /// </summary>
        /// <returns>Returns immediately.</returns>
        public void StopPlay()
        {
            //Set to indicate timer event to stop
            this._SetStop(true);

	        // Dump the image queue so that when we unpause we don't get images that were there when pause occurred
	        this._divis.ClearImageBackupQueue();
        }

        /// <summary>
        /// Sets the val of stop;
        /// </summary>
        /// <param name="value">if set to <c>true</c>a stop has been requested; otherwise, <c>false</c>.</param>
        private void _SetStop(bool value)
        {
            // The stop flag is written by callers and read on the timer thread, so both sides take
            // the same lock.
            lock (this._sync_object)
            {
                this._stop = value;
            }
        }

        /// <summary>
        /// Gets the value of stop.
        /// </summary>
        /// <returns>True if a stop has been requested; otherwise returns, false. </returns>
        private bool _GetStop()
        {
            bool stop = false;

            lock (this._sync_object)
            {
                stop = this._stop;
            }

            return stop;
        } 

        #endregion Stop
        #endregion Timer
        #region Play

        /// <summary>
        /// Plays the specified site index.
        /// </summary>
        /// <param name="site_index">Index of the site.</param>
        /// <param name="date">The date of which to play.</param>
        /// <param name="camera">The camera to play.</param>
        /// <param name="direction">The direction in which to play.</param>
        /// <param name="image_table">The image table.</param>
        /// <returns>True if the parameters play commands passed the api's first level of bounds checking; otherwise, returns false. </returns>
        public bool Play(int                    site_index, 
                         DateTime               date, 
                         int                    camera, 
                         SearchDirection        direction, 
                         ImageTable             image_table)
        {
            //Reset Stop to false so that the play timer will continue to execute until
            //ImageFrameReceived cannot receive image or stopplay is called externally.
            this._SetStop(false);

            // The stop flag is cleared before anything else so that continuous playback keeps
            // re-arming the timer.
            this._debug_log.WriteToLog("Sending SetSearchStartingSecond request");

            this._search_params.Direction               = direction;
            this._search_params.SelectedMonthImageTable = image_table;
            this._search_params.SiteIndex               = site_index;

            // Images queued from an earlier search are discarded before the recorder is given the
            // new starting second, so they are not shown as part of the new search.
            this._divis.ClearImageBackupQueue();

            // The recorder's answer is converted to bool. The timer starts only when it reports
            // success, and a failure returns false with no timer running.
            bool result = Convert.ToBoolean(this._divis.SetSearchStartingSecond(site_index, 
                                                                                date, 
                                                                                camera));

            if (result == true)
            {
                // The last image delivered belongs to the earlier search, so the reverse end check
                // waits for this search's first image.
                this._last_image_info.IsSet = false;

                // For single steps the stop flag is set again before the timer starts, so the
                // first tick delivers one image and does not re-arm.
                if ((direction == SearchDirection.SingleForward) ||
                    (direction == SearchDirection.SingleReverse))
                {
                    this._SetStop(true);
                }

                // A 10 ms interval makes the first request almost immediate. Speed is read on each
                // tick, so a change applies between requests.
                this._t_play.Interval = 10.0;      //speed changes must be between requests.
                this._t_play.Start();
            }

            return result;
        }

        /// <summary>
        /// Plays the specified site index.
        /// </summary>
        /// <param name="site_index">Index of the site.</param>
        /// <param name="direction">The direction in which to play.</param>
        /// <param name="image_table">The image table.</param>
        /// <returns>True if the parameters play commands passed the api's first level of bounds checking; otherwise, returns false. </returns>
        public bool Play(int                    site_index, 
                         SearchDirection        direction, 
                         ImageTable             image_table)
        {
            this._debug_log.WriteToLog("Initialing a GetNextPresetImage");

            bool  success = false;

            // Resuming needs a previously delivered image. Before any image of the search has been
            // received, this returns false and the timer is not started.
            if(this._last_image_info.IsSet == true)
            {
                //Reset Stop to false so that the play timer will continue to execute until
                //ImageFrameReceived cannot receive image or stopplay is called externally.
                this._SetStop(false);

                // The flag is cleared and then set again for single steps. This leaves it false
                // for continuous play and true for a single step before the timer starts.
                if((direction == SearchDirection.SingleForward) ||
                   (direction == SearchDirection.SingleReverse))
                {
                    this._SetStop(true);
                }

                // No new starting second is sent, so the recorder continues from its current
                // position in the chosen direction.
                this._search_params.Direction               = direction;
                this._search_params.SelectedMonthImageTable = image_table;
                this._search_params.SiteIndex               = site_index;

                this._t_play.Interval = 10.0;
                this._t_play.Start();
                success               = true;
                this._debug_log.WriteToLog("GetNextPresetImage initiated");
            }

            return success;
        }

        #endregion Play

        /// <summary>
        /// Set the speed at which to retrieve images.
        /// </summary>
        /// <param name="speed">The speed.</param>
        /// <returns>Returns immediately.</returns>
        public void SetSpeed(int speed)
        {
            this._search_params.Speed = speed;
        }

        /// <summary>
        /// Determines whether [was playing].
        /// </summary>
        /// <returns><c>true</c> if [was playing]; otherwise, <c>false</c>.</returns>
        public bool WasPlaying()
        {
            // True once an image of the search has been delivered to a subscriber. A new starting
            // second clears it, StopPlay does not, so it means "has played", not "is playing".
            return this._last_image_info.IsSet;
        }

        #region Day,Hour,Minute

        /// <summary>
        /// Gets the days.
        /// </summary>
        /// <param name="site_index">Index of the site.</param>
        /// <param name="date">The date.</param>
        /// <param name="image_table">The image table.</param>        
        /// <returns>DivisHighLevelAPI.ConnectionStateInfo.DateData if there was no error getting the day data;  
        /// otherwise, a DivisHighLevelAPI.ConnectionStateInfo error is returned.</returns>
        public DivisHighLevelAPI.ConnectionStateInfo GetDays(int    site_index, 
                                                             DateTime date, 
                                                             ref ImageTable image_table)
        {
            bool[]  days;
            DivisHighLevelAPI.ConnectionStateInfo   divisResult;

            divisResult = this.GetDays(site_index,
                                       date,
                                       out days);

            // The table is filled only when the recorder answers with DateData. Any other result
            // leaves it unchanged and is returned to the caller.
            if (divisResult == DivisHighLevelAPI.ConnectionStateInfo.DateData)
            {
                image_table.Add(days);
            }

            return divisResult;
        }

        /// <summary>
        /// Gets the hours.
        /// </summary>
        /// <param name="site_index">Index of the site.</param>
        /// <param name="date">The date.</param>
        /// <param name="image_table">The image_table.</param>
        /// <returns>DivisHighLevelAPI.ConnectionStateInfo.HourData if there was no error getting the hour data;  
        /// otherwise, a DivisHighLevelAPI.ConnectionStateInfo error is returned.</returns>
        public DivisHighLevelAPI.ConnectionStateInfo GetHours(int    site_index, 
                                                              DateTime date, 
                                                              ref ImageTable image_table)
        {
            bool[,] hours;
            DivisHighLevelAPI.ConnectionStateInfo   divisResult;

            divisResult = this.GetHours(site_index,
                                        date,
                                        out hours);

            // Hour queries succeed on HourData, not DateData, so the expected result differs from
            // GetDays.
            if (divisResult == DivisHighLevelAPI.ConnectionStateInfo.HourData)
            {
                image_table.Add(date, hours);
            }

            return divisResult;
        }

        /// <summary>
        /// Adds the minute flags for the given date and camera to the table, but only when the
        /// recorder answers MinuteData.
        /// </summary>
        public DivisHighLevelAPI.ConnectionStateInfo GetMinutes(int    site_index, 
                                                                DateTime date, 
                                                                int    camera, 
                                                                ref ImageTable image_table)
        {
            bool[]  minutes;
            DivisHighLevelAPI.ConnectionStateInfo   divisResult;

            divisResult = this.GetMinutes(site_index,
                                          date,
                                          camera,
                                          out minutes);

            if (divisResult == DivisHighLevelAPI.ConnectionStateInfo.MinuteData)
            {
                image_table.Add(date, camera, minutes);
            }

            return divisResult;
        }

        /// <summary>
        /// Gets the minutes in a list.
        /// </summary>
        /// <param name="site_index">Index of the site.</param>
        /// <param name="date">The date.</param>
        /// <param name="camera">The camera.</param>
        /// <param name="minutes">The minutes.</param>        
        /// <returns>DivisHighLevelAPI.ConnectionStateInfo.MinuteData if there was no error getting the minute data;  
        /// otherwise, a DivisHighLevelAPI.ConnectionStateInfo error is returned.</returns>
        public DivisHighLevelAPI.ConnectionStateInfo GetMinutes(int     site_index, 
                                                                DateTime date, 
                                                                int     camera, 
                                                                out bool[] minutes)
        {
            // The out array is set to empty first, so callers receive an empty array rather than
            // null if the recorder does not assign it.
            minutes = new bool[0];

            // The time is rebuilt from its whole-second parts, dropping fractional seconds. For
            // example, 10:15:30.750 becomes 10:15:30, and the Kind becomes Unspecified.
            date = new DateTime(date.Year, 
                                date.Month, 
                                date.Day, 
                                date.Hour, 
                                date.Minute, 
                                date.Second);

            return this._divis.GetMinutesWithImages(site_index, 
                                                    date, 
                                                    camera, 
                                                    out minutes);
        }

        /// <summary>
        /// Gets the hours to indicate whether they have images in an 2D array.
        /// </summary>
        /// <param name="site_index">Index of the site.</param>
        /// <param name="date">The date (MM/DD/YYYY).</param>
        /// <param name="hours">The hours.</param>
        /// <returns>DivisHighLevelAPI.ConnectionStateInfo.HourData if there was no error getting the hour data;  
        /// otherwise, a DivisHighLevelAPI.ConnectionStateInfo error is returned.</returns>
        public DivisHighLevelAPI.ConnectionStateInfo GetHours(int    site_index, 
                                                              DateTime date, 
                                                              out bool[,] hours)
        {
            // Starts as an empty 0×0 array, so callers always get a non-null value if the recorder
            // does not assign it.
            hours = new bool[0,0];

            // Only the calendar day is kept. For example, 14:35 on a given date becomes midnight
            // of that date.
            date = new DateTime(date.Year, 
                                date.Month, 
                                date.Day);

            return this._divis.GetHoursWithImages(site_index,
                                                  date,
                                                  out hours);
        }

        /// <summary>
        /// Gets the days to indicate whether they have images in an array.
        /// </summary>
        /// <param name="site_index">Index of the site.</param>
        /// <param name="date">The date (MM/YYYY).</param>
        /// <param name="days">The days.</param>
        /// <returns>DivisHighLevelAPI.ConnectionStateInfo.DateData if there was no error getting the day data;  
        /// otherwise, a DivisHighLevelAPI.ConnectionStateInfo error is returned.</returns>
        public DivisHighLevelAPI.ConnectionStateInfo GetDays(int     site_index, 
                                                             DateTime date, 
                                                             out bool[] days)
        {
            // Starts as an empty array for the same reason as the other query methods.
            days = new bool[0];

            // Any time of day is dropped, leaving midnight of the given day.
            date = new DateTime(date.Year,
                                date.Month, 
                                date.Day);

            return this._divis.GetDaysWithImages(site_index,
                                                 date,
                                                 out days);
        }
        #endregion Day,Hour,Minute
    }
}
