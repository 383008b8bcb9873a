using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using ICSharpCode.SharpZipLib.Zip;
using Npgsql;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Torvoza.Core;
using Torvoza.Eip;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Torvoza.Eip.Tests
{
    /// <summary>Opens the form on the data of db/schema.sql and drives it as a user does: toolbar, cells, keys, dialogs.</summary>
    sealed class FormDriver : IDisposable
    {
        public readonly KuaiQianPayTerminalManagerForm Form;
        public readonly GridControl Partners;
        public readonly GridControl Terminals;

        /// <param name="sql">Run on the seed data before the form opens.</param>
        public FormDriver(string sql = "")
        {
            Execute(File.ReadAllText("schema.sql") + sql);
            GlobalObject.UserID = ConfigurationManager.AppSettings["UserID"];
            Form = new KuaiQianPayTerminalManagerForm();
            Form.Show();
            Application.DoEvents();
            Partners = (GridControl)Form.Controls.Find("dgPartner", true)[0];
            Terminals = (GridControl)Form.Controls.Find("dgTerminal", true)[0];
        }

        public static GridView View(GridControl grid) => (GridView)grid.MainView;

        /// <summary>The values of one field in the rows that the grid shows.</summary>
        public static string[] Shown(GridControl grid, string field) =>
            grid.Rows.Cast<DataGridViewRow>().Select(row => row.Cells[View(grid).Columns[field].Index].Value.ToString()).ToArray();

        /// <summary>Clicks the toolbar or drop-down item with this caption; returns the texts of the dialogs it opened.</summary>
        public List<string> Click(string caption, params Action<Form>[] answers) => Run(() => Item(caption).PerformClick(), answers);

        public ToolStripItem Item(string caption) =>
            Form.Controls.OfType<ToolStrip>().SelectMany(bar => bar.Items.OfType<ToolStripMenuItem>())
                .SelectMany(item => new[] { item }.Concat(item.DropDownItems.OfType<ToolStripMenuItem>())).First(item => item.Text == caption);

        /// <summary>Focuses the cell and types into its editor; Commit or another cell posts it.</summary>
        public static void Type(GridControl grid, int row, string field, string text)
        {
            Focus(grid, row, field);
            grid.BeginEdit(true);
            grid.EditingControl.Text = text;
        }

        public static void Focus(GridControl grid, int row, string field) => grid.CurrentCell = grid[View(grid).Columns[field].Index, row];

        public static List<string> Commit(GridControl grid, params Action<Form>[] answers) => Run(() => grid.EndEdit(), answers);

        public static List<string> Press(GridControl grid, Keys keys, params Action<Form>[] answers) =>
            Run(() => typeof(GridControl).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { new Message(), keys }), answers);

        /// <summary>
        /// Runs the action, answering the dialogs it opens in turn; a dialog beyond the answers is
        /// cancelled. Returns each dialog's message (message boxes) or caption.
        /// </summary>
        public static List<string> Run(Action action, params Action<Form>[] answers)
        {
            var seen = new List<string>();
            var answered = new HashSet<Form>();
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible && !answered.Contains(f));
                if (dialog == null)
                    return;
                answered.Add(dialog);
                seen.Add(dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(dialog) as string ?? dialog.Text);
                if (seen.Count <= answers.Length)
                    answers[seen.Count - 1](dialog);
                else
                    dialog.DialogResult = DialogResult.Cancel;
            };
            timer.Start();
            try
            {
                action();
                Application.DoEvents();
            }
            catch (Win32Exception)
            {
                // Process.Start cannot open a workbook on this machine (see README).
            }
            finally
            {
                timer.Dispose();
            }
            return seen;
        }

        /// <summary>Imports the sheet through the Import drop-down item with this caption.</summary>
        public List<string> Import(string caption, string file, string sheet, params Action<Form>[] answers) =>
            Click(caption, new Action<Form>[] { dialog =>
            {
                dialog.Controls.OfType<TextBox>().Single().Text = file;
                dialog.Controls.OfType<ComboBox>().Single().Text = sheet;
                dialog.Controls.OfType<Button>().Single(b => b.Text == "确定").PerformClick();
            } }.Concat(answers).ToArray());

        /// <summary>
        /// Writes an .xlsx file with one sheet "Sheet1" of these rows (null: no cell), uncompressed as some
        /// programs save it, so it is longer than the workbook the form writes back into it.
        /// </summary>
        public static string Workbook(string name, params string[][] rows)
        {
            var workbook = new XSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("Sheet1");
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < rows[r].Length; c++)
                    if (rows[r][c] != null)
                        (sheet.GetRow(r) ?? sheet.CreateRow(r)).CreateCell(c).SetCellValue(rows[r][c]);
            string path = Path.Combine(Path.GetTempPath(), name);
            var written = new MemoryStream();
            workbook.Write(written);
            using (var packed = new ZipInputStream(new MemoryStream(written.ToArray())))
            using (var stored = new ZipOutputStream(File.Create(path)))
            {
                stored.SetLevel(0);
                for (ZipEntry entry; (entry = packed.GetNextEntry()) != null;)
                {
                    stored.PutNextEntry(new ZipEntry(entry.Name));
                    packed.CopyTo(stored);
                }
            }
            return path;
        }

        /// <summary>Answers a message box with Yes or OK.</summary>
        public static void Yes(Form dialog) => dialog.DialogResult = DialogResult.Yes;

        public static DataTable Query(string sql)
        {
            var table = new DataTable();
            using (var adapter = new NpgsqlDataAdapter(sql, ConfigurationManager.ConnectionStrings["Eip"].ConnectionString))
                adapter.Fill(table);
            return table;
        }

        static void Execute(string sql)
        {
            using (var connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["Eip"].ConnectionString))
            {
                connection.Open();
                new NpgsqlCommand(sql, connection).ExecuteNonQuery();
            }
        }

        public void Dispose() => Form.Dispose();
    }
}
