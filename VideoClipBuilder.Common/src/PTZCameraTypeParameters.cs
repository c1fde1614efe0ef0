using System;
using System.IO.Ports;

namespace VideoClipBuilder.Common
{
    /// <summary>
    /// A PTZ device type and how a camera's PTZ device is reached. Numbers are counted from 1.
    /// </summary>
    [Serializable]
    public class PTZCameraTypeParameters
    {
        public PTZCameraTypeParameters()
        {
            this.Name = string.Empty;
            this.Parity = Parity.None;
        }

        /// <summary>Number of the PTZ type.</summary>
        public int Index { get; set; }
        /// <summary>Name of the PTZ type.</summary>
        public string Name { get; set; }
        /// <summary>Serial line speed.</summary>
        public int BaudRate { get; set; }
        /// <summary>Serial line parity.</summary>
        public Parity Parity { get; set; }
        /// <summary>Serial line data bits.</summary>
        public int DataBit { get; set; }
        /// <summary>Serial line stop bits.</summary>
        public int StopBit { get; set; }
        /// <summary>Number of pan/tilt speeds.</summary>
        public int PanTiltSpeeds { get; set; }
        /// <summary>Default pan/tilt speed.</summary>
        public int DefaultPanTiltSpeed { get; set; }
        /// <summary>Number of focus/zoom speeds.</summary>
        public int FocusZoomSpeeds { get; set; }
        /// <summary>Default focus/zoom speed.</summary>
        public int DefaultFocusZoomSpeed { get; set; }
        /// <summary>Number of auto-pan speeds.</summary>
        public int AutoPanSpeeds { get; set; }
        /// <summary>Default auto-pan speed.</summary>
        public int DefaultAutoPanSpeed { get; set; }
        /// <summary>Address of the camera's PTZ device on the line.</summary>
        public int PTZid { get; set; }
        /// <summary>Serial port number.</summary>
        public int CommPort { get; set; }
    }
}
