/*
 * Supplies a grid column whose integer cells draw as a colored progress bar instead of an image.
 * The column only installs the progress cell as its template. The cell gives the base image cell a
 * blank 1x1 bitmap as its formatted value. It then draws the bar itself in Paint, after the base
 * has drawn background, border and selection. Negative values show the text N/A, and null values
 * get only the base painting.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using RalveLix.Configuration;

namespace RalveLix.DisplayControls
{
    public class DataGridViewProgressColumn : DataGridViewImageColumn
    {
        public DataGridViewProgressColumn()
        {
            CellTemplate = new DataGridViewProgressCell();
        }
    }

    class DataGridViewProgressCell : DataGridViewImageCell
    {
        /// <summary>
        /// Created once for the whole type and handed out for every cell, so the base image cell
        /// has an image to work with but nothing of its own to show.
        /// </summary>
        private static Image emptyImage;
        static DataGridViewProgressCell()
        {
            emptyImage = new Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        }
        public DataGridViewProgressCell()
        {
            // Values must be boxed ints, because Paint casts value straight to int.
            this.ValueType = typeof(int);
        }
        protected override object GetFormattedValue(object value,
            int rowIndex, ref DataGridViewCellStyle cellStyle,
            TypeConverter valueTypeConverter,
            TypeConverter formattedValueTypeConverter,
            DataGridViewDataErrorContexts context)
        {
            // The value is ignored here; the visible display is drawn in Paint.
            return emptyImage;
        }
        protected override void Paint(System.Drawing.Graphics g,
            System.Drawing.Rectangle clipBounds,
            System.Drawing.Rectangle cellBounds,
            int rowIndex,
            DataGridViewElementStates cellState,
            object value, object formattedValue,
            string errorText, DataGridViewCellStyle cellStyle,
            DataGridViewAdvancedBorderStyle advancedBorderStyle,
            DataGridViewPaintParts paintParts)
        {
            if (value != null)
            {
                int progressValue = (int)value;
                float percentage = ((float)progressValue / 100.0F); // Need to convert to float before division; otherwise C# returns int which is 0 for anything but 100%.
                base.Paint(g, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts & ~DataGridViewPaintParts.ContentBackground); // Call the base class Paint method to paint the default cell appearance
                if (percentage >= 0)
                {
                    // The bar spans the cell less a 2-pixel margin on each side, rounded up: value
                    // 50 in a 104-pixel-wide cell gives ceil(0.5 * 100) = 50 pixels.
                    int width = System.Convert.ToInt32(System.Math.Ceiling(percentage * (cellBounds.Width - 4)));
                    // Value 0 gives zero width, so one pixel is still drawn.
                    if (width == 0)
                    {
                        width = 1;
                    }
                    // Color bands are 0-32 red, 33-65 yellow and 66-100 green; a value above 100
                    // matches no band and draws no bar.
                    if (progressValue < 33)
                    {
                        g.FillRectangle(Brushes.Red,
                        cellBounds.X + 2, cellBounds.Y + 2, width, cellBounds.Height - 4);
                    }
                    else if (progressValue < 66)
                    {
                        g.FillRectangle(Brushes.Yellow,
                        cellBounds.X + 2, cellBounds.Y + 2, width, cellBounds.Height - 4);
                    }
                    else if (progressValue <= 100)
                    {
                        g.FillRectangle(Brushes.Green,
                        cellBounds.X + 2, cellBounds.Y + 2,width, cellBounds.Height - 4);
                    }
                }
                else
                {
                    // Negative values show N/A in the cell's fore color and font instead of a bar;
                    // the brush is disposed once the text is drawn.
                    using (SolidBrush brush = new SolidBrush(cellStyle.ForeColor))
                    {
                        g.DrawString("N/A", cellStyle.Font,
                        brush,
                        cellBounds.X + 6, cellBounds.Y + 2);
                    }
                }
            }
            else
            {
                // No value yet: the cell still gets its background, border and selection.
                base.Paint(g, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts & ~DataGridViewPaintParts.ContentBackground);
            }
        }
    }
}
