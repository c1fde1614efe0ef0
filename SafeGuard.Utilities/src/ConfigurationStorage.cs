using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace SafeGuard.Utilities
{
    /// <summary>
    /// Keeps serializable values under string keys in one file per application,
    /// StorageFolder\storage.dat (StorageFolder is SafeGuard\ApplicationName under the user's
    /// application data). Public and private values are kept in two separate tables of that
    /// file. The file is read when first used after ApplicationName is set.
    /// </summary>
    public class ConfigurationStorage
    {
        #region Private fields
        private const string FILE_NAME = "storage.dat";
        private readonly object _sync = new object();
        private Dictionary<string, object> _public_values;
        private Dictionary<string, object> _private_values;
        private string _loaded_name;
        #endregion

        public ConfigurationStorage()
        {
            this.ApplicationName = "Default";
            this.AutoSave = false;
        }

        #region Public properties
        /// <summary>
        /// Names the application whose values are kept.
        /// </summary>
        public string ApplicationName { get; set; }

        /// <summary>
        /// Saves the file on every Set and SetPrivate.
        /// </summary>
        public bool AutoSave { get; set; }

        /// <summary>
        /// The folder that holds this application's storage file.
        /// </summary>
        public string StorageFolder
        {
            get
            {
                string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SafeGuard");
                return Path.Combine(root, this.ApplicationName);
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// The public value of the key, or null when there is none.
        /// </summary>
        public object Get(string key)
        {
            return _Get(false, key);
        }

        /// <summary>
        /// Stores a serializable public value under the key.
        /// </summary>
        public void Set(string key, object value)
        {
            _Set(false, key, value);
        }

        /// <summary>
        /// True when a public value is stored under the key.
        /// </summary>
        public bool Exists(string key)
        {
            lock (_sync)
            {
                return _Table(false).ContainsKey(key);
            }
        }

        /// <summary>
        /// The private value of the key, or null when there is none.
        /// </summary>
        public object GetPrivate(string key)
        {
            return _Get(true, key);
        }

        /// <summary>
        /// Stores a serializable private value under the key.
        /// </summary>
        public void SetPrivate(string key, object value)
        {
            _Set(true, key, value);
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Writes both tables to the storage file.
        /// </summary>
        private void _Save()
        {
            lock (_sync)
            {
                _Table(false);
                Directory.CreateDirectory(this.StorageFolder);
                using (FileStream stream = File.Create(Path.Combine(this.StorageFolder, FILE_NAME)))
                {
                    new BinaryFormatter().Serialize(stream, new object[] { _public_values, _private_values });
                }
            }
        }
        private object _Get(bool is_private, string key)
        {
            lock (_sync)
            {
                object value;
                _Table(is_private).TryGetValue(key, out value);
                return value;
            }
        }

        private void _Set(bool is_private, string key, object value)
        {
            lock (_sync)
            {
                _Table(is_private)[key] = value;
            }
            if (this.AutoSave)
            {
                _Save();
            }
        }

        /// <summary>
        /// The table asked for, reading the file first when ApplicationName changed since the last read.
        /// </summary>
        private Dictionary<string, object> _Table(bool is_private)
        {
            if (_loaded_name != this.ApplicationName)
            {
                _loaded_name = this.ApplicationName;
                _public_values = new Dictionary<string, object>();
                _private_values = new Dictionary<string, object>();
                string path = Path.Combine(this.StorageFolder, FILE_NAME);
                if (File.Exists(path))
                {
                    try
                    {
                        using (FileStream stream = File.OpenRead(path))
                        {
                            object[] tables = (object[])new BinaryFormatter().Deserialize(stream);
                            _public_values = (Dictionary<string, object>)tables[0];
                            _private_values = (Dictionary<string, object>)tables[1];
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return is_private ? _private_values : _public_values;
        }
        #endregion
    }
}
