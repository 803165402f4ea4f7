// Stands in for the UI helper library: a column header cell with a check box that tells its
// state when clicked.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObdaLin.Library.DP.UIHelper.Controls.GridView
{
    public class MGridViewCheckBoxHeaderCell : DataGridViewColumnHeaderCell
    {
        public event Action<bool> OnCheckBoxClicked;

        protected bool isChecked;

        /// <summary>
        /// Relative to the cell, as header clicks give their location.
        /// </summary>
        protected Rectangle CheckBoxBounds => new Rectangle(4, (this.DataGridView.ColumnHeadersHeight - 13) / 2, 13, 13);

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates dataGridViewElementState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, dataGridViewElementState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
            Rectangle box = this.CheckBoxBounds;
            ControlPaint.DrawCheckBox(graphics, cellBounds.X + box.X, cellBounds.Y + box.Y, box.Width, box.Height, this.isChecked ? ButtonState.Checked : ButtonState.Normal);
        }

        /// <summary>
        /// Called by MGridView for a click on this header: a click on the box toggles it.
        /// </summary>
        internal void Click(Point location)
        {
            if (this.CheckBoxBounds.Contains(location))
            {
                this.isChecked = !this.isChecked;
                this.OnCheckBoxClicked?.Invoke(this.isChecked);
                this.DataGridView.InvalidateCell(this);
            }
        }
    }
}
