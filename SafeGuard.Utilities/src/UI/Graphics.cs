using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace SafeGuard.Utilities.UI
{
    /// <summary>
    /// How caption lines are drawn on a picture.
    /// </summary>
    [Serializable]
    public class CaptionParameters
    {
        public CaptionParameters()
        {
            this.Enabled = true;
            this.FontName = "Tahoma";
            this.FontSize = 10;
            this.ForeColor = Color.White;
            this.BackColor = Color.Black;
        }

        /// <summary>
        /// Draws the caption; when false the captioning methods leave the picture as it is.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Name of the caption's font.
        /// </summary>
        public string FontName { get; set; }

        /// <summary>
        /// Size of the caption's font, in points.
        /// </summary>
        public float FontSize { get; set; }

        /// <summary>
        /// Colour of the caption text.
        /// </summary>
        public Color ForeColor { get; set; }

        /// <summary>
        /// Colour behind the caption text.
        /// </summary>
        public Color BackColor { get; set; }
    }

    /// <summary>
    /// Picture helpers: JPEG encoding and captioning.
    /// </summary>
    public class Graphics
    {
        /// <summary>
        /// The reason of the last failure.
        /// </summary>
        public string ErrorMessage { get; private set; }

        public Graphics()
        {
            this.ErrorMessage = string.Empty;
        }

        #region Public methods
        /// <summary>
        /// Writes the bitmap as a JPEG file of the given quality (0-100); false with ErrorMessage on failure.
        /// </summary>
        public bool BitmapToJpegToFile(string path, Bitmap bitmap, int quality)
        {
            byte[] data = BitmapToJpegToBuffer(bitmap, quality);
            if (data == null)
                return false;

            try
            {
                File.WriteAllBytes(path, data);
                return true;
            }
            catch (Exception ex)
            {
                this.ErrorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Encodes the bitmap as JPEG of the given quality (0-100); null with ErrorMessage on failure.
        /// </summary>
        public byte[] BitmapToJpegToBuffer(Bitmap bitmap, int quality)
        {
            try
            {
                ImageCodecInfo jpeg_codec = null;
                foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders())
                {
                    if (codec.FormatID == ImageFormat.Jpeg.Guid)
                        jpeg_codec = codec;
                }

                EncoderParameters parameters = new EncoderParameters(1);
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
                using (MemoryStream stream = new MemoryStream())
                {
                    bitmap.Save(stream, jpeg_codec, parameters);
                    return stream.ToArray();
                }
            }
            catch (Exception ex)
            {
                this.ErrorMessage = ex.Message;
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Draws caption lines over a picture or in a band below it.
        /// </summary>
        public class ImageCaptioning
        {
            public ImageCaptioning()
            {
                this.CaptionParameters = new CaptionParameters();
            }

            /// <summary>
            /// Font, colours and on/off of the caption.
            /// </summary>
            public CaptionParameters CaptionParameters { get; set; }

            /// <summary>
            /// Draws the lines over the top left of the bitmap, each on a band of BackColor.
            /// </summary>
            public void CaptionOverlay(Bitmap bitmap, string[] lines)
            {
                if (!_HasCaption(lines))
                    return;

                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
                {
                    _DrawLines(g, lines, 0, false);
                }
            }

            /// <summary>
            /// Returns a new, taller bitmap: the picture on top and a BackColor band with the lines
            /// below it (the band's height keeps the total height even, as video encoders need).
            /// Returns the bitmap itself when the caption is disabled or there are no lines.
            /// </summary>
            public Bitmap CaptionAppend(Bitmap bitmap, string[] lines)
            {
                if (!_HasCaption(lines))
                    return bitmap;

                int band;
                using (Font font = _CreateFont())
                {
                    band = font.Height * lines.Length + 4;
                }
                if ((bitmap.Height + band) % 2 != 0)
                    band++;

                Bitmap result = new Bitmap(bitmap.Width, bitmap.Height + band, PixelFormat.Format24bppRgb);
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(result))
                {
                    g.Clear(this.CaptionParameters.BackColor);
                    g.DrawImage(bitmap, 0, 0, bitmap.Width, bitmap.Height);
                    _DrawLines(g, lines, bitmap.Height + 2, true);
                }
                return result;
            }

            #region Private methods
            private bool _HasCaption(string[] lines)
            {
                return this.CaptionParameters != null && this.CaptionParameters.Enabled && lines != null && lines.Length > 0;
            }

            private Font _CreateFont()
            {
                return new Font(this.CaptionParameters.FontName, this.CaptionParameters.FontSize);
            }

            private void _DrawLines(System.Drawing.Graphics g, string[] lines, int top, bool band_filled)
            {
                using (Font font = _CreateFont())
                using (Brush fore = new SolidBrush(this.CaptionParameters.ForeColor))
                using (Brush back = new SolidBrush(this.CaptionParameters.BackColor))
                {
                    foreach (string line in lines)
                    {
                        if (!band_filled)
                        {
                            SizeF size = g.MeasureString(line, font);
                            g.FillRectangle(back, 0, top, size.Width + 4, font.Height);
                        }
                        g.DrawString(line, font, fore, 2, top);
                        top += font.Height;
                    }
                }
            }
            #endregion
        }
    }
}
