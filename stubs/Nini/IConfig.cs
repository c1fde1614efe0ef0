// Stand-in for the Nini INI library's IConfig and ConfigCollection (Nini is not served): one
// section of an IniConfigSource, with only the members DVRMainUtilities calls.
using System;
using System.Globalization;

using IniParser.Model;

namespace Nini.Config
{
    /// <summary>
    /// One section of a loaded INI file. Changes are kept in memory until the source is saved.
    /// </summary>
    public interface IConfig
    {
        /// <summary>
        /// The key's value as written (an empty value gives ""), or default_value when the
        /// section has no such key.
        /// </summary>
        string Get(string key, string default_value);

        /// <summary>
        /// Sets the key to the value's text in the invariant culture (null gives ""), adding the key at the end of the
        /// section when it is missing.
        /// </summary>
        void Set(string key, object value);
    }

    /// <summary>
    /// The sections of a loaded INI file by name.
    /// </summary>
    public class ConfigCollection
    {
        #region Private fields
        private readonly IniData _data;
        #endregion

        internal ConfigCollection(IniData data)
        {
            _data = data;
        }

        #region Public properties
        /// <summary>
        /// The section with that name, or null when the file has none.
        /// </summary>
        public IConfig this[string config_name]
        {
            get
            {
                SectionData section = _data.Sections.GetSectionData(config_name);
                return (section == null) ? null : new IniConfig(section);
            }
        }
        #endregion

        #region Nested types
        /// <summary>
        /// An IConfig over one section of the parsed data.
        /// </summary>
        private class IniConfig : IConfig
        {
            private readonly SectionData _section;

            public IniConfig(SectionData section)
            {
                _section = section;
            }

            public string Get(string key, string default_value)
            {
                KeyData key_data = _section.Keys.GetKeyData(key);
                return (key_data == null) ? default_value : (key_data.Value ?? string.Empty);
            }

            public void Set(string key, object value)
            {
                string text = (value == null) ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
                KeyData key_data = _section.Keys.GetKeyData(key);
                if (key_data == null)
                {
                    _section.Keys.AddKey(key, text);
                }
                else
                {
                    key_data.Value = text;
                }
            }
        }
        #endregion
    }
}
