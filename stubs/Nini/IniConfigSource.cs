// Stand-in for the Nini INI library's IniConfigSource (Nini is not served): only the members
// DVRMainUtilities calls. Parsing and writing are handed to the served package
// ini-parser-netstandard.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using IniParser;
using IniParser.Model;
using IniParser.Model.Formatting;
using IniParser.Parser;

namespace Nini.Config
{
    /// <summary>
    /// An INI file loaded into memory: its sections are reached through Configs, changed through
    /// IConfig.Set and written back with Save. Read as the DVR's files are written: ';' comments,
    /// keys with or without spaces around '=', values taken whole (commas, spaces, quotes and
    /// a later ';' included), section and key names without regard to case, a duplicated key
    /// gives its first value and a duplicated section is merged into the first. Written back as
    /// plain KEY=VALUE lines with the comments kept and the file's own line ends and encoding.
    /// </summary>
    public class IniConfigSource
    {
        #region Private fields
        private const string COMMENT = ";";

        private readonly string _file_path;
        private readonly IniData _data;
        private readonly Encoding _encoding;
        private readonly string _new_line;
        private readonly List<string> _trailing_comments;
        private readonly ConfigCollection _configs;
        #endregion

        #region Constructors
        /// <summary>
        /// Loads the INI file at file_path. Throws FileNotFoundException when it is missing and
        /// IniParser's ParsingException when a line is neither a section, a key nor a comment.
        /// </summary>
        public IniConfigSource(string file_path)
        {
            _file_path = file_path;

            string text = _ReadText(file_path, out _encoding);
            _new_line = text.Contains("\r\n") ? "\r\n" : "\n";
            _trailing_comments = _GetTrailingComments(text);

            IniDataParser parser = new IniDataParser();
            parser.Configuration.CommentString = COMMENT;
            parser.Configuration.AssigmentSpacer = string.Empty;
            parser.Configuration.NewLineStr = _new_line;
            parser.Configuration.CaseInsensitive = true;
            parser.Configuration.AllowKeysWithoutSection = true;
            parser.Configuration.AllowDuplicateKeys = true;
            parser.Configuration.OverrideDuplicateKeys = false;
            parser.Configuration.AllowDuplicateSections = true;
            parser.Configuration.ThrowExceptionsOnError = true;

            _data = parser.Parse(text);
            _configs = new ConfigCollection(_data);
        }
        #endregion

        #region Public properties
        /// <summary>
        /// The sections of the file by name; a missing section gives null.
        /// </summary>
        public ConfigCollection Configs
        {
            get { return _configs; }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Writes the settings back to the file they were loaded from.
        /// </summary>
        public void Save()
        {
            Save(_file_path);
        }

        /// <summary>
        /// Writes the settings to file_path; the source stays bound to the file it was loaded from.
        /// </summary>
        public void Save(string file_path)
        {
            IIniDataFormatter formatter = new DefaultIniDataFormatter(_data.Configuration);
            StringBuilder text = new StringBuilder(formatter.IniDataToString(_data));

            // The parser drops comments that follow the last key; they are put back at the end.
            if (_trailing_comments.Count > 0)
            {
                if (text.Length > 0 && !text.ToString().EndsWith(_new_line))
                {
                    text.Append(_new_line);
                }
                foreach (string comment in _trailing_comments)
                {
                    text.Append(comment).Append(_new_line);
                }
            }

            File.WriteAllText(file_path, text.ToString(), _encoding);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Reads the file as UTF-8 (with or without a byte order mark). A file that is not valid
        /// UTF-8 is a Windows ANSI file: it is read as Latin-1 so that every byte is written back
        /// as it was.
        /// </summary>
        private static string _ReadText(string file_path, out Encoding encoding)
        {
            byte[] bytes = File.ReadAllBytes(file_path);
            bool bom = bytes.Length >= 3 && bytes[0] == 0xEF && bytes[1] == 0xBB && bytes[2] == 0xBF;
            int start = bom ? 3 : 0;
            try
            {
                encoding = new UTF8Encoding(bom, true);
                return encoding.GetString(bytes, start, bytes.Length - start);
            }
            catch (DecoderFallbackException)
            {
                encoding = Encoding.GetEncoding(28591);
                return encoding.GetString(bytes);
            }
        }

        /// <summary>
        /// The comment lines after the file's last section or key, as they stand.
        /// </summary>
        private static List<string> _GetTrailingComments(string text)
        {
            string[] lines = text.Replace("\r\n", "\n").Split('\n');
            int first = lines.Length;
            for (int i = lines.Length - 1; i >= 0; i--)
            {
                string line = lines[i].Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                if (!line.StartsWith(COMMENT))
                {
                    break;
                }
                first = i;
            }

            List<string> comments = new List<string>();
            for (int i = first; i < lines.Length; i++)
            {
                if (lines[i].Trim().Length > 0)
                {
                    comments.Add(lines[i].Trim());
                }
            }
            return comments;
        }
        #endregion
    }
}
