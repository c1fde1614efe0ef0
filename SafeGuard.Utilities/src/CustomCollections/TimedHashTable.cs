using System;
using System.Collections;
using System.Threading;

namespace SafeGuard.Utilities.CustomCollections
{
    /// <summary>
    /// A hash table whose entries expire. Each entry lives ExpirationTime from its Add (or until the
    /// time set by AdjustExpirationTime); a timer checks every CheckInterval milliseconds, removes
    /// the entries that outlived their time and raises AfterTimeExpired once for each of them.
    /// </summary>
    public class TimedHashTable
    {
        /// <summary>
        /// Delegate of the AfterTimeExpired event.
        /// </summary>
        public delegate void AfterTimeExpiredDelegate(object sender, EventArgs e);

        /// <summary>
        /// Raised from the timer's thread when an entry has outlived its time; the entry is
        /// already removed.
        /// </summary>
        public event AfterTimeExpiredDelegate AfterTimeExpired;

        #region Private fields
        private readonly object _sync = new object();
        private Hashtable _values = new Hashtable();
        private Hashtable _expiry_times = new Hashtable();
        private Timer _timer;
        private int _check_interval = 1000;
        #endregion

        public TimedHashTable()
        {
            this.ExpirationTime = new TimeSpan(0, 1, 0);
            _timer = new Timer(_CheckExpired, null, _check_interval, _check_interval);
        }

        #region Public properties
        /// <summary>
        /// Milliseconds between two checks for expired entries.
        /// </summary>
        public int CheckInterval
        {
            get { return _check_interval; }
            set
            {
                _check_interval = value;
                _timer.Change(value, value);
            }
        }

        /// <summary>
        /// How long an entry lives after it is added.
        /// </summary>
        public TimeSpan ExpirationTime { get; set; }
        #endregion

        #region Public methods
        /// <summary>
        /// Adds the entry, or replaces the one under the same key; it expires ExpirationTime from now.
        /// </summary>
        public void Add(object key, object value)
        {
            lock (_sync)
            {
                _values[key] = value;
                _expiry_times[key] = DateTime.Now.Add(this.ExpirationTime);
            }
        }

        /// <summary>
        /// True when the key holds an entry that has not expired yet.
        /// </summary>
        public bool ContainsKey(object key)
        {
            lock (_sync)
            {
                return _values.ContainsKey(key);
            }
        }

        /// <summary>
        /// Removes the entry without raising AfterTimeExpired.
        /// </summary>
        public void Remove(object key)
        {
            lock (_sync)
            {
                _values.Remove(key);
                _expiry_times.Remove(key);
            }
        }

        /// <summary>
        /// Moves the entry's expiry to now plus the given span; an absent key is ignored.
        /// </summary>
        public void AdjustExpirationTime(object key, TimeSpan span)
        {
            lock (_sync)
            {
                if (_values.ContainsKey(key))
                {
                    _expiry_times[key] = DateTime.Now.Add(span);
                }
            }
        }
        #endregion

        #region Private methods
        private void _CheckExpired(object state)
        {
            ArrayList expired = new ArrayList();
            lock (_sync)
            {
                DateTime now = DateTime.Now;
                foreach (DictionaryEntry entry in _expiry_times)
                {
                    if ((DateTime)entry.Value <= now)
                    {
                        expired.Add(entry.Key);
                    }
                }
                foreach (object key in expired)
                {
                    _values.Remove(key);
                    _expiry_times.Remove(key);
                }
            }

            // Raised outside the lock, so handlers may use the table.
            foreach (object key in expired)
            {
                if (AfterTimeExpired != null)
                {
                    AfterTimeExpired(this, EventArgs.Empty);
                }
            }
        }
        #endregion
    }
}
