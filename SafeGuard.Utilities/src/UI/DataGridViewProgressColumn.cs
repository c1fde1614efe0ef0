using System;
using System.Drawing;
using System.Windows.Forms;

namespace SafeGuard.Utilities.UI
{
    /// <summary>
    /// A read-only grid column whose cells show an int 0-100 as a progress bar with the percent text.
    /// </summary>
    public class DataGridViewProgressColumn : DataGridViewColumn
    {
        public DataGridViewProgressColumn() : base(new DataGridViewProgressCell())
        {
            this.ReadOnly = true;
        }
    }

    /// <summary>
    /// A cell that draws its int value (clamped to 0-100) as a bar with the percent text;
    /// any other value draws as 0.
    /// </summary>
    public class DataGridViewProgressCell : DataGridViewTextBoxCell
    {
        /// <summary>
        /// The cell holds an int.
        /// </summary>
        public override Type ValueType
        {
            get { return typeof(int); }
        }

        protected override void Paint(System.Drawing.Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates cellState, object value, object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            int percent = (value is int) ? Math.Max(0, Math.Min(100, (int)value)) : 0;

            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, string.Empty, errorText,
                cellStyle, advancedBorderStyle, paintParts & ~DataGridViewPaintParts.ContentForeground);

            Rectangle bar = new Rectangle(cellBounds.X + 2, cellBounds.Y + 2, cellBounds.Width - 5, cellBounds.Height - 5);
            graphics.FillRectangle(Brushes.LightGreen, bar.X, bar.Y, bar.Width * percent / 100, bar.Height);
            graphics.DrawRectangle(Pens.Gray, bar);
            TextRenderer.DrawText(graphics, percent.ToString() + "%", cellStyle.Font, bar, Color.Black,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }
}
