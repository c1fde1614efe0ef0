using System;
using System.Collections.Generic;
using System.IO;

namespace VideoClipBuilder.Common
{
    /// <summary>
    /// The recording time of each frame of a clip, in frame order.
    /// </summary>
    public class VideoFileFrameIndexTable
    {
        private const string FILE_NAME = "FrameIndex.txt";

        public VideoFileFrameIndexTable()
        {
            this.TimeIndex = new List<DateTime>();
        }

        /// <summary>The clip's camera.</summary>
        public int CameraNumber { get; set; }
        /// <summary>Recording time of each frame.</summary>
        public List<DateTime> TimeIndex { get; set; }
        /// <summary>Number of frames.</summary>
        public int TotalFrames { get; set; }
        /// <summary>Frames per second of the clip.</summary>
        public int FPS { get; set; }
        /// <summary>Length of the clip in seconds.</summary>
        public int DurationInSeconds { get; set; }

        /// <summary>
        /// Writes FrameIndex.txt into the folder: "Name=value" lines for CameraNumber, TotalFrames, FPS
        /// and DurationInSeconds, then one "yyyy-MM-dd HH:mm:ss.fff" line per frame. False when
        /// the file cannot be written.
        /// </summary>
        public bool Save(string folder)
        {
            List<string> lines = new List<string>();
            lines.Add("CameraNumber=" + this.CameraNumber.ToString());
            lines.Add("TotalFrames=" + this.TotalFrames.ToString());
            lines.Add("FPS=" + this.FPS.ToString());
            lines.Add("DurationInSeconds=" + this.DurationInSeconds.ToString());
            foreach (DateTime time in this.TimeIndex)
            {
                lines.Add(time.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            }
            try
            {
                File.WriteAllLines(Path.Combine(folder, FILE_NAME), lines.ToArray());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
