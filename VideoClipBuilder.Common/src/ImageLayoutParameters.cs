using System;
using System.Drawing;
using SafeGuard.Utilities.UI;

namespace VideoClipBuilder.Common
{
    /// <summary>
    /// How each frame of a clip is laid out and encoded.
    /// </summary>
    [Serializable]
    public class ImageLayoutParameters
    {
        public ImageLayoutParameters()
        {
            this.ImageQuality = 75;
            this.Caption = new CaptionParameters();
            this.Overlay = true;
            this.FrameResolution = new Size(0, 0);
        }

        /// <summary>
        /// JPEG quality, 0-100.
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
}
