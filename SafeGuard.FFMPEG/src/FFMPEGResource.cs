using System;
using System.Diagnostics;
using System.IO;

namespace SafeGuard.FFMPEG
{
    /// <summary>
    /// Hands VideoBuilder a private copy of ffmpeg to run: the machine's own ffmpeg (found on PATH)
    /// copied into a new temporary folder. The caller deletes the file and the folder when done.
    /// </summary>
    public static class FFMPEGResource
    {
        #region Private fields
        private static readonly string[] _executable_names = new string[] { "ffmpeg", "ffmpeg.exe" };
        #endregion

        #region Public methods
        /// <summary>
        /// Copies the machine's ffmpeg into a new folder under the temporary path and returns the
        /// copy's full path. On Unix the copy is made executable with chmod. Returns false, with an
        /// empty path and nothing left behind, when no ffmpeg is found on PATH or the copy fails.
        /// </summary>
        public static bool ExtractFFMPEG(out string path)
        {
            path = string.Empty;
            string source = _FindOnPath();
            if (string.IsNullOrEmpty(source))
                return false;

            string folder = Path.Combine(Path.GetTempPath(), "ffmpeg_" + Guid.NewGuid().ToString("N"));
            try
            {
                Directory.CreateDirectory(folder);
                string target = Path.Combine(folder, Path.GetFileName(source));
                File.Copy(source, target);
                if (_IsUnix() && !_MakeExecutable(target))
                    throw new IOException("chmod failed on " + target);
                path = target;
                return true;
            }
            catch (Exception)
            {
                try
                {
                    Directory.Delete(folder, true);
                }
                catch (Exception)
                {
                }
                return false;
            }
        }
        #endregion

        #region Private methods
        private static string _FindOnPath()
        {
            string search_path = Environment.GetEnvironmentVariable("PATH");
            if (string.IsNullOrEmpty(search_path))
                return null;
            foreach (string folder in search_path.Split(Path.PathSeparator))
            {
                if (string.IsNullOrEmpty(folder))
                    continue;
                foreach (string name in _executable_names)
                {
                    try
                    {
                        string candidate = Path.Combine(folder.Trim('"'), name);
                        if (File.Exists(candidate))
                            return candidate;
                    }
                    catch (ArgumentException)
                    {
                        // A PATH entry with characters not allowed in a path is skipped.
                    }
                }
            }
            return null;
        }

        private static bool _IsUnix()
        {
            return Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX;
        }

        private static bool _MakeExecutable(string file)
        {
            // File.Copy may keep the mode bits, but not on every runtime; chmod makes sure.
            ProcessStartInfo info = new ProcessStartInfo("chmod", "+x \"" + file.Replace("\"", "\\\"") + "\"");
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            using (Process chmod = Process.Start(info))
            {
                chmod.WaitForExit();
                return chmod.ExitCode == 0;
            }
        }
        #endregion
    }
}
