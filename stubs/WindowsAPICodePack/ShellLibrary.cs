// Stand-in for the Windows API Code Pack's ShellLibrary (Windows 7 shell libraries; the Code Pack
// is Windows only and not served): only the members VideoClipServer.OperatingSystem calls. The
// "Documents" library holds the user's documents folder.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.WindowsAPICodePack.Shell
{
    /// <summary>
    /// A shell library: the folders it holds and the one new files are saved into.
    /// </summary>
    public class ShellLibrary : IDisposable
    {
        #region Private fields
        private readonly List<string> _folders = new List<string>();
        #endregion

        private ShellLibrary(string library_name)
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if (string.Compare(library_name, "Documents", true) == 0 && Directory.Exists(folder))
            {
                _folders.Add(folder);
            }
        }

        #region Public properties
        /// <summary>
        /// The number of folders the library holds.
        /// </summary>
        public int Count
        {
            get { return _folders.Count; }
        }

        /// <summary>
        /// The folder new files are saved into: the library's first folder, or empty when it
        /// holds none.
        /// </summary>
        public string DefaultSaveFolder
        {
            get { return (_folders.Count > 0) ? _folders[0] : string.Empty; }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Opens the library by name; an unknown library holds no folder.
        /// </summary>
        public static ShellLibrary Load(string library_name, bool is_read_only)
        {
            return new ShellLibrary(library_name);
        }

        public void Dispose()
        {
            _folders.Clear();
        }
        #endregion
    }
}
