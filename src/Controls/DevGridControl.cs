using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

namespace Torvoza.Controls
{
    /// <summary>The grid of the bill screens: editable columns coloured, as its view says.</summary>
    public class DevGridControl : GridControl
    {
        protected override void OnCellFormatting(DataGridViewCellFormattingEventArgs e)
        {
            base.OnCellFormatting(e);
            var view = (DevGridView)MainView;
            if (view.AllowSetEditColumnColor && view.CanEdit((GridColumn)Columns[e.ColumnIndex]))
                e.CellStyle.BackColor = Color.LightYellow;
        }
    }

    /// <summary>
    /// The view of the bill screens. While editable, Down on the last row adds a row (AllowAddRow)
    /// and Ctrl+Delete deletes the focused row (AllowDeleteRow), after asking (ShowDeleteMessage)
    /// and BeforeDeleteRow, which can keep it by answering false.
    /// </summary>
    public class DevGridView : GridView
    {
        public DevGridView()
        {
            KeyDown += DevGridView_KeyDown;
        }

        public bool AllowAddRow { get; set; }
        public bool AllowDeleteRow { get; set; }
        public bool ShowDeleteMessage { get; set; }
        /// <summary>Whether numeric zeros are shown; the grids of this program hold text only.</summary>
        public bool DisplayZeros { get; set; }
        public bool AllowSetEditColumnColor { get; set; }
        public event Func<int, bool> BeforeDeleteRow;

        public void GridViewBestFitColumns()
        {
            BestFitColumns();
        }

        void DevGridView_KeyDown(object sender, KeyEventArgs e)
        {
            if (!OptionsBehavior.Editable)
                return;
            int rowHandle = FocusedRowHandle;
            if (e.KeyData == Keys.Down && AllowAddRow && rowHandle == RowCount - 1)
            {
                AddNewRow();
                e.Handled = true;
            }
            else if (e.KeyData == (Keys.Control | Keys.Delete) && AllowDeleteRow && rowHandle >= 0)
            {
                e.Handled = true;
                if (ShowDeleteMessage && MessageBox.Show("确定要删除当前行吗？", "提示", MessageBoxButtons.YesNo) != DialogResult.Yes)
                    return;
                if (BeforeDeleteRow == null || BeforeDeleteRow(rowHandle))
                    DeleteRow(rowHandle);
            }
        }
    }
}
