using System;

namespace VideoClipBuilder.Common
{
    /// <summary>
    /// Progress of one bookmark's build, as the builder reports it and the server keeps it.
    /// </summary>
    [Serializable]
    public class ProgressDetails
    {
        public ProgressDetails()
        {
            this.ID = string.Empty;
            this.StatusMessage = string.Empty;
        }

        /// <summary>
        /// The bookmark's ID.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// 0 while searching frames, 1 while building the clip.
        /// </summary>
        public int Mode { get; set; }

        /// <summary>
        /// Percent done of the current Mode.
        /// </summary>
        public int PercentageDone { get; set; }

        /// <summary>
        /// Percent done of the whole request.
        /// </summary>
        public int OverallPercentageDone { get; set; }

        /// <summary>
        /// False once something failed.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// True when the request has ended.
        /// </summary>
        public bool Completed { get; set; }

        /// <summary>
        /// Text for people.
        /// </summary>
        public string StatusMessage { get; set; }
    }
}
