using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using NPOI.SS.UserModel;

namespace Torvoza.Eip.BillExchange
{
    /// <summary>A column that a batch import reads from the sheet.</summary>
    public class ImportField
    {
        public string FieldName { get; set; }
        public string Remark { get; set; }
        public int OrderIndex { get; set; }
        public bool AllowEmpty { get; set; }
        public bool Select { get; set; }
    }

    /// <summary>Chooses the .xls/.xlsx file and the sheet of a batch import, listing the fields it reads.</summary>
    public class BillBatchImportForm : XtraForm
    {
        readonly Label titleLabel = new Label { AutoSize = true, Left = 8, Top = 8 };
        readonly ListBox fieldList = new ListBox { Left = 8, Top = 30, Width = 400, Height = 150 };
        readonly TextBox fileBox = new TextBox { Left = 70, Top = 192, Width = 260 };
        readonly ComboBox sheetBox = new ComboBox { Left = 70, Top = 222, Width = 260 };

        public BillBatchImportForm(string formText, string title, bool showImportFields)
        {
            Text = formText;
            titleLabel.Text = title;
            fieldList.Visible = showImportFields;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(416, 290);
            var browse = new Button { Text = "浏览...", Left = 336, Top = 190 };
            var ok = new Button { Text = "确定", Left = 250, Top = 256 };
            var cancel = new Button { Text = "取消", Left = 333, Top = 256, DialogResult = DialogResult.Cancel };
            browse.Click += (s, e) => Browse();
            fileBox.TextChanged += (s, e) => LoadSheets();
            ok.Click += (s, e) => { if (File.Exists(FileName)) DialogResult = DialogResult.OK; };
            CancelButton = cancel;
            Controls.AddRange(new Control[] { titleLabel, fieldList, new Label { Text = "文件", Left = 8, Top = 195, Width = 60 }, fileBox, browse,
                new Label { Text = "工作表", Left = 8, Top = 225, Width = 60 }, sheetBox, ok, cancel });
        }

        public List<ImportField> ImportFields { get; set; }
        public string FileName => fileBox.Text;
        public string SheetName => sheetBox.Text;

        protected override void OnLoad(EventArgs e)
        {
            fieldList.Items.AddRange(ImportFields.Where(f => f.Select).OrderBy(f => f.OrderIndex).Select(f => (object)f.FieldName).ToArray());
            base.OnLoad(e);
        }

        void Browse()
        {
            using (var dialog = new OpenFileDialog { Filter = "Excel (*.xls;*.xlsx)|*.xls;*.xlsx|*.*|*.*" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    fileBox.Text = dialog.FileName;
            }
        }

        /// <summary>Lists the sheets of the chosen workbook; a file that is no workbook lists none.</summary>
        void LoadSheets()
        {
            sheetBox.Items.Clear();
            if (!File.Exists(FileName))
                return;
            try
            {
                using (var stream = File.OpenRead(FileName))
                {
                    IWorkbook workbook = WorkbookFactory.Create(stream);
                    for (int i = 0; i < workbook.NumberOfSheets; i++)
                        sheetBox.Items.Add(workbook.GetSheetName(i));
                }
                sheetBox.SelectedIndex = sheetBox.Items.Count > 0 ? 0 : -1;
            }
            catch (Exception)
            {
                // Not a workbook: no sheets to list; the import reports the file.
            }
        }
    }
}
