using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace VideoClip.Tests
{
    /// <summary>
    /// Tests that change the process's working directory, systemroot or the registry users run
    /// alone.
    /// </summary>
    [CollectionDefinition("DVR settings files", DisableParallelization = true)]
    public class DVRSettingsFilesCollection
    {
    }

    /// <summary>
    /// A temporary copy of the DVR stand-in's files (stubs/DVR), where DVRMainUtilities finds them
    /// (systemroot and the working directory) while it lives; Dispose puts both back, and the
    /// registry users UserManager keeps, and deletes the copy.
    /// </summary>
    public class DVRFiles : IDisposable
    {
        #region Private fields
        public const string USERS_KEY = @"Software\VB and VBA Program Settings\B612DVR\USER";
        private static readonly RegistryKey[] _hives = { Registry.LocalMachine, Registry.CurrentUser };
        private readonly string _old_directory = Environment.CurrentDirectory;
        private readonly string _old_systemroot = Environment.GetEnvironmentVariable("systemroot");
        private readonly List<Dictionary<string, object>> _old_users = new List<Dictionary<string, object>>();
        #endregion

        public DVRFiles()
        {
            DirectoryInfo folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(folder.FullName, "stubs", "DVR")))
            {
                folder = folder.Parent;
            }
            string source = Path.Combine(folder.FullName, "stubs", "DVR");
            this.Root = Path.Combine(Path.GetTempPath(), "dvr-files-" + Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string copy = this.Root + file.Substring(source.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            Environment.CurrentDirectory = this.Root;
            Environment.SetEnvironmentVariable("systemroot", Path.Combine(this.Root, "Windows"));

            foreach (RegistryKey hive in _hives)
            {
                using (RegistryKey key = hive.OpenSubKey(USERS_KEY))
                {
                    _old_users.Add((key == null) ? null : key.GetValueNames().ToDictionary(n => n, n => key.GetValue(n)));
                }
            }
        }

        /// <summary>
        /// The copy's folder: Windows/AngelCam.dat, DVR SYSTEM/, Registry/ and TightVNC/ below it.
        /// </summary>
        public string Root { get; private set; }

        public void Dispose()
        {
            // Through the registry API, so that Mono's cached keys agree with its files.
            for (int i = 0; i < _hives.Length; i++)
            {
                _hives[i].DeleteSubKeyTree(USERS_KEY, false);
                if (_old_users[i] != null)
                {
                    using (RegistryKey key = _hives[i].CreateSubKey(USERS_KEY))
                    {
                        foreach (KeyValuePair<string, object> value in _old_users[i])
                        {
                            key.SetValue(value.Key, value.Value);
                        }
                    }
                }
            }
            Environment.CurrentDirectory = _old_directory;
            Environment.SetEnvironmentVariable("systemroot", _old_systemroot);
            Directory.Delete(this.Root, true);
        }
    }
}
