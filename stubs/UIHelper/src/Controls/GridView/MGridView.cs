// Stands in for the UI helper library: a read-only virtual grid that pages its rows in through
// GetCount/GetData and shows, in each column, the property or field path the column was added with.
using System;
using System.Reflection;
using System.Windows.Forms;

namespace ObdaLin.Library.DP.UIHelper.Controls.GridView
{
    public abstract class MGridView<T> : DataGridView
    {
        public class VirtualGridEventArgs : EventArgs
        {
        }

        public event EventHandler<VirtualGridEventArgs> OnFirstItemLoaded;

        protected int pageSize = 100;
        protected int pageStart;
        protected T[] page;

        public MGridView()
        {
            this.VirtualMode = true;
            this.ReadOnly = true;
            this.AllowUserToAddRows = false;
            this.AllowUserToDeleteRows = false;
            this.RowHeadersVisible = false;
            this.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.InitializeColumns();
        }

        protected virtual void InitializeColumns()
        {
        }

        public abstract int GetCount();

        public abstract T[] GetData(int start, int count);

        /// <summary>
        /// Drops the loaded page and sets the row count again from GetCount.
        /// </summary>
        public void Bind()
        {
            this.page = null;
            this.RowCount = 0;
            this.RowCount = this.GetCount();
            this.Invalidate();
        }

        protected void FireOnFirstItemLoaded(VirtualGridEventArgs e)
        {
            this.OnFirstItemLoaded?.Invoke(this, e);
        }

        public DataGridViewColumn AddColumn(string header, string path)
        {
            return this.AddColumn(new DataGridViewTextBoxColumn(), header, path);
        }

        /// <summary>
        /// With headerCheckBox the header cell is an MGridViewCheckBoxHeaderCell.
        /// </summary>
        public DataGridViewColumn AddCheckColumn(string header, string path, bool headerCheckBox)
        {
            DataGridViewColumn column = new DataGridViewCheckBoxColumn();
            if (headerCheckBox)
                column.HeaderCell = new MGridViewCheckBoxHeaderCell();
            return this.AddColumn(column, header, path);
        }

        protected DataGridViewColumn AddColumn(DataGridViewColumn column, string header, string path)
        {
            column.Name = path;
            column.HeaderText = header;
            column.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.Columns.Add(column);
            return column;
        }

        /// <summary>
        /// Index of the column added with this path, or -1.
        /// </summary>
        public int getColumnIndex(string path)
        {
            return this.Columns.Contains(path) ? this.Columns[path].Index : -1;
        }

        protected T GetItem(int index)
        {
            if (this.page == null || index < this.pageStart || index >= this.pageStart + this.page.Length)
            {
                this.pageStart = index - index % this.pageSize;
                this.page = this.GetData(this.pageStart, this.pageSize) ?? new T[0];
            }
            index -= this.pageStart;
            return index < this.page.Length ? this.page[index] : default(T);
        }

        protected override void OnCellValueNeeded(DataGridViewCellValueEventArgs e)
        {
            object value = this.GetItem(e.RowIndex);
            foreach (string name in this.Columns[e.ColumnIndex].Name.Split('.'))
            {
                if (value == null)
                    break;
                PropertyInfo property = value.GetType().GetProperty(name);
                FieldInfo field = value.GetType().GetField(name);
                value = property != null ? property.GetValue(value, null) : field?.GetValue(value);
            }
            e.Value = value;
            base.OnCellValueNeeded(e);
        }

        protected override void OnColumnHeaderMouseClick(DataGridViewCellMouseEventArgs e)
        {
            (this.Columns[e.ColumnIndex].HeaderCell as MGridViewCheckBoxHeaderCell)?.Click(e.Location);
            base.OnColumnHeaderMouseClick(e);
        }

        /// <summary>
        /// Cells are read-only: a click is left to the subclass, then the row is shown again from
        /// its item.
        /// </summary>
        protected override void OnCellContentClick(DataGridViewCellEventArgs e)
        {
            base.OnCellContentClick(e);
            if (e.RowIndex >= 0)
                this.InvalidateRow(e.RowIndex);
        }
    }
}
