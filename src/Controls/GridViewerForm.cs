using System.Data;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Torvoza.Common;

namespace Torvoza.Controls
{
    /// <summary>Shows a table read-only: the fields of FieldListStrings, captioned by FieldCaptionListStrings.</summary>
    public class GridViewerForm : XtraForm
    {
        readonly DevGridControl grid = new DevGridControl { Dock = DockStyle.Fill, ReadOnly = true };
        readonly DevGridView view = new DevGridView();
        readonly DataTable table;

        public GridViewerForm(DataTable table)
        {
            this.table = table;
            StartPosition = FormStartPosition.CenterParent;
            view.OptionsBehavior.Editable = false;
            view.GridControl = grid;
            grid.MainView = view;
            var close = new Button { Text = "关闭", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
            CancelButton = close;
            Controls.Add(grid);
            Controls.Add(close);
        }

        /// <summary>Comma-separated fields to show; fields the table lacks are skipped.</summary>
        public string FieldListStrings { get; set; }
        public string FieldCaptionListStrings { get; set; }
        /// <summary>Whether an export button is offered; this viewer offers none.</summary>
        public bool IsVisibleOfExport { get; set; }

        protected override void OnLoad(System.EventArgs e)
        {
            grid.DataSource = table;
            string[] captions = FieldCaptionListStrings.Split(',');
            LanguageManager.GridViewSetCaption(view, "", FieldListStrings.Split(',').Select((f, i) => new { f, i })
                .ToDictionary(x => x.f, x => captions[x.i]), true);
            view.BestFitColumns();
            base.OnLoad(e);
        }
    }
}
