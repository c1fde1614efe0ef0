/*
 * Turns JPEG frames into a video file by running an extracted ffmpeg executable as a child
 * process, reading either numbered image files from a folder or image bytes written to ffmpeg's
 * standard input. BeginBuild validates settings, marks the instance busy and starts a thread that
 * runs ffmpeg, reads its standard error line by line, turns "frame=" counts into percentages for
 * BuildProgress, and raises BuildComplete with success or failure. The stream path is driven by
 * the caller: BeginStreamBuild starts ffmpeg, StreamBuildImagesAdd writes each frame, and
 * StreamBuildComplete closes the input and waits for a pool thread that has been collecting
 * ffmpeg's error output. The busy flag, request id and stream fields are shared across these
 * calls, so one instance runs one build at a time.
 */
using System;
using System.IO;
using System.Threading;
using System.Drawing;
using System.Diagnostics;

namespace SafeGuard.FFMPEG
{
    public class VideoBuilder
    {

        /// <summary>
        /// Event payload for both events; on the failure path through _DoBuildProgressError,
        /// PercentDone is never set and stays 0.
        /// </summary>
        public class BuildProgressEventArgs : EventArgs
        {
            private int _PercentDone;
            private bool _Success;
            private string _RequestID;
            public int PercentDone { get { return _PercentDone; } set { _PercentDone = value; } }
            public bool Success { get { return _Success; } set { _Success = value; } }
            public string RequestID { get { return _RequestID; } set { _RequestID = value; } }
        }

        public delegate void BuildProgressDelegate(object sender, BuildProgressEventArgs e);
        /// <summary>
        /// Raised from the worker thread, so handlers run off the caller's thread.
        /// </summary>
        public event BuildProgressDelegate BuildProgress;
        /// <summary>
        /// Raised for both outcomes; when Success is false, the reason is in the builder's
        /// ErrorMessage rather than in the event args.
        /// </summary>
        public event BuildProgressDelegate BuildComplete;

        private Thread _t;

        public string FrameSourcePath { get; set; }
        public string VideoOutputFile { get; set; }
        public Size OutputSize { get; set; }
        public string FrameFilePrefix { get; set; }
        public int FrameRate { get; set; }
        public string ErrorMessage { get; set; }
        public string OutputLog { get; set; }
        public int BitRate { get; set; }
        public int QualityMinimum { get; set; }
        public int QualityMaximum { get; set; }
        public int CountDigits { get; set; }
        public enum VideoBuilderCodec
        {
            MPEG4,
            H264
        };
        public VideoBuilderCodec Codec { get; set; }
        public string FFMPEGCommandLine { get; set; }
        /// <summary>
        /// Set by BeginBuild and BeginStreamBuild, cleared again if validation or startup fails; a
        /// file build clears it at the end of its worker.
        /// </summary>
        bool _this_instance_busy = false;
        /// <summary>
        /// First eight characters of a new GUID, the hex block before the first hyphen, stamped on
        /// every event of the current build.
        /// </summary>
        string _request_id = string.Empty;
        //--- Auto Reset/Experimental
        Process _stream_process = null;
        /// <summary>
        /// Signalled by _StreamBuildReadERROR once ffmpeg's error stream ends; StreamBuildComplete
        /// waits on it.
        /// </summary>
        AutoResetEvent _auto_reset_error;
        /// <summary>
        /// Wraps ffmpeg's raw standard input, so frame bytes pass through unchanged.
        /// </summary>
        BinaryWriter _bw;
        /// <summary>
        /// Filled by ExtractFFMPEG; StreamBuildComplete deletes the file and its directory.
        /// </summary>
        string _ffmpeg_exe_path = string.Empty;
        public VideoBuilder()
        {
            this.FFMPEGCommandLine = string.Empty;
            this.FrameSourcePath = string.Empty;
            this.VideoOutputFile = string.Empty;
            this.FrameFilePrefix = string.Empty;
            this.OutputSize = new Size(320, 240);
            this.FrameRate = 10;
            // BitRate 0 fails _Validate, which requires 100 to 100000, so BeginBuild needs a
            // caller-set bit rate; the stream path accepts 0 and switches to quality limits
            // instead.
            this.BitRate = 0;
            this.QualityMaximum = 2;
            this.QualityMinimum = 2;
            this.CountDigits = 5;
            this.Codec = VideoBuilderCodec.MPEG4; //--Default                

        }
        /// <summary>
        /// Reuses whatever _request_id the last build set rather than making a new one, skips the
        /// busy check, and always returns true.
        /// </summary>
        public bool CompatibilityBeginBuildForStreamBuild(out string request_id)
        {
            request_id = _request_id;
            _t = new Thread(_CompatibilityBeginBuildForStreamBuild);
            _t.Start();
            return true;
        }
        private void _CompatibilityBeginBuildForStreamBuild(object state)
        {

            // The stream build runs on its own; this thread just waits three seconds, checks that
            // the output file exists, and raises progress and completion for the stream's request
            // id; a missing file is completed once, through the error helper.
            Thread.Sleep(3000);
            // Checked only after the three-second wait, so a file still being written is reported
            // as present.
            bool success = File.Exists(this.VideoOutputFile);
            if (this.BuildProgress != null)
            {
                BuildProgressEventArgs e = new BuildProgressEventArgs();
                e.PercentDone = 100;
                e.Success = success;
                e.RequestID = _request_id;
                this.BuildProgress(this, e);
            }
            if (!success)
                _DoBuildProgressError("Builder failed to create mp4 file. MP4 File not Found");
            Thread.Sleep(3000);
            if (success && this.BuildComplete != null)
            {
                BuildProgressEventArgs e = new BuildProgressEventArgs();
                e.PercentDone = 100;
                e.Success = success;
                e.RequestID = _request_id;
                this.BuildComplete(this, e);
            }
        }
        /// <summary>
        /// Returns false with ErrorMessage set, and request_id empty, when the instance is busy or
        /// validation fails; otherwise the build continues on a new thread.
        /// </summary>
        public bool BeginBuild(out string request_id)
        {
            request_id = string.Empty;
            this.ErrorMessage = string.Empty;
            this.OutputLog = string.Empty;
            bool success = false;
            if (!_this_instance_busy)
            {
                // The flag is raised before validating and dropped again on failure; on success
                // the worker thread lowers it when it finishes.
                _this_instance_busy = true;
                success = _Validate();
                if (success)
                {
                    _request_id = Guid.NewGuid().ToString().Substring(0, 8);
                    request_id = _request_id;
                    _t = new Thread(_BeginBuild);
                    _t.Start();
                }
                else
                    _this_instance_busy = false;
            }
            else
                this.ErrorMessage = "Cannot process request, this instance is busy. Create a seperate instance for each request";
            return success;
        }
        /// <summary>
        /// Unlike BeginBuild, ffmpeg is started on the calling thread, so startup failures are
        /// known on return.
        /// </summary>
        public bool BeginStreamBuild(out string request_id)
        {
            request_id = string.Empty;
            this.ErrorMessage = string.Empty;
            this.OutputLog = string.Empty;
            bool success = false;
            if (!_this_instance_busy)
            {
                _this_instance_busy = true;
                success = _ValidateForStream();
                if (success)
                {
                    _request_id = Guid.NewGuid().ToString().Substring(0, 8);
                    request_id = _request_id;
                    success = _BeginStreamBuild();
                    if (!success)
                        _this_instance_busy = false;
                }
                else
                {
                    _this_instance_busy = false;
                    // Appends to the validator's message, e.g. FrameRate 30 gives "Invalid frame
                    // rate , 30 Videbuilder, Validation failed."
                    this.ErrorMessage += " Videbuilder, Validation failed.";
                }

            }
            else
                this.ErrorMessage = "Cannot process request, this instance is busy. Create a seperate instance for each request";
            return success;
        }

        /// <summary>
        /// Looser than _Validate: there is no source folder or CountDigits check, width and height
        /// have only an upper bound (width 0 later drops the -s option), and BitRate 0 is allowed.
        /// </summary>
        private bool _ValidateForStream()
        {
            bool success = false;
            if (!string.IsNullOrEmpty(this.VideoOutputFile))
            {
                // An existing output file is deleted first; if deletion throws, the file still
                // exists, the check below fails and the delete message stands.
                if (File.Exists(this.VideoOutputFile))
                {
                    try
                    {
                        File.Delete(this.VideoOutputFile);
                    }
                    catch (Exception)
                    {
                        this.ErrorMessage = "Output file already exists, failed to delete";
                    }
                }
                if (!File.Exists(this.VideoOutputFile))
                {
                    // Both limits are exclusive, so 3000 is rejected and 2999 accepted.
                    if (this.OutputSize.Width < 3000 && this.OutputSize.Height < 3000)
                    {
                        // Accepted frame rates are 1 to 29.
                        if (this.FrameRate > 0 && this.FrameRate < 30)
                        {
                            success = true;
                            // Clears any message left by an earlier call on this instance.
                            this.ErrorMessage = string.Empty;
                        }
                        else
                            this.ErrorMessage = "Invalid frame rate , " + this.FrameRate.ToString();
                    }
                    else
                        this.ErrorMessage = "Invalid output size, " + this.OutputSize.ToString();
                }
            }
            else
                this.ErrorMessage = "No video output filename specified";

            if (success)
            {
                // Each limit must be 1 to 31 inclusive; minimum is not required to be at most the
                // maximum.
                if (this.QualityMinimum < 1 || this.QualityMinimum > 31 || this.QualityMaximum < 1 || this.QualityMaximum > 31)
                {
                    success = false;
                    this.ErrorMessage = "Invalid Min or Max Quality setting";
                }
                else
                {
                    // Zero is allowed here and makes the MPEG4 stream encode by quality limits
                    // instead of bit rate.
                    if (this.BitRate < 0 || this.BitRate > 100000)
                    {
                        success = false;
                        this.ErrorMessage = "Invalid BitRate setting";
                    }
                }
            }
            return success;
        }
        /// <summary>
        /// Checks run in order and the first failure sets ErrorMessage; later checks run only while
        /// success is still true.
        /// </summary>
        private bool _Validate()
        {
            bool success = false;
            if (System.IO.Directory.Exists(this.FrameSourcePath))
            {
                if (!string.IsNullOrEmpty(this.VideoOutputFile))
                {
                    if (File.Exists(this.VideoOutputFile))
                    {
                        try
                        {
                            File.Delete(this.VideoOutputFile);
                        }
                        catch (Exception)
                        {
                            this.ErrorMessage = "Output file already exists, failed to delete";
                        }
                    }
                    if (!File.Exists(this.VideoOutputFile))
                    {
                        // Width and height must each be 1 to 2999.
                        if (this.OutputSize.Width > 0 && this.OutputSize.Width < 3000 && this.OutputSize.Height > 0 && this.OutputSize.Height < 3000)
                        {
                            if (this.FrameRate > 0 && this.FrameRate < 30)
                            {
                                success = true;
                                this.ErrorMessage = string.Empty;
                            }
                            else
                                this.ErrorMessage = "Invalid frame rate , " + this.FrameRate.ToString();
                        }
                        else
                            this.ErrorMessage = "invalid output size, " + this.OutputSize.ToString();
                    }
                }
                else
                    this.ErrorMessage = "No video output filename specified";
            }
            else
                this.ErrorMessage = "Frame source path does not exists";

            if (success)
            {
                // CountDigits sets the zero-padded width in the file name pattern built by
                // _BeginBuild, so it must be at least 1.
                if (this.CountDigits < 1)
                {
                    success = false;
                    this.ErrorMessage = "Invalid CountDigits setting";
                }
                else
                {
                    if (this.QualityMinimum < 1 || this.QualityMinimum > 31 || this.QualityMaximum < 1 || this.QualityMaximum > 31)
                    {
                        success = false;
                        this.ErrorMessage = "Invalid Min or Max Quality setting";
                    }
                    else
                    {
                        // Bit rate must be 100 to 100000; the constructor default of 0 fails here.
                        if (this.BitRate < 100 || this.BitRate > 100000)
                        {
                            success = false;
                            this.ErrorMessage = "Invalid BitRate setting";
                        }
                    }
                }
            }
            return success;
        }
        /// <summary>
        /// Puts a backslash before each double quote so the value can sit inside quotes on the
        /// command line, e.g. a"b becomes a\"b; null becomes empty.
        /// </summary>
        private static string EscapeArgument(string value)
        {
            return value == null ? string.Empty : value.Replace("\"", "\\\"");
        }
        private void _BeginBuild(object state)
        {
            // Counts every .jpg in the folder whatever its prefix; this count is the denominator
            // for progress.
            int framecount = this.GetFrameCount(this.FrameSourcePath);
            string ffmpeg_path;
            if (FFMPEGResource.ExtractFFMPEG(out ffmpeg_path))
            {
                if (framecount > 0)
                {
                    Process ffmpeg_process = new System.Diagnostics.Process();
                    // ffmpeg's numbered-sequence pattern, e.g. prefix "img" and CountDigits 5 give
                    // img%05d.jpg, matching img00001.jpg and so on.
                    string sourcefile = Path.Combine(this.FrameSourcePath, this.FrameFilePrefix + "%0" + this.CountDigits + "d.jpg");
                    ffmpeg_process.StartInfo.FileName = ffmpeg_path;

                    ffmpeg_process.StartInfo.Arguments =
                    " -r " + this.FrameRate.ToString() +
                    " -i \"" + EscapeArgument(sourcefile) + "\"" +
                    " -b " + this.BitRate.ToString() +
                    " -s " + this.OutputSize.Width.ToString() + "x" + this.OutputSize.Height.ToString() +
                    " -qmin " + this.QualityMinimum.ToString() +
                    " -qmax " + this.QualityMaximum.ToString() +
                    " \"" + EscapeArgument(this.VideoOutputFile) + "\"";

                    ffmpeg_process.EnableRaisingEvents = false;
                    ffmpeg_process.StartInfo.UseShellExecute = false;
                    ffmpeg_process.StartInfo.CreateNoWindow = true;
                    // Standard output is redirected but never read; progress lines are read from
                    // standard error.
                    ffmpeg_process.StartInfo.RedirectStandardOutput = true;
                    ffmpeg_process.StartInfo.RedirectStandardError = true;
                    ffmpeg_process.Start();
                    StreamReader newoutput = ffmpeg_process.StandardError;
                    // A temporary copy of the log, written line by line and deleted after the run.
                    string output_file = System.IO.Path.GetTempFileName();
                    System.IO.StreamWriter newlog = new StreamWriter(output_file);
                    bool done = false;
                    int done_percent = 0;
                    do
                    {
                        // The do-while reads a line before testing EndOfStream, so the body runs
                        // at least once.
                        string line = newoutput.ReadLine();

                        this.OutputLog += line + Environment.NewLine;

                        int frame_number;
                        if (this.ParseFrameNumber(line, out frame_number))
                        {
                            // Integer truncation: frame 45 of 90 gives 50, frame 89 of 90 gives
                            // 98.88 truncated to 98, frame 90 of 90 gives 100.
                            done_percent = (int)(((double)frame_number / (double)framecount) * 100);
                            done = true; // We are parsing video data
                            if (this.BuildProgress != null)
                            {
                                // The clamp sits inside the handler check, so the value used by
                                // the completion tests below is clamped only when a BuildProgress
                                // handler is attached.
                                if (done_percent < 0)
                                    done_percent = 0;
                                if (done_percent > 100)
                                    done_percent = 100;
                                BuildProgressEventArgs e = new BuildProgressEventArgs();
                                e.PercentDone = done_percent;
                                e.Success = true;
                                e.RequestID = _request_id;
                                this.BuildProgress(this, e);
                            }
                        }

                        newlog.WriteLine(line);



                    }
                    while (!newoutput.EndOfStream);

                    newlog.Close();

                    // Called only after standard error has been read to its end.
                    ffmpeg_process.WaitForExit();
                    ffmpeg_process.Close();
                    // Success needs the last parsed frame to equal the file count exactly; any
                    // other value, or no frame line at all, reports the whole ffmpeg log as the
                    // error.
                    if (done && done_percent != 100) 
                    {
                        _DoBuildProgressError(this.OutputLog);                        
                    }
                    if (!done)
                    {
                        _DoBuildProgressError(this.OutputLog);                        
                    }
                    // Removes the log copy, the extracted executable and its directory; failures
                    // are ignored.
                    try
                    {
                        File.Delete(output_file);
                        File.Delete(ffmpeg_path);
                        System.IO.Directory.Delete(System.IO.Path.GetDirectoryName(ffmpeg_path));
                    }
                    catch (Exception)
                    {
                    }

                    if (done && done_percent == 100)
                    {
                        if (this.BuildComplete != null)
                        {
                            BuildProgressEventArgs e = new BuildProgressEventArgs();
                            e.PercentDone = done_percent;
                            e.Success = true;
                            e.RequestID = _request_id;
                            this.BuildComplete(this, e);
                        }
                    }
                }
                else
                {
                    _DoBuildProgressError("No frames found in source directory, " + this.FrameSourcePath);
                }
            }
            else
            {
                _DoBuildProgressError("Failed to create ffmpeg.exe");                
            }
            // Reached on every path through the method, so the instance is free again after
            // success or failure.
            _this_instance_busy = false;
        }

        /// <summary>
        /// ErrorMessage is written only when a BuildComplete handler exists; with no handler the
        /// error is dropped.
        /// </summary>
        private void _DoBuildProgressError(string error_message)
        {
            if (this.BuildComplete != null)
            {
                BuildProgressEventArgs e = new BuildProgressEventArgs();
                e.Success = false;
                this.ErrorMessage = error_message;
                e.RequestID = _request_id;
                this.BuildComplete(this, e);
            }
        }
        /// <summary>
        /// Takes the text between the first '=' and the next 'f', e.g. "frame=  120 fps= 30 ..."
        /// yields "  120 ", trimmed to 120; non-numeric text there makes Convert.ToInt32 throw.
        /// </summary>
        private bool ParseFrameNumber(string line, out int number)
        {
            bool success = false;
            number = 0;
            if (line.StartsWith("frame="))
            {
                int firstpos = line.IndexOf('=');
                if (firstpos > -1)
                {
                    firstpos++;
                    int fpslocation = line.IndexOf('f', firstpos);
                    if (fpslocation > -1)
                    {
                        string temp = line.Substring(firstpos, (fpslocation - firstpos));
                        if (!string.IsNullOrEmpty(temp))
                        {
                            number = Convert.ToInt32(temp.Trim());
                            success = true;
                        }
                    }
                }
            }
            return success;
        }
        /// <summary>
        /// A missing or unreadable folder yields 0, which _BeginBuild reports as no frames found.
        /// </summary>
        private int GetFrameCount(string path)
        {
            int count = 0;
            string[] files = new string[0];
            try
            {
                files = System.IO.Directory.GetFiles(path, "*.jpg");
            }
            catch (Exception)
            {
            }
            count = files.Length;
            return count;
        }

        #region Experimental Streaming Builds
        //--- Experimental Streaming Builds

        /// <summary>
        /// Builds a video from JPEG image data piped to ffmpeg's standard input.
        /// Set the properties as needed, call BeginStreamBuild(), then call
        /// StreamBuildImagesAdd() once per frame with only the image data,
        /// and finish with StreamBuildComplete(), which returns ffmpeg's output.
        /// </summary>
        bool _auto_reset_data_result = false;
        /// <summary>
        /// The whole ffmpeg error output from the last stream build, returned by
        /// StreamBuildComplete.
        /// </summary>
        string _auto_reset_data_string;
        /// <summary>
        /// Frames written successfully; compared against ffmpeg's last reported frame number.
        /// </summary>
        int _auto_reset_data_framecount = 0;
        private bool _BeginStreamBuild()
        {
            bool success = false;
            if (FFMPEGResource.ExtractFFMPEG(out _ffmpeg_exe_path))
            {
                try
                {
                    _auto_reset_error = new AutoResetEvent(false);
                    _stream_process = new System.Diagnostics.Process();
                    _stream_process.StartInfo.FileName = _ffmpeg_exe_path;
                    // Both codecs read concatenated JPEGs from the pipe as mjpeg and drop audio
                    // with -an; the H264 branch never passes quality limits.
                    if (this.Codec == VideoBuilderCodec.H264)
                    {
                        _stream_process.StartInfo.Arguments = " -r " + this.FrameRate.ToString() + " -f image2pipe -vcodec mjpeg -i pipe:" + " -an -vcodec libx264" +
                            ((BitRate > 0) ? " -b " + this.BitRate.ToString() : string.Empty) +
                            ((OutputSize.Width > 0) ? " -s " + OutputSize.Width.ToString() + "x" + OutputSize.Height.ToString() : string.Empty) + " \"" + EscapeArgument(this.VideoOutputFile) + "\"";
                    }
                    else
                    {
                        // With no bit rate, MPEG4 forces quality 2 for both limits, overriding the
                        // caller's values, e.g. BitRate 0 gives "-qmin 2 -qmax 2"; with a bit
                        // rate, -b is used and the quality options are left out.
                        if (BitRate < 1)
                        {
                            this.QualityMinimum = 2;
                            this.QualityMaximum = 2;
                        }
                        _stream_process.StartInfo.Arguments = " -r " + this.FrameRate.ToString() +
                      " -f image2pipe -vcodec mjpeg" +
                      " -i pipe: -an -vcodec mpeg4" +
                      ((BitRate > 0) ? " -b " + this.BitRate.ToString() : string.Empty) +
                      ((BitRate < 1) ? " -qmin " + this.QualityMinimum.ToString() + " -qmax " + this.QualityMaximum.ToString() : string.Empty) +
                      ((OutputSize.Width > 0) ? " -s " + OutputSize.Width.ToString() + "x" + OutputSize.Height.ToString() : string.Empty) + " \"" + EscapeArgument(this.VideoOutputFile) + "\"";
                    }
                    // Kept so the caller can inspect the arguments that were used.
                    this.FFMPEGCommandLine = _stream_process.StartInfo.Arguments;
                    _stream_process.EnableRaisingEvents = false;
                    _stream_process.StartInfo.UseShellExecute = false;
                    _stream_process.StartInfo.CreateNoWindow = true;
                    _stream_process.StartInfo.RedirectStandardInput = true;
                    _stream_process.StartInfo.RedirectStandardError = true;
                    success = _stream_process.Start();
                    if (success)
                    {
                        StreamReader newoutput = _stream_process.StandardError;
                        _bw = new BinaryWriter(_stream_process.StandardInput.BaseStream);
                        // Error output is drained on a pool thread so the caller's thread stays
                        // free to write frames.
                        ThreadPool.QueueUserWorkItem(_StreamBuildReadERROR, newoutput);
                        // Reset so the count reflects only this build.
                        _auto_reset_data_framecount = 0;
                    }
                    else
                        this.ErrorMessage = "Failed to start ffmpeg.exe process";
                }
                catch (Exception ex)
                {
                    // Any exception while starting becomes the ErrorMessage, and the method
                    // returns false.
                    this.ErrorMessage = ex.Message;
                }
            }
            else
            {
                this.ErrorMessage = "Failed to create ffmpeg.exe instance.";
            }
            return success;
        }

        /// <summary>
        /// Call once per frame with one complete JPEG; the count rises only after a write and flush
        /// succeed, and a failed write returns false with the unchanged count.
        /// </summary>
        public bool StreamBuildImagesAdd(byte[] image_data, out int frame_count)
        {
            bool success = false;
            try
            {
                _bw.Write(image_data);
                _bw.Flush();
                success = true;
                _auto_reset_data_framecount++;
            }
            catch (Exception)
            {
                success = false;
            }
            frame_count = _auto_reset_data_framecount;
            return success;
        }
        public bool StreamBuildComplete(out string message)
        {
            // Closing the writer closes ffmpeg's input, which tells it the frames have ended so it
            // can finish the file.
            _bw.Close();
            _stream_process.Close();
            // Waits up to ten seconds for the reader thread; the result comes from the reader's
            // verdict below, not from whether this wait timed out.
            bool success = _auto_reset_error.WaitOne(10000);//Will be released when thread terminates which will be when file closes.
            success = _auto_reset_data_result;
            message = _auto_reset_data_string;
            try
            {
                // Removes the extracted executable and its directory; failures are ignored.
                File.Delete(_ffmpeg_exe_path);
                System.IO.Directory.Delete(System.IO.Path.GetDirectoryName(_ffmpeg_exe_path));
            }
            catch (Exception)
            {
            }
            return success;

        }

        /// <summary>
        /// Pool-thread body: gathers all error lines, keeps the last frame number ffmpeg printed,
        /// then compares it with frames written, e.g. 50 written and a last line "frame=   50"
        /// gives true.
        /// </summary>
        private void _StreamBuildReadERROR(object state)
        {
            string data = string.Empty;
            int last_framenumber = 0;
            StreamReader error_reader = (StreamReader)state;
            do
            {
                string line = error_reader.ReadLine();
                data += line + Environment.NewLine;
                int frame_number = 0;
                if (ParseFrameNumber(line, out frame_number))
                {
                    last_framenumber = frame_number;
                }
            }
            while (!error_reader.EndOfStream);
            _auto_reset_data_string = data;
            if (last_framenumber == _auto_reset_data_framecount)
                _auto_reset_data_result = true;
            else
                _auto_reset_data_result = false;
            // Releases StreamBuildComplete only after the result and log fields are set.
            _auto_reset_error.Set();
        }
        #endregion


    }
}
