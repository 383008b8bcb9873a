/*
 * Each test drives the terminal manager form the way a user would, through FormDriver. It reseeds
 * the database from schema.sql, adding any extra SQL the test passes, then opens the form. It
 * works the form through toolbar captions, typed cells, keys and answered dialogs, and checks what
 * the grids show and, after a save or import, what the tables hold. The assertions rest on the
 * seed data: channels C001 and C002, with three terminals between them, two for C001 and one for
 * C002. Because every test rewrites the same database, the assembly runs its tests one at a time.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static Torvoza.Eip.Tests.FormDriver;

namespace Torvoza.Eip.Tests
{
    /// <summary>One test for each thing the form does for its user.</summary>
    public class FormTests
    {
        [Fact]
        public void OpenShowsTheUsersChannelsAndTheFocusedChannelsTerminals()
        {
            using (var ui = new FormDriver())
            {
                // The terminal grid shows only the focused channel's terminals, so with C001
                // focused it lists C001's two machines.
                Assert.Equal(new[] { "C001", "C002" }, Shown(ui.Partners, "Customer_ID"));
                Assert.Equal(new[] { "01", "02" }, Shown(ui.Terminals, "MachineID"));
                // Moving the current cell raises FocusedRowChanged, and the terminal grid switches
                // to C002's single terminal.
                Focus(ui.Partners, 1, "Customer_ID");
                Assert.Equal(new[] { "T0003" }, Shown(ui.Terminals, "TerminalCode"));
            }
        }

        [Fact]
        public void EditMakesTheGridsEditableAndAddsABlankChannelToAnEmptyGrid()
        {
            // Emptying the channel table before the form opens leaves both grids without rows.
            using (var ui = new FormDriver("DELETE FROM \"CustomerKuaiQianPayPartner\";"))
            {
                Assert.Empty(Shown(ui.Terminals, "MachineID"));
                Assert.False(View(ui.Partners).OptionsBehavior.Editable);
                // Item matches the caption text exactly, so the access-key marker "(&E)" must be
                // part of the caption.
                ui.Click("编辑(&E)");
                Assert.True(View(ui.Partners).OptionsBehavior.Editable);
                Assert.True(View(ui.Terminals).OptionsBehavior.Editable);
                Assert.False(ui.Item("导入(&I)").Enabled);
                Assert.True(ui.Item("保存(&S)").Enabled);
                // With no channels to edit, entering edit mode adds one blank channel row, so its
                // code shows as "".
                Assert.Equal(new[] { "" }, Shown(ui.Partners, "Customer_ID"));
            }
        }

        [Fact]
        public void ChannelCodeIsCheckedAndPickedFromTheCustomerList()
        {
            using (var ui = new FormDriver())
            {
                ui.Click("编辑(&E)");
                Type(ui.Partners, 1, "Customer_ID", "C009");
                // A code that is not in the customer list gives no dialog, so Commit returns an
                // empty list. The error goes to the row header instead, and the cancelled
                // validation keeps the editor open.
                Assert.Empty(Commit(ui.Partners));
                Assert.True(ui.Partners.IsCurrentCellInEditMode);
                Assert.Equal("该渠道编号不存在", ui.Partners.CurrentRow.ErrorText);
                ui.Partners.EditingControl.Text = "C001";
                Commit(ui.Partners);
                Assert.Equal("渠道编号不能重复！", ui.Partners.CurrentRow.ErrorText);
                // A code made only of spaces counts as empty, not as a new code.
                ui.Partners.EditingControl.Text = " ";
                Commit(ui.Partners);
                Assert.Equal("渠道编号不能为空！", ui.Partners.CurrentRow.ErrorText);
                // Dropping the typed text first lets the F4 picks below start from the stored
                // value.
                ui.Partners.CancelEdit();
                // Fills the picker dialog's only text box and presses its accept button.
                Action<Form> Pick(string code) => dialog =>
                {
                    dialog.Controls.OfType<TextBox>().Single().Text = code;
                    dialog.AcceptButton.PerformClick();
                };
                // F4 travels through ProcessCmdKey to PressButton, which opens the column's button
                // editor. Picking C001, already used by row 0, hits the same duplicate check as
                // typing it.
                Press(ui.Partners, Keys.F4, Pick("C001"));
                Assert.Equal("渠道编号不能重复！", ui.Partners.CurrentRow.ErrorText);
                ui.Partners.CancelEdit();
                var seen = Press(ui.Partners, Keys.F4, Pick("C003"));
                // Run records a caption for a dialog that is not a message box, so the picker
                // shows up as "选择".
                Assert.Equal(new[] { "选择" }, seen);
                Commit(ui.Partners);
                Assert.Equal(new[] { "C001", "C003" }, Shown(ui.Partners, "Customer_ID"));
                Assert.Equal("南城店", View(ui.Partners).GetDataRow(1)["Abbrev"]);
                // Renaming C002 to C003 carries over to its terminal: the grid still shows machine
                // 01, now under C003.
                Assert.Equal(new[] { "01" }, Shown(ui.Terminals, "MachineID"));
                Assert.Equal("C003", View(ui.Terminals).GetDataRow(0)["Customer_ID"]);
            }
        }
    
        [Fact]
        public void NewTerminalTakesTheChannelCodeAndRepeatedMachineNumbersAreRefused()
        {
            using (var ui = new FormDriver())
            {
                ui.Click("编辑(&E)");
                Focus(ui.Terminals, 1, "MachineID");
                // Down on the last terminal row adds a new row. All three codes then read C001, so
                // the new terminal takes the focused channel's code.
                Press(ui.Terminals, Keys.Down);
                Assert.Equal(new[] { "C001", "C001", "C001" }, Shown(ui.Terminals, "Customer_ID"));
                Type(ui.Terminals, 2, "MachineID", "01");
                // Unlike the channel code check, a repeated machine number within one channel is
                // reported in a message box, which Commit returns.
                Assert.Equal(new[] { "渠机器号不能重复！" }, Commit(ui.Terminals));
                Assert.True(ui.Terminals.IsCurrentCellInEditMode);
                ui.Terminals.EditingControl.Text = "03";
                Assert.Empty(Commit(ui.Terminals));
                Assert.Equal(new[] { "01", "02", "03" }, Shown(ui.Terminals, "MachineID"));
            }
        }

        [Fact]
        public void DeletingAChannelAsksAndDeletesItsTerminals()
        {
            using (var ui = new FormDriver())
            {
                ui.Click("编辑(&E)");
                Focus(ui.Partners, 0, "MemberCode");
                // With no answers given, Run cancels the confirmation, so both channels stay.
                Assert.Equal(new[] { "确定要删除当前行吗？" }, Press(ui.Partners, Keys.Control | Keys.Delete));
                Assert.Equal(new[] { "C001", "C002" }, Shown(ui.Partners, "Customer_ID"));
                Press(ui.Partners, Keys.Control | Keys.Delete, Yes);
                Assert.Equal(new[] { "C002" }, Shown(ui.Partners, "Customer_ID"));
                // After the deletion C002 is focused, and its one terminal is shown.
                Assert.Equal(new[] { "01" }, Shown(ui.Terminals, "MachineID"));
                ui.Click("保存(&S)");
                Assert.Equal(1, Query("SELECT * FROM \"CustomerKuaiQianPayPartner\"").Rows.Count);
                // The saved tables hold only C002, so the deleted channel's terminals were removed
                // as well.
                Assert.Equal(new object[] { "C002" }, Query("SELECT DISTINCT \"Customer_ID\" FROM \"KuaiQianPayTerminalInfo\"").AsEnumerable().Select(r => r[0]));
            }
        }

        [Fact]
        public void SaveWritesTheChangesLogsAndReturnsToView()
        {
            using (var ui = new FormDriver())
            {
                ui.Click("编辑(&E)");
                // "c003 " is saved as C003 (see below), so the code is trimmed and upper-cased.
                Type(ui.Partners, 1, "Customer_ID", "c003 ");
                Commit(ui.Partners);
                Focus(ui.Terminals, 0, "MachineID");
                Press(ui.Terminals, Keys.Down);
                Type(ui.Terminals, 1, "MachineID", "05");
                Type(ui.Terminals, 1, "TerminalCode", "T0005");
                Commit(ui.Terminals);
                // A channel cell still being typed in when 保存 is clicked is saved too.
                Type(ui.Partners, 1, "MemberCode", "M3003");
                Assert.Empty(ui.Click("保存(&S)"));
                // The trace reads C001, then C003:M3003: C002 was renamed, and the member code
                // typed but never committed was saved with it.
                Assert.Equal("C001,C003:M3003", string.Join(",", Query("SELECT \"Customer_ID\", \"MemberCode\" FROM \"CustomerKuaiQianPayPartner\" ORDER BY 1")
                    .AsEnumerable().Select(r => r[0].Equals("C003") ? r[0] + ":" + r[1] : r[0])));
                // C002's terminal 01 moved to C003, and the new machine 05 was added beside it.
                Assert.Equal("C001/01,C001/02,C003/01,C003/05", string.Join(",", Query("SELECT \"Customer_ID\" || '/' || \"MachineID\" FROM \"KuaiQianPayTerminalInfo\" ORDER BY 1")
                    .AsEnumerable().Select(r => r[0])));
                // U001 must be the UserID in the test configuration, which FormDriver copies into
                // GlobalObject.UserID.
                Assert.Equal("保存", Query("SELECT \"Operation\" FROM \"OperateLog\" WHERE \"UserNo\" = 'U001'").Rows[0][0]);
                Assert.False(View(ui.Partners).OptionsBehavior.Editable);
                Assert.True(ui.Item("编辑(&E)").Enabled);
            }
        }

        [Fact]
        public void CancelRollsBothTablesBack()
        {
            using (var ui = new FormDriver())
            {
                ui.Click("编辑(&E)");
                Type(ui.Partners, 0, "Customer_ID", "C003");
                Commit(ui.Partners);
                Focus(ui.Partners, 1, "MemberCode");
                Press(ui.Partners, Keys.Control | Keys.Delete, Yes);
                ui.Click("取消(&C)");
                Assert.Equal(new[] { "C001", "C002" }, Shown(ui.Partners, "Customer_ID"));
                // The whole terminal table is checked, not the shown rows, because the grid shows
                // only the focused channel's terminals.
                Assert.Equal(new[] { "C001", "C001", "C002" }, ui.Terminals.DataSource is DataTable t ? t.AsEnumerable().Select(r => r["Customer_ID"].ToString()).ToArray() : null);
                Assert.False(View(ui.Partners).OptionsBehavior.Editable);
            }
        }

        [Fact]
        public void ImportChannelAccountsSavesLogsAndReloads()
        {
            // The sheet adds the new channel C003 and changes C002's account number to M2-new.
            string file = Workbook("partners.xlsx",
                new[] { "渠道编号", "平台账户号", "账户号", "商户号", "商户证书文件名", "商户证书别名", "商户证书密码", "快钱证书文件名", "ssl客户端证书文件名", "ssl客户端证书密码" },
                new[] { "C003", "V3", "M3", "MER3", "c3.pfx", "c3", "p3", "kq.cer", "ssl3.pfx", "s3" },
                new[] { "C002", "V2", "M2-new", "MER2", "c2.pfx", "c2", "p2", "kq.cer", "ssl2.pfx", "s2" });
            using (var ui = new FormDriver())
            {
                // The only dialog is the import dialog itself, which Import's first answer fills,
                // so no error message appeared.
                Assert.Equal(new[] { "银联支付信息配置" }, ui.Import("渠道账户信息", file, "Sheet1"));
                Assert.Equal(new[] { "C001", "C002", "C003" }, Shown(ui.Partners, "Customer_ID"));
                Assert.Equal("M2-new", View(ui.Partners).GetDataRow(1)["MemberCode"]);
                // The imported C003 gets its abbreviation from the customer list, not from the
                // sheet.
                Assert.Equal("南城店", View(ui.Partners).GetDataRow(2)["Abbrev"]);
                Assert.Equal("导入", Query("SELECT \"Operation\" FROM \"OperateLog\"").Rows[0][0]);
            }
        }

        [Fact]
        public void ImportTerminalsSavesLogsAndReloads()
        {
            // One row adds C002's machine 02, and the other changes the terminal code of C001's
            // machine 01. The table therefore grows from three rows to four.
            string file = Workbook("terminals.xlsx", new[] { "渠道编号", "机器号", "终端号" }, new[] { "C002", "02", "T0009" }, new[] { "C001", "01", "T0100" });
            using (var ui = new FormDriver())
            {
                ui.Import("渠道终端信息", file, "Sheet1");
                Assert.Equal(new[] { "T0100", "T0002" }, Shown(ui.Terminals, "TerminalCode"));
                Assert.Equal(4, Query("SELECT * FROM \"KuaiQianPayTerminalInfo\"").Rows.Count);
                Assert.Equal("导入快钱道终端信息", Query("SELECT \"Operation\" FROM \"OperateLog\"").Rows[0][0]);
            }
        }
    }
}
