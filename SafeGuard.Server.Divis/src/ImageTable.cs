using System;
using System.Collections.Generic;

namespace SafeGuard.Server.Divis.ClientUtilities
{
    /// <summary>
    /// Keeps what the recorder reported for one month: the days with images, the hours of a day
    /// per camera and the minutes of one camera's hour, as SearchManager adds them. From these it
    /// answers whether a time is on or after the oldest recording known for a camera, which
    /// SearchManager asks before each reverse step.
    /// </summary>
    public class ImageTable
    {
        #region Private fields
        private object _sync = new object();
        private DateTime _month;
        private bool[] _days = new bool[0];
        private Dictionary<DateTime, bool[,]> _hours = new Dictionary<DateTime, bool[,]>();
        private Dictionary<DateTime, Dictionary<int, bool[]>> _minutes = new Dictionary<DateTime, Dictionary<int, bool[]>>();
        #endregion Private fields

        #region Constructor
        /// <summary>
        /// Creates an empty table for the month of <paramref name="month"/>; its day and time are
        /// ignored.
        /// </summary>
        /// <param name="month">Any date in the month the table describes.</param>
        public ImageTable(DateTime month)
        {
            this._month = new DateTime(month.Year, month.Month, 1);
        }
        #endregion Constructor

        #region Public properties
        /// <summary>
        /// Gets the first day of the month the table describes.
        /// </summary>
        public DateTime Month
        {
            get { return this._month; }
        }

        /// <summary>
        /// Gets a copy of the days last added: index 0 is day 1, true where the day has images.
        /// Empty until days are added.
        /// </summary>
        public bool[] Days
        {
            get
            {
                lock (this._sync)
                {
                    return (bool[])this._days.Clone();
                }
            }
        }
        #endregion Public properties

        #region Public methods
        /// <summary>
        /// Keeps the days of the table's month, replacing any added before.
        /// </summary>
        /// <param name="days">One entry per day of the month, index 0 for day 1.</param>
        public void Add(bool[] days)
        {
            lock (this._sync)
            {
                this._days = (days == null ? new bool[0] : (bool[])days.Clone());
            }
        }

        /// <summary>
        /// Keeps the hours of a day, replacing any added before for that day.
        /// </summary>
        /// <param name="date">The day; its time is ignored.</param>
        /// <param name="hours">[hour, camera], true where the camera has images in that hour.</param>
        public void Add(DateTime date, bool[,] hours)
        {
            lock (this._sync)
            {
                this._hours[date.Date] = (hours == null ? new bool[0, 0] : (bool[,])hours.Clone());
            }
        }

        /// <summary>
        /// Keeps the minutes of one camera's hour, replacing any added before for that hour and
        /// camera.
        /// </summary>
        /// <param name="date">The day and hour; minutes and seconds are ignored.</param>
        /// <param name="camera">The camera the minutes belong to.</param>
        /// <param name="minutes">Index 0 for minute 0, true where the minute has images.</param>
        public void Add(DateTime date, int camera, bool[] minutes)
        {
            lock (this._sync)
            {
                DateTime hour = _ToHour(date);
                Dictionary<int, bool[]> cameras;

                if (!this._minutes.TryGetValue(hour, out cameras))
                {
                    cameras = new Dictionary<int, bool[]>();
                    this._minutes[hour] = cameras;
                }

                cameras[camera] = (minutes == null ? new bool[0] : (bool[])minutes.Clone());
            }
        }

        /// <summary>
        /// Gets a copy of the hours added for a day, or null when none were added.
        /// </summary>
        public bool[,] GetHours(DateTime date)
        {
            lock (this._sync)
            {
                bool[,] hours;
                return (this._hours.TryGetValue(date.Date, out hours) ? (bool[,])hours.Clone() : null);
            }
        }

        /// <summary>
        /// Gets a copy of the minutes added for a camera's hour, or null when none were added.
        /// </summary>
        public bool[] GetMinutes(DateTime date, int camera)
        {
            lock (this._sync)
            {
                Dictionary<int, bool[]> cameras;
                bool[] minutes;

                if (this._minutes.TryGetValue(_ToHour(date), out cameras) &&
                    cameras.TryGetValue(camera, out minutes))
                {
                    return (bool[])minutes.Clone();
                }

                return null;
            }
        }

        /// <summary>
        /// Determines whether a time is on or after the oldest recording known for a camera. The
        /// oldest recording is the start of the earliest day with images, narrowed to the earliest
        /// hour with images for the camera where that day's hours are known, and to the earliest
        /// minute where that hour's minutes are known. A day or hour whose known table shows
        /// nothing for the camera is passed over. With no recording known for the camera the
        /// answer is false.
        /// </summary>
        /// <param name="time">The time to check, such as that of the last image played.</param>
        /// <param name="camera">The camera.</param>
        /// <returns>True if there is a known recording of the camera at or before the time.</returns>
        public bool IsOnOrAfterOldestTimeWithRecording(DateTime time, int camera)
        {
            DateTime oldest;

            return (this._FindOldestTimeWithRecording(camera, out oldest) && time >= oldest);
        }
        #endregion Public methods

        #region Private methods
        private static DateTime _ToHour(DateTime date)
        {
            return new DateTime(date.Year, date.Month, date.Day, date.Hour, 0, 0);
        }

        /// <summary>
        /// Finds the oldest time with a known recording of the camera in the table's month.
        /// </summary>
        private bool _FindOldestTimeWithRecording(int camera, out DateTime oldest)
        {
            oldest = DateTime.MinValue;

            lock (this._sync)
            {
                int days_in_month = DateTime.DaysInMonth(this._month.Year, this._month.Month);

                for (int d = 0; d < this._days.Length && d < days_in_month; d++)
                {
                    if (!this._days[d])
                        continue;

                    DateTime day = this._month.AddDays(d);
                    bool[,] hours;

                    if (!this._hours.TryGetValue(day, out hours))
                    {
                        // The day has images but its hours are not known: the day's start.
                        oldest = day;
                        return true;
                    }

                    if (camera < 0 || camera >= hours.GetLength(1))
                        continue;

                    for (int h = 0; h < hours.GetLength(0) && h < 24; h++)
                    {
                        if (!hours[h, camera])
                            continue;

                        DateTime hour = day.AddHours(h);
                        bool[] minutes = this.GetMinutes(hour, camera);

                        if (minutes == null)
                        {
                            oldest = hour;
                            return true;
                        }

                        for (int m = 0; m < minutes.Length && m < 60; m++)
                        {
                            if (minutes[m])
                            {
                                oldest = hour.AddMinutes(m);
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }
        #endregion Private methods
    }
}
