// Stand-in for the Windows API Code Pack's ShellLibrary (Windows 7 shell libraries; the Code Pack
// is Windows only and not served): only the members VideoClipServer.OperatingSystem calls. A
// library is mapped to the user's own special folder of that kind.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.WindowsAPICodePack.Shell
{
    /// <summary>
    /// A shell library ("Documents", "Music", "Pictures", "Videos"): the folders it holds and the
    /// one new files are saved into. Here each library holds the user's special folder of its
    /// kind, when that folder exists.
    /// </summary>
    public class ShellLibrary : IDisposable
    {
        #region Private fields
        private static readonly Dictionary<string, Environment.SpecialFolder> _known_libraries =
            new Dictionary<string, Environment.SpecialFolder>(StringComparer.OrdinalIgnoreCase)
            {
                { "Documents", Environment.SpecialFolder.Personal },
                { "Music", Environment.SpecialFolder.MyMusic },
                { "Pictures", Environment.SpecialFolder.MyPictures },
                { "Videos", Environment.SpecialFolder.MyVideos }
            };

        private readonly List<string> _folders = new List<string>();
        private bool _disposed;
        #endregion

        private ShellLibrary(string library_name, bool is_read_only)
        {
            this.Name = library_name;
            this.IsReadOnly = is_read_only;

            string folder = Environment.GetFolderPath(_known_libraries[library_name]);
            if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
            {
                _folders.Add(folder);
            }
        }

        #region Public properties
        /// <summary>
        /// The library's name as loaded.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// True when the library was loaded for reading only.
        /// </summary>
        public bool IsReadOnly { get; private set; }

        /// <summary>
        /// The number of folders the library holds.
        /// </summary>
        public int Count
        {
            get
            {
                _ThrowIfDisposed();
                return _folders.Count;
            }
        }

        /// <summary>
        /// The folder new files are saved into: the library's first folder, or empty when it
        /// holds none.
        /// </summary>
        public string DefaultSaveFolder
        {
            get
            {
                _ThrowIfDisposed();
                return (_folders.Count > 0) ? _folders[0] : string.Empty;
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Opens a known library by name. Throws ArgumentException for an unknown name.
        /// </summary>
        public static ShellLibrary Load(string library_name, bool is_read_only)
        {
            if (string.IsNullOrEmpty(library_name) || !_known_libraries.ContainsKey(library_name))
            {
                throw new ArgumentException("No shell library named '" + library_name + "'.", "library_name");
            }
            return new ShellLibrary(library_name, is_read_only);
        }

        /// <summary>
        /// Releases the library; its members throw ObjectDisposedException afterwards.
        /// </summary>
        public void Dispose()
        {
            _disposed = true;
            _folders.Clear();
        }
        #endregion

        #region Private methods
        private void _ThrowIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }
        #endregion
    }
}
