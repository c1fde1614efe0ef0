using System;
using System.Collections.Generic;
using System.Drawing;
using SafeGuard.Server.Divis;
using SafeGuard.Utilities.UI;

namespace VideoClipBuilder.Common
{
    /// <summary>
    /// How a bookmark's clip is built and where it goes.
    /// </summary>
    [Serializable]
    public class BuildParameters
    {
        public BuildParameters()
        {
            this.OutputFilename = string.Empty;
            this.OutputPath = string.Empty;
            this.ShowInterface = false;
            this.ImageQuality = 75;
            this.Caption = new CaptionParameters();
            this.Overlay = true;
            this.FrameResolution = new Size(0, 0);
        }

        /// <summary>
        /// File name of the clip; empty takes BookmarkDetails.GetDefaulVideoFileName().
        /// </summary>
        public string OutputFilename { get; set; }

        /// <summary>
        /// Folder of the clip; empty takes the user's documents folder.
        /// </summary>
        public string OutputPath { get; set; }

        /// <summary>
        /// Shows the builder's window with each frame while building.
        /// </summary>
        public bool ShowInterface { get; set; }

        /// <summary>
        /// JPEG quality of the frames, 0-100.
        /// </summary>
        public int ImageQuality { get; set; }

        /// <summary>
        /// How the caption is drawn.
        /// </summary>
        public CaptionParameters Caption { get; set; }

        /// <summary>
        /// True draws the caption over the picture, false in a band below it.
        /// </summary>
        public bool Overlay { get; set; }

        /// <summary>
        /// Size of the frames; 0x0 takes the first frame's.
        /// </summary>
        public Size FrameResolution { get; set; }
    }

    /// <summary>
    /// A clip to build: one camera of a DVR between two times, and how to build it. OtherData
    /// holds optional settings: "codec" ("mpeg4" or "h264"), "bitrate" (int) and "skipframes"
    /// (int, see GetSkipFrames).
    /// </summary>
    [Serializable]
    public class BookmarkDetails
    {
        public BookmarkDetails()
        {
            this.ID = string.Empty;
            this.StartDate = DateTime.Now;
            this.EndDate = this.StartDate;
            this.CameraNumber = 0;
            this.ConnectionInformation = new DivisHighLevelAPI.ConnectionParameters();
            this.BuildParameters = new BuildParameters();
            this.OtherData = new Dictionary<string, object>();
        }

        #region Public properties
        /// <summary>
        /// The bookmark's ID, under which the server keeps it and its progress.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Time of the clip's first frame.
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Time of the clip's last frame.
        /// </summary>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// The DVR's camera number, counted from 0.
        /// </summary>
        public int CameraNumber { get; set; }

        /// <summary>
        /// How to reach the DVR.
        /// </summary>
        public DivisHighLevelAPI.ConnectionParameters ConnectionInformation { get; set; }

        /// <summary>
        /// How the clip is built and where it goes.
        /// </summary>
        public BuildParameters BuildParameters { get; set; }

        /// <summary>
        /// Optional settings by name (see the class summary).
        /// </summary>
        public Dictionary<string, object> OtherData { get; set; }
        #endregion

        #region Public methods
        /// <summary>
        /// The frames' layout, taken from BuildParameters.
        /// </summary>
        public ImageLayoutParameters GetImageLayoutParameters()
        {
            ImageLayoutParameters layout = new ImageLayoutParameters();
            layout.ImageQuality = this.BuildParameters.ImageQuality;
            layout.Caption = this.BuildParameters.Caption;
            layout.Overlay = this.BuildParameters.Overlay;
            layout.FrameResolution = this.BuildParameters.FrameResolution;
            return layout;
        }

        /// <summary>
        /// Caption lines: StartDate, then the camera (counted from 1) and the site name when there is one.
        /// </summary>
        public string[] GetCaptionText()
        {
            string camera = "Camera " + (this.CameraNumber + 1).ToString();
            if (!string.IsNullOrEmpty(this.ConnectionInformation.SiteName))
                camera += " - " + this.ConnectionInformation.SiteName;
            return new string[] { this.StartDate.ToString("yyyy-MM-dd HH:mm:ss"), camera };
        }

        /// <summary>
        /// A file name without extension from the camera and StartDate, e.g. "Camera01_20240131_235959".
        /// </summary>
        public string GetDefaulVideoFileName()
        {
            return "Camera" + (this.CameraNumber + 1).ToString("00") + "_" + this.StartDate.ToString("yyyyMMdd_HHmmss");
        }

        /// <summary>
        /// Seconds of recording skipped between two frames, from OtherData["skipframes"] (an int);
        /// 0, the default, is normal speed.
        /// </summary>
        public int GetSkipFrames()
        {
            object skip;
            if (this.OtherData.TryGetValue("skipframes", out skip) && skip is int)
                return Math.Max(0, (int)skip);
            return 0;
        }
        #endregion
    }
}
