/*
 * Checks the rules that stop an import or a save. A failed import writes an error text into a
 * column of the workbook itself, which Marked reads back, or lists the rejected rows in a viewer
 * form. Every case ends with the tables still at their seed counts of two channels and three
 * terminals, so a failure writes nothing.
 */
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NPOI.OpenXml4Net.OPC;
using NPOI.XSSF.UserModel;
using Xunit;
using static Torvoza.Eip.Tests.FormDriver;

namespace Torvoza.Eip.Tests
{
    /// <summary>The checks and error paths that the form rests on.</summary>
    public class RuleTests
    {
        static readonly string[] PartnerHeader = { "渠道编号", "账户号", "商户号", "商户证书文件名", "商户证书别名", "商户证书密码", "快钱证书文件名", "ssl客户端证书文件名", "ssl客户端证书密码" };
        static readonly string[] Partner = { "C003", "M3", "MER3", "c3.pfx", "c3", "p3", "kq.cer", "ssl3.pfx", "s3" };
        /// <summary>
        /// The message box that each refused sheet raises.
        /// </summary>
        const string Failed = "导入失败,错误信息在最后一列";

        /// <summary>Reads the file through its zip directory at the end, as a spreadsheet program does.</summary>
        static string Marked(string file, int row, int column)
        {
            // PackageAccess.READ together with Revert closes the package without writing it back.
            OPCPackage package = OPCPackage.Open(file, PackageAccess.READ);
            try
            {
                return new XSSFWorkbook(package).GetSheet("Sheet1").GetRow(row)?.GetCell(column)?.StringCellValue;
            }
            finally
            {
                package.Revert();
            }
        }

        static int Count(string table) => Query("SELECT * FROM \"" + table + "\"").Rows.Count;

        [Fact]
        public void ImportMarksEmptyCellsAndRepeatedKeysInTheSheet()
        {
            // Row 2 leaves the 商户号 cell out, so only that row gets an error.
            string empty = Workbook("empty.xlsx", PartnerHeader, Partner, new[] { "C002", "M2", null, "c2.pfx", "c2", "p2", "kq.cer", "ssl2.pfx", "s2" });
            string repeated = Workbook("repeated.xlsx", PartnerHeader, Partner, Partner);
            string terminals = Workbook("terminals.xlsx", new[] { "渠道编号", "机器号", "终端号" }, new[] { "C001", "07", "T7" }, new[] { "C001", "07", "T8" }, new[] { "C002", "07", "T9" });
            using (var ui = new FormDriver())
            {
                Assert.Contains(Failed, ui.Import("渠道账户信息", empty, "Sheet1"));
                // Errors land in column 10 of a channel sheet and in column 4 of a terminal sheet.
                // Row 0 is the header.
                Assert.Null(Marked(empty, 1, 10));
                Assert.Equal("[商户号]不允许为空！", Marked(empty, 2, 10));
                Assert.Contains(Failed, ui.Import("渠道账户信息", repeated, "Sheet1"));
                Assert.Equal("渠道编号重复，请检查！", Marked(repeated, 1, 10));
                // When a key repeats, every row that has it is marked, not only the second.
                Assert.Equal("渠道编号重复，请检查！", Marked(repeated, 2, 10));
                Assert.Contains(Failed, ui.Import("渠道终端信息", terminals, "Sheet1"));
                Assert.Equal("相同渠道机器号重复！", Marked(terminals, 2, 4));
                // Machine 07 repeats only within a channel, so C002's 07 is not marked.
                Assert.Null(Marked(terminals, 3, 4));
                Assert.Equal(2, Count("CustomerKuaiQianPayPartner"));
                Assert.Equal(3, Count("KuaiQianPayTerminalInfo"));
            }
        }

        [Fact]
        public void ImportRefusesAWrongFileSheetOrHeader()
        {
            string text = Path.Combine(Path.GetTempPath(), "partners.txt");
            File.WriteAllText(text, "渠道编号");
            string noMerchant = Workbook("nomerchant.xlsx", PartnerHeader.Where(h => h != "商户号").ToArray());
            using (var ui = new FormDriver())
            {
                // A text file is refused before any sheet is read.
                Assert.Contains("文件格式错误，请检查！", ui.Import("渠道账户信息", text, "Sheet1"));
                // The sheet name is checked before the header: Sheet9 does not exist, though this
                // file's only sheet is Sheet1.
                Assert.Contains("工作表不正确，请检查！", ui.Import("渠道终端信息", noMerchant, "Sheet9"));
                Assert.Contains("缺少导入字段：[商户号]！", ui.Import("渠道账户信息", noMerchant, "Sheet1"));
            }
        }

        [Fact]
        public void ImportListsTheRowsTheServiceRejects()
        {
            string partners = Workbook("c004.xlsx", PartnerHeader, Partner, new[] { "C004", "M4", "MER4", "c4.pfx", "c4", "p4", "kq.cer", "ssl4.pfx", "s4" });
            string terminals = Workbook("c003.xlsx", new[] { "渠道编号", "机器号", "终端号" }, new[] { "C003", "01", "T1" });
            string[] errors = null;
            // Copies the rejected rows from the viewer's only grid, as "code:error", then closes
            // the viewer.
            void Read(Form viewer) { errors = ((DataTable)viewer.Controls.OfType<DevExpress.XtraGrid.GridControl>().Single().DataSource).AsEnumerable()
                .Select(r => r["Customer_ID"] + ":" + r["ErrorData"]).ToArray(); viewer.Close(); }
            using (var ui = new FormDriver())
            {
                ui.Import("渠道账户信息", partners, "Sheet1", Read);
                Assert.Equal(new[] { "C004:渠道编号不存在" }, errors);
                ui.Import("渠道终端信息", terminals, "Sheet1", Read);
                Assert.Equal(new[] { "C003:渠道账户信息不存在" }, errors);
                // C003 in the first sheet was valid, yet nothing was added, so one rejected row
                // keeps the whole sheet out.
                Assert.Equal(2, Count("CustomerKuaiQianPayPartner"));
                Assert.Equal(3, Count("KuaiQianPayTerminalInfo"));
            }
        }

        [Fact]
        public void SaveRefusesMissingFieldsAndRepeatedMachineNumbers()
        {
            using (var ui = new FormDriver())
            {
                ui.Click("编辑(&E)");
                Focus(ui.Partners, 1, "Customer_ID");
                Press(ui.Partners, Keys.Down);
                Type(ui.Partners, 2, "Customer_ID", "C003");
                Commit(ui.Partners);
                // A new channel with no account number is refused only at save.
                Assert.Equal(new[] { "账户号不能为空，请检查！" }, ui.Click("保存(&S)"));
                ui.Click("取消(&C)");
                ui.Click("编辑(&E)");
                Focus(ui.Partners, 0, "Customer_ID");
                Focus(ui.Terminals, 1, "MachineID");
                Press(ui.Terminals, Keys.Down);
                // "01 " passes the editor's duplicate check. Saving still refuses it with one
                // message, keeps the form in edit mode and writes nothing.
                Type(ui.Terminals, 2, "MachineID", "01 ");
                Assert.Empty(Commit(ui.Terminals));
                Assert.Single(ui.Click("保存(&S)"));
                Assert.True(View(ui.Partners).OptionsBehavior.Editable);
                Assert.Equal(2, Count("CustomerKuaiQianPayPartner"));
                Assert.Equal(3, Count("KuaiQianPayTerminalInfo"));
            }
        }

        [Fact]
        public void ATerminalNeedsAChannel()
        {
            using (var ui = new FormDriver("DELETE FROM \"CustomerKuaiQianPayPartner\";"))
            {
                ui.Click("编辑(&E)");
                Press(ui.Terminals, Keys.Down);
                Type(ui.Terminals, 0, "MachineID", "09");
                // With no channel to belong to, a new terminal is refused with a message box.
                Assert.Equal(new[] { "请先设置[渠道账户信息]！" }, Commit(ui.Terminals));
            }
        }
    }
}
