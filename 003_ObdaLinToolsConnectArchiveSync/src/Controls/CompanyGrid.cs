/*
 * Shows a checkable list of Company records in a grid view. Assigning Companies stores the list,
 * calls Bind and then fires the first-item-loaded event. GetCount and GetData serve rows from that
 * list. The header checkbox and clicks in the select column write to each Company's IsSelected, so
 * the list itself holds the selection state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ObdaLin.Library.DP.Connect.ArchiveSync.OM;
using ObdaLin.Library.DP.UIHelper.Controls.GridView;

namespace ObdaLin.Tools.Connect.ArchiveSync.Controls
{
    public class CompanyGrid : MGridView<Company>
    {
        /// <summary>
        /// Backing list shared by every member below; null means no data, so each reader checks it
        /// before use.
        /// </summary>
        protected List<Company> companies;
        public List<Company> Companies
        {
            get => companies;
            set
            {
                companies = value;
                this.Bind();
                this.FireOnFirstItemLoaded(null);
            }
        }

        public CompanyGrid()
            : base()
        {
            
        }

        protected override void InitializeColumns()
        {
            var colSelect = this.AddCheckColumn("", "IsSelected", true);
            colSelect.Width = 50;
            (colSelect.HeaderCell as MGridViewCheckBoxHeaderCell).OnCheckBoxClicked += ColumnHeader_OnCheckBoxClicked;

            this.AddColumn("Code", "identifier");
            this.AddColumn("Full Name", "name").Width = 200;
            this.AddColumn("Path", "Informations.Path").Width = 350;
        }

        /// <summary>
        /// Sets IsSelected on every company to the header's state, then invalidates so the grid
        /// repaints values changed outside its cells.
        /// </summary>
        private void ColumnHeader_OnCheckBoxClicked(bool state)
        {
            if (this.companies != null)
                for (int i = 0; i < this.companies.Count; i++)
                    this.companies[i].IsSelected = state;
            this.Invalidate();
        }

        protected override void OnCellContentClick(DataGridViewCellEventArgs e)
        {
            if(e.ColumnIndex == this.getColumnIndex("IsSelected"))
            {
                // Flips the value in the list at the clicked row index, so row order must match
                // list order; header clicks (row -1) are skipped.
                if (this.companies != null && e.RowIndex >= 0)
                    this.companies[e.RowIndex].IsSelected = !this.companies[e.RowIndex].IsSelected;
            }
            base.OnCellContentClick(e);
        }

        public override int GetCount()
        {
            if (this.companies != null)
                return this.companies.Count;

            return 0;
        }

        public override Company[] GetData(int start, int count)
        {
            if(this.companies != null)
            {
                var items = new List<Company>();
                // The requested window is cut off at the end of the list: start 8 and count 5 on
                // ten items returns items 8 and 9.
                for (int i = start; i < (start + count); i++)
                    if (this.companies.Count > i)
                        items.Add(this.companies[i]);
                return items.ToArray();
            }

            // Returns null rather than an empty array when no list has been assigned.
            return null;
        }
    }
}
