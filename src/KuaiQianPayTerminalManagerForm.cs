/*
 * Edits two related tables held in one data set: channel account rows in the left grid and, in the
 * right grid, the terminal rows of whichever channel is focused, matched by Customer_ID. Load
 * builds the toolbar, fills _DsMain through ShowData, sets captions and the channel picker, and
 * applies the current edit status. Edit makes both grids editable. Save posts the editors, runs
 * CheckBeforeSave, sends all of _DsMain to the server save and accepts its changes, while Cancel
 * rejects pending changes on both tables. Two import commands read an Excel sheet with NPOI and
 * either write row errors back into the file or save the rows and reload.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;

using DevExpress.XtraEditors;
using DevExpress.XtraBars;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Base;
using NPOI.SS.UserModel;
using Torvoza.Eip.BillExchange;
using Torvoza.Controls;
using Torvoza.Fgs.Agent;
using Torvoza.Core;
using Torvoza.Common;

namespace Torvoza.Eip
{
    public partial class KuaiQianPayTerminalManagerForm : FormBill
    {

        #region 成员变量

        /// <summary>
        /// Holds both the channel table (MAINTABLE) and the terminal table (TerminalInfoTable).
        /// ShowData replaces it outright and rebinds both grids; every edit, cascade delete, rename
        /// and save in this form goes through it.
        /// </summary>
        DataSet _DsMain = null;
        /// <summary>
        /// Customer list for the current user, fetched once during Load. It feeds the channel
        /// picker and the existence check in GvPartner_ValidatingEditor, which reads it without a
        /// null check and so relies on Load having run.
        /// </summary>
        DataTable dtCustomer;
        /// <summary>
        /// Created in ToolbarSetting and read by SetControlStatus, so ToolbarSetting must run
        /// first; Load calls them in that order.
        /// </summary>
        ToolbarManager _BarManager = null;

        /// <summary>
        /// Maps channel-table column names to captions. The account import uses it in reverse to
        /// rename sheet headers to column names, e.g. 商户号 becomes MerchantId, and its key and value
        /// order sets the column order of the import error grid.
        /// </summary>
        private readonly Dictionary<string, string> captionsPartner = new Dictionary<string, string>() {
            {"Customer_ID","渠道编号"},
            {"Abbrev","渠道简称"},
            {"VendorMemberCode","平台账户号"},
            {"MemberCode","账户号"},
            {"MerchantId","商户号"},
            { "Customer_CertificateFileName", "商户证书文件名"},
            { "Customer_CertificateAlias", "商户证书别名"},
            { "Customer_CertificatePwd", "商户证书密码"},
            { "KuaiQian_CertificateFileName", "快钱证书文件名"},
            { "SSL_CertificateFileName", "ssl客户端证书文件名"},
            { "SSL_CertificateFileAlias", "ssl客户端证书密码"},
        };
        /// <summary>
        /// Same role for the terminal table. It has no entry for the channel code, so the terminal
        /// import renames the 渠道编号 header on its own.
        /// </summary>
        private readonly Dictionary<string, string> captionsTerminal = new Dictionary<string, string>() {
            {"MachineID","机器号"},
            {"TerminalCode","终端号"},
        };
        /// <summary>
        /// Also used as the table name of the import DataTable, so imported account rows carry the
        /// same name as the table in _DsMain.
        /// </summary>
        const string MAINTABLE = "CustomerKuaiQianPayPartner";
        const string TerminalInfoTable = "KuaiQianPayTerminalInfo";
        /// <summary>
        /// Key passed to LanguageManager when captions are looked up for both grids.
        /// </summary>
        const string ModuleID = "KuaiQianPayTerminalManager";
        #endregion


        #region 构造函数

        public KuaiQianPayTerminalManagerForm()
        {
            // Must come first: the lines below set options on grids that InitializeComponent
            // creates.
            InitializeComponent();

            // The constructor only wires events and view options; data loading, captions and edit
            // status are left to the Load handler.
            this.Load += KuaiQianPayTerminalManagerForm_Load;
            this.StatusBarVisible = false;
            this.gvTerminal.OptionsView.ShowFooter = false;
            // The terminal grid is filtered in code through ActiveFilterString, and with the
            // filter panel set to Never that filter is never shown as an editable bar.
            this.gvTerminal.OptionsView.ShowFilterPanelMode = ShowFilterPanelMode.Never;
            this.gvTerminal.OptionsView.ShowAutoFilterRow = false;
            this.gvPartner.OptionsView.ShowFooter = false;
            // Re-filters the terminal grid to the newly focused channel.
            this.gvPartner.FocusedRowChanged += GvPartner_FocusedRowChanged;
            // Cascades a channel delete to that channel's terminal rows.
            this.gvPartner.BeforeDeleteRow += GvPartner_BeforeDeleteRow;
        }

        /// <summary>
        /// Marks as deleted every live terminal row whose Customer_ID matches the channel being
        /// deleted, so the channel and its terminals leave _DsMain together. It returns true in
        /// every case.
        /// </summary>
        private bool GvPartner_BeforeDeleteRow(int rowHandle)
        {
            DataRow dr = gvPartner.GetDataRow(rowHandle);
            // A new channel row with no code yet is skipped; this also stops it from matching
            // terminal rows whose Customer_ID is blank.
            if (!string.IsNullOrWhiteSpace(dr["Customer_ID"].ToString()))
            {
                // Both sides are trimmed only at the end, so "C01  " matches "C01". The ToList
                // snapshot is needed because Delete on an Added row removes it from the table,
                // which would change the collection while it is being enumerated.
                _DsMain.Tables[TerminalInfoTable].AsEnumerable().Where(a => a.RowState != DataRowState.Deleted && a["Customer_ID"].ToString().TrimEnd().Equals(dr["Customer_ID"].ToString().TrimEnd())).ToList().ForEach(a => a.Delete());
            }
            return true;
        }

        private void GvPartner_FocusedRowChanged(object sender, DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventArgs e)
        {
            // Returns early while no terminal table is bound yet, e.g. if focus moves before
            // ShowData has run.
            if (gvTerminal.DataSource == null)
                return;
            // "1=2" is never true, so when no data row is focused (handle below zero) the terminal
            // grid shows no rows.
            string strTerminalFillter = "1=2";
            if (gvPartner.FocusedRowHandle > -1)
            {
                DataRow dr = gvPartner.GetFocusedDataRow();
                string customerID = dr["Customer_ID"].ToString();
                // The code is used untrimmed, so a focused code "C01" gives the filter
                // "Customer_ID = 'C01'" and only exact matches show.
                strTerminalFillter = "Customer_ID = '" + customerID + "'";
            }
            SetgvTerminalRowFilter(strTerminalFillter);
        }

        /// <summary>
        /// The only place that sets the terminal filter; GvPartner_ValidatingEditor also calls it
        /// after a channel code changes, because focus stays on the same row and FocusedRowChanged
        /// does not fire.
        /// </summary>
        private void SetgvTerminalRowFilter(string strTerminalFillter)
        {
            this.gvTerminal.ActiveFilterString = strTerminalFillter;
        }

        #endregion


        #region 画面事件方法
        private void KuaiQianPayTerminalManagerForm_Load(object sender, EventArgs e)
        {
            // Order matters: ToolbarSetting creates _BarManager, which SetControlStatus below
            // needs, and ShowData binds the tables so grid columns exist before captions and the
            // Customer_ID editor are applied.
            ToolbarSetting();
            ShowData();
            LanguageManager.GridViewSetCaption(gvTerminal, ModuleID, captionsTerminal, true);
            LanguageManager.GridViewSetCaption(gvPartner, ModuleID, captionsPartner, true);
            // The button editor on Customer_ID opens the customer picker (RibeCust_ButtonClick); a
            // code typed by hand is still checked in GvPartner_ValidatingEditor.
            RepositoryItemButtonEdit ribeCust = new RepositoryItemButtonEdit();
            ribeCust.ButtonClick += RibeCust_ButtonClick;
            gvPartner.Columns["Customer_ID"].ColumnEdit = ribeCust;
            gvPartner.BestFitColumns();

            if (dtCustomer == null)
            {
                dtCustomer = BusinessCommon.GetCustomerList(GlobalObject.UserID, true);
            }
            // Applies whatever status the FormBill base holds at load time to both grids and the
            // toolbar.
            SetControlStatus(CurrentEditStatus);
            gvTerminal.BestFitColumns();
            gvTerminal.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            // Whatever status was just applied, the terminal grid and each of its columns end up
            // non-editable here; the Edit button's call to SetControlStatus(true) turns them back
            // on.
            gvTerminal.OptionsBehavior.Editable = false;
            gvTerminal.GridViewBestFitColumns();
            // Customer_ID and MachineID get 15 extra pixels, then any column under 80 is raised to
            // 80: a best-fit width of 60 becomes 75 and then 80, while 100 becomes 115.
            int minWidth = 80;
            foreach (GridColumn col in gvTerminal.Columns)
            {
                col.OptionsColumn.AllowEdit = false;
                if (new[] { "Customer_ID", "MachineID" }.Contains(col.FieldName))
                {
                    col.Width = col.Width + 15;
                }
                if(col.Width<minWidth)
                {
                    col.Width = minWidth;
                }
            }
        }

        private void ToolbarSetting()
        {
            // Binds the toolbar manager to the base form's navigation bar, image list and status
            // bar.
            this._BarManager = new ToolbarManager(barNavigation, imageList1, barStatus);
            this._BarManager.InitToolbar(
                new ToolbarItems[]{ 
                ToolbarItems.New, ToolbarItems.Save, ToolbarItems.Cancel, ToolbarItems.Import, ToolbarItems.Export
            },
              new ToolbarItems[] { 
                ToolbarItems.Export,ToolbarItems.Printer,ToolbarItems.Save
                });

            // The New item is recaptioned 编辑 (edit) and its handler switches to edit mode rather
            // than adding a record.
            this._BarManager.GetBarItem(ToolbarItems.New).Caption = "编辑(&E)";
            this._BarManager.GetBarItem(ToolbarItems.New).ItemClick += ToolbarNew_Click;
            this._BarManager.GetBarItem(ToolbarItems.Save).ItemClick += ToolbarSave_Click;
            this._BarManager.GetBarItem(ToolbarItems.Cancel).ItemClick += ToolbarCancel_Click;

            BarButtonItem barBtnCustMain = new BarButtonItem();
            barBtnCustMain.Caption = "渠道账户信息";
            barBtnCustMain.ItemClick += new ItemClickEventHandler(ToolbarImportMain_Click);

            BarButtonItem barBtnTerminal = new BarButtonItem();
            barBtnTerminal.Caption = "渠道终端信息";
            barBtnTerminal.ItemClick += new ItemClickEventHandler(ToolbarImportTerminal_Click);

            // The casts expect the Import item to be a BarButtonItem whose DropDownControl is a
            // PopupMenu. Its existing entries are cleared and replaced by the two import commands.
            PopupMenu popupMenu = (PopupMenu)((BarButtonItem)(this._BarManager.GetBarItem(ToolbarItems.Import))).DropDownControl;
            popupMenu.ItemLinks.Clear();
            popupMenu.AddItem(barBtnCustMain);
            popupMenu.AddItem(barBtnTerminal);
        }

        private void ToolbarNew_Click(object sender, ItemClickEventArgs e)
        {
            // Enters edit mode for both grids; when there are no channel rows at all it also
            // starts a new one, and GvPartner_InitNewRow then puts focus on Customer_ID.
            CurrentEditStatus = EditStatus.Edit;
            SetControlStatus(CurrentEditStatus);
            if (gvPartner.RowCount == 0)
            {
                gvPartner.AddNewRow();
            }
        }

        private void ToolbarSave_Click(object sender, ItemClickEventArgs e)
        {
            // The channel and terminal editors are validated and posted first, so the value being
            // typed reaches the DataTable before the checks and the save.
            if (gvPartner.ValidateEditor() && gvTerminal.ValidateEditor())
            {
                gvPartner.PostEditor();
                gvPartner.UpdateCurrentRow();
                gvTerminal.PostEditor();
                gvTerminal.UpdateCurrentRow();
                // Only terminal column errors block the save here; the channel rules are enforced
                // by CheckBeforeSave.
                if (!gvTerminal.HasColumnErrors)
                {
                    // CheckBeforeSave may already have deleted blank rows before it returns false;
                    // those deletions remain in _DsMain until a later save or Cancel.
                    if(!CheckBeforeSave())
                    {
                        return;
                    }
                    // The whole data set, with pending inserts, updates and deletes in both
                    // tables, goes to the server save. AcceptChanges then marks every row
                    // Unchanged, so a second Save does not send the same changes again.
                    KuaiQianPayTerminalManager.Save(_DsMain);
                    _DsMain.AcceptChanges();
                    CurrentEditStatus = EditStatus.View;
                    SetControlStatus(CurrentEditStatus);
                    // Writes an operation log entry for the save.
                    BusinessCommon.RecordOperateLogData((short)EditStatus.View, "Torvoza.Eip.KuaiQianPayTerminalManager.dll", "快钱支付信息配置", "保存", "", "");
                }
            }
        }

        private void ToolbarCancel_Click(object sender, ItemClickEventArgs e)
        {
            // Returns to view mode before the data is rolled back, so the grids are read-only
            // again.
            CurrentEditStatus = EditStatus.View;
            SetControlStatus(CurrentEditStatus);
            gvTerminal.ClearColumnErrors();
            // RejectChanges on both tables restores edited rows, drops added rows and restores
            // deleted ones, including terminal rows removed by GvPartner_BeforeDeleteRow and codes
            // rewritten by GvPartner_ValidatingEditor.
            _DsMain.Tables[MAINTABLE].RejectChanges();
            _DsMain.Tables[TerminalInfoTable].RejectChanges();
        }
        #endregion

        /// <summary>
        /// Account import: pick file and sheet, check headers, check each row for blanks, check for
        /// repeated channel codes, and on any error write messages into the sheet and open it.
        /// Otherwise headers are renamed to column names, the server check runs, and the rows are
        /// saved directly and reloaded through ShowData, which replaces _DsMain. The Import menu is
        /// enabled only in view mode.
        /// </summary>
        private void ToolbarImportMain_Click(object sender, ItemClickEventArgs e)
        {
            // The finally block closes whichever waiting form frmwaiting refers to when the method
            // exits, including on the early returns below.
            FormWaiting frmwaiting = new FormWaiting();
            string strCustomerName = "渠道编号";
            var colraw = new List<string> {
                    "账户号","商户号" ,"商户证书文件名","商户证书别名","商户证书密码","快钱证书文件名", "ssl客户端证书文件名","ssl客户端证书密码"
            };
            // The channel code is placed first, so the required captions are 渠道编号 followed by the
            // eight account fields; 渠道简称 and 平台账户号 are not among them.
            colraw.Insert(0, strCustomerName);
            try
            {
                BillBatchImportForm frmItem = new BillBatchImportForm(this.Text, "快钱渠道账户信息导入", true);
                List<ImportField> iFields = new List<ImportField>();
                for (int i = 0; i < colraw.Count; i++)
                {
                    // Each required field is marked as not allowed to be empty and selected, with
                    // its list position as its order.
                    iFields.Add(new ImportField { FieldName = colraw[i], Remark = "", OrderIndex = i, AllowEmpty = false, Select = true });
                }
                frmItem.ImportFields = iFields;
                string strFileName;
                string sheetName;
                if (frmItem.ShowDialog() == DialogResult.OK)
                {
                    strFileName = frmItem.FileName;
                    sheetName = frmItem.SheetName;
                    // Lets pending UI messages run after the dialog closes, before the waiting
                    // form is shown.
                    Application.DoEvents();
                    frmwaiting = new FormWaiting();
                    frmwaiting.Show();
                }
                else
                {
                    return;
                }

                DataTable dt = new DataTable();
                dt.TableName = MAINTABLE;
                string rowFlagColName = Guid.NewGuid().ToString("N");
                IWorkbook workBook = null;
                ISheet sheet = null;
                int totalError = 0;
                // The file is opened read-write; if errors are found it is written again after
                // this stream is disposed.
                using (FileStream stream = new FileStream(strFileName, FileMode.Open, FileAccess.ReadWrite))
                {
                    FileInfo fi = new FileInfo(frmItem.FileName);
                    // Only .xls and .xlsx extensions pass; any other file shows a format message
                    // and the import ends.
                    if (fi.Extension.Equals(".xls", StringComparison.InvariantCultureIgnoreCase)
                        || fi.Extension.Equals(".xlsx", StringComparison.InvariantCultureIgnoreCase))
                    {
                        workBook = WorkbookFactory.Create(stream);
                    }
                    else
                    {
                        BusinessCommon.ShowMessage(LanguageManager.GetLanguage("S02641", "", "文件格式错误，请检查！"));
                        return;
                    }
                    // The sheet chosen in the dialog is looked up by name; if it is not found, a
                    // message is shown and the import ends.
                    sheet = workBook.GetSheet(sheetName);
                    if (sheet == null)
                    {
                        BusinessCommon.ShowMessage(LanguageManager.GetLanguage("S02109", "", "工作表不正确，请检查！"));
                        return;
                    }
                    // LastRowNum is the zero-based index of the last row, so the progress length
                    // follows the sheet's row span.
                    frmwaiting.ProgressBarLength = sheet.LastRowNum - 1;
                    var effectiveCols = new Dictionary<string, int>();
                    effectiveCols.Clear();

                    // The first row is the header. Each non-blank header becomes a DataTable
                    // column named by its trimmed text, and effectiveCols maps that name to its
                    // cell index; a repeated header name makes Columns.Add throw.
                    var headRow = sheet.GetRow(sheet.FirstRowNum);
                    // NPOI's LastCellNum is one past the last cell, so adding one leaves a blank
                    // column before the messages: headers in A to I (LastCellNum 9) put errors in
                    // column K (index 10).
                    var lastFlagCol = headRow.LastCellNum + 1;
                    for (var i=0;i < headRow.LastCellNum;i++)
                    {
                        var colName = headRow.GetCell(i).ConvertToString().Trim();
                        if (!string.IsNullOrWhiteSpace(colName))
                        {
                            effectiveCols[colName] = i;
                            dt.Columns.Add(colName);
                        }
                    }
                    // A dashless GUID names the extra column that stores each row's sheet index,
                    // so it cannot clash with a header. It is used to find sheet rows when marking
                    // duplicates and is shown as 行号 in the server error grid.
                    dt.Columns.Add(rowFlagColName);


                    // Every required caption must be present; the first missing one is reported
                    // and the import stops. Extra headers are kept and also checked for blanks.
                    foreach (var s in colraw)
                    {
                        if (!effectiveCols.ContainsKey(s))
                        {
                            BusinessCommon.ShowMessage("缺少导入字段：[" + s + "]！");
                            return;
                        }
                    }

                    // Data runs from the row after the header to LastRowNum inclusive; rows
                    // missing from the sheet are skipped but still advance the progress bar.
                    for (int i = sheet.FirstRowNum + 1; i <= sheet.LastRowNum; i++)
                    {
                        var tempRow = sheet.GetRow(i);
                        if (tempRow == null)
                        {
                            frmwaiting.SetProgressValue();
                            continue;
                        }
                        DataRow dr = dt.NewRow();
                        // Checks every header column, not only the required ones. The first blank
                        // cell writes "[caption] must not be empty" into the error column, adds
                        // one error and leaves the rest of that row unread; the partly filled row
                        // is still added.
                        foreach(var item in effectiveCols)
                        {
                            var cellValue = tempRow.GetCell(item.Value).ConvertToString();
                            if (string.IsNullOrWhiteSpace(cellValue))
                            {
                                (tempRow.GetCell(lastFlagCol) ?? tempRow.CreateCell(lastFlagCol)).SetCellValue("[" + item.Key + "]不允许为空！");
                                totalError += 1;
                                break;
                            }
                            else
                            {
                                // 其余匹配字段，真实数据
                                dr[item.Key] = cellValue;
                            }
                        }
                        // Stores the zero-based sheet row index so the row can be found again in
                        // the workbook.
                        dr[rowFlagColName] = i;
                        dt.Rows.Add(dr);
                        frmwaiting.SetProgressValue();
                    }
                    // The duplicate check runs only when no cell was blank. Codes are grouped
                    // after trimming the end, and every row of a repeated group is marked: codes
                    // C01, C02, C01 on sheet rows 2, 3 and 4 mark rows 2 and 4, yet the error
                    // total rises by only one however many groups repeat.
                    if (totalError <= 0)
                    {
                        var groupTemp = dt.AsEnumerable().GroupBy(a => a[strCustomerName].ToString().TrimEnd());
                        var dupTemp = groupTemp.Where(a => a.Count() > 1);
                        if (dupTemp.Count() > 0)
                        {
                            foreach(var group in dupTemp)
                            {
                                foreach(DataRow temp in group)
                                {
                                    var index = temp[rowFlagColName].ConvertToInt();
                                    var row = sheet.GetRow(index);
                                    (row.GetCell(lastFlagCol) ?? row.CreateCell(lastFlagCol)).SetCellValue("渠道编号重复，请检查！");
                                }
                            }
                            totalError += 1;
                        }
                        // Closed here so the file is free before it may be reopened; on the other
                        // paths the using block disposes it.
                        stream.Close();
                    }
                }
                // On any error the in-memory workbook, messages included, overwrites the chosen
                // file, which is then opened with the default program for its type, and the import
                // ends.
                if (totalError > 0)
                {
                    using (FileStream stream = File.Open(strFileName, FileMode.Create, FileAccess.ReadWrite))
                    {
                        workBook.Write(stream);
                        stream.Close();
                    }
                    BusinessCommon.ShowMessage("导入失败,错误信息在最后一列", "提示");
                    if (File.Exists(strFileName))
                    {
                        System.Diagnostics.Process.Start(strFileName);
                    }
                    return;
                }
                // Headers matching a caption are renamed to column names, e.g. 商户证书别名 becomes
                // Customer_CertificateAlias; other headers and the GUID column keep their names.
                foreach (KeyValuePair<string, string> kvp in captionsPartner)
                {
                    if (dt.Columns.Contains(kvp.Value))
                    {
                        dt.Columns[kvp.Value].ColumnName = kvp.Key;
                    }
                }
                // The server check returns a data set whose first table holds the rejected rows;
                // any row there stops the import, and they are shown with the sheet row index and
                // the ErrorData text.
                DataSet dsInput = KuaiQianPayTerminalManager.CheckImportData(dt.GetDataTableDataSet());
                if (dsInput.Tables[0].Rows.Count > 0)
                {
                    totalError++;
                    GridViewerForm frmGridviewerForm = new GridViewerForm(dsInput.Tables[0])
                    {
                        IsVisibleOfExport = false,
                        Size = new Size(800, 500),
                        FieldListStrings = string.Join(",", captionsPartner.Keys.ToArray()) + "," + rowFlagColName + ",ErrorData",
                        FieldCaptionListStrings = string.Join(",", captionsPartner.Values.ToArray()) + ",行号,错误信息"
                    };
                    frmGridviewerForm.ShowDialog();
                    return;
                }
                // Every earlier error path returns, so totalError is zero here and this branch
                // runs whenever control reaches it.
                if (!(totalError > 0))
                {
                    // Saves the imported table on its own, not through _DsMain; ShowData then
                    // reloads both tables and replaces _DsMain.
                    KuaiQianPayTerminalManager.Save(dt.GetDataTableDataSet());
                    BusinessCommon.RecordOperateLogData((Int16)EditStatus.View,"Torvoza.Eip.KuaiQianPayTerminalManager.dll", "快钱支付信息配置", "导入", "", "");
                    ShowData();
                }
            }
            finally
            {
                frmwaiting?.Close();
            }
        }

        /// <summary>
        /// Terminal import follows the same steps as the account import, with required captions
        /// 渠道编号, 机器号 and 终端号. It differs in the duplicate key (channel code plus machine number)
        /// and in renaming the channel header separately.
        /// </summary>
        private void ToolbarImportTerminal_Click(object sender, ItemClickEventArgs e)
        {
            FormWaiting frmwaiting = new FormWaiting();
            string strCustomerName = "渠道编号";
            var colraw = new List<string> {
                    "机器号","终端号"
            };
            // The channel code is placed first, so the required captions are 渠道编号, 机器号 and 终端号 in
            // that order.
            colraw.Insert(0, strCustomerName);
            try
            {
                BillBatchImportForm frmItem = new BillBatchImportForm(this.Text, "快钱道终端信息导入", true);
                List<ImportField> iFields = new List<ImportField>();
                for (int i = 0; i < colraw.Count; i++)
                {
                    iFields.Add(new ImportField { FieldName = colraw[i], Remark = "", OrderIndex = i, AllowEmpty = false, Select = true });
                }
                frmItem.ImportFields = iFields;
                string strFileName;
                string sheetName;
                if (frmItem.ShowDialog() == DialogResult.OK)
                {
                    strFileName = frmItem.FileName;
                    sheetName = frmItem.SheetName;
                    Application.DoEvents();
                    frmwaiting = new FormWaiting();
                    frmwaiting.Show();
                }
                else
                {
                    return;
                }

                DataTable dt = new DataTable();
                dt.TableName = TerminalInfoTable;
                string rowFlagColName = Guid.NewGuid().ToString("N");
                IWorkbook workBook = null;
                ISheet sheet = null;
                int totalError = 0;
                using (FileStream stream = new FileStream(strFileName, FileMode.Open, FileAccess.ReadWrite))
                {
                    FileInfo fi = new FileInfo(frmItem.FileName);
                    if (fi.Extension.Equals(".xls", StringComparison.InvariantCultureIgnoreCase)
                        || fi.Extension.Equals(".xlsx", StringComparison.InvariantCultureIgnoreCase))
                    {
                        workBook = WorkbookFactory.Create(stream);
                    }
                    else
                    {
                        BusinessCommon.ShowMessage(LanguageManager.GetLanguage("S02641", "", "文件格式错误，请检查！"));
                        return;
                    }
                    sheet = workBook.GetSheet(sheetName);
                    if (sheet == null)
                    {
                        BusinessCommon.ShowMessage(LanguageManager.GetLanguage("S02109", "", "工作表不正确，请检查！"));
                        return;
                    }
                    frmwaiting.ProgressBarLength = sheet.LastRowNum - 1;
                    var effectiveCols = new Dictionary<string, int>();
                    effectiveCols.Clear();

                    var headRow = sheet.GetRow(sheet.FirstRowNum);
                    // One past LastCellNum, so one blank column separates the data from the error
                    // messages, as in the account import.
                    var lastFlagCol = headRow.LastCellNum + 1;
                    for (var i=0;i < headRow.LastCellNum;i++)
                    {
                        var colName = headRow.GetCell(i).ConvertToString().Trim();
                        if (!string.IsNullOrWhiteSpace(colName))
                        {
                            effectiveCols[colName] = i;
                            dt.Columns.Add(colName);
                        }
                    }
                    dt.Columns.Add(rowFlagColName);


                    foreach (var s in colraw)
                    {
                        if (!effectiveCols.ContainsKey(s))
                        {
                            BusinessCommon.ShowMessage("缺少导入字段：[" + s + "]！");
                            return;
                        }
                    }

                    for (int i = sheet.FirstRowNum + 1; i <= sheet.LastRowNum; i++)
                    {
                        var tempRow = sheet.GetRow(i);
                        if (tempRow == null)
                        {
                            frmwaiting.SetProgressValue();
                            continue;
                        }
                        DataRow dr = dt.NewRow();
                        // Every header column is checked; the first blank cell writes its message
                        // to the error column, adds one error and stops reading that row, which is
                        // still added.
                        foreach(var item in effectiveCols)
                        {
                            var cellValue = tempRow.GetCell(item.Value).ConvertToString();
                            if (string.IsNullOrWhiteSpace(cellValue))
                            {
                                (tempRow.GetCell(lastFlagCol) ?? tempRow.CreateCell(lastFlagCol)).SetCellValue("[" + item.Key + "]不允许为空！");
                                totalError += 1;
                                break;
                            }
                            else
                            {
                                // 其余匹配字段，真实数据
                                dr[item.Key] = cellValue;
                            }
                        }
                        dr[rowFlagColName] = i;
                        dt.Rows.Add(dr);
                        frmwaiting.SetProgressValue();
                    }
                    if (totalError <= 0)
                    {
                        // Key is the channel code trimmed at the end plus the machine number as
                        // written, so two rows with ("C01", "M1") are both marked 相同渠道机器号重复.
                        var groupTemp = dt.AsEnumerable().GroupBy(a => new { customer=a[strCustomerName].ToString().TrimEnd(), machineid=a["机器号"].ToString() });
                        var dupTemp = groupTemp.Where(a => a.Count() > 1);
                        if (dupTemp.Count() > 0)
                        {
                            foreach(var group in dupTemp)
                            {
                                foreach(DataRow temp in group)
                                {
                                    var index = temp[rowFlagColName].ConvertToInt();
                                    var row = sheet.GetRow(index);
                                    (row.GetCell(lastFlagCol) ?? row.CreateCell(lastFlagCol)).SetCellValue("相同渠道机器号重复！");
                                }
                            }
                            totalError += 1;
                        }
                        stream.Close();
                    }
                }
                // On any error the workbook with its messages overwrites the chosen file, which is
                // opened with the default program, and the import ends.
                if (totalError > 0)
                {
                    using (FileStream stream = File.Open(strFileName, FileMode.Create, FileAccess.ReadWrite))
                    {
                        workBook.Write(stream);
                        stream.Close();
                    }
                    BusinessCommon.ShowMessage("导入失败,错误信息在最后一列", "提示");
                    if (File.Exists(strFileName))
                    {
                        System.Diagnostics.Process.Start(strFileName);
                    }
                    return;
                }
                foreach (KeyValuePair<string, string> kvp in captionsTerminal)
                {
                    if (dt.Columns.Contains(kvp.Value))
                    {
                        dt.Columns[kvp.Value].ColumnName = kvp.Key;
                    }
                }
                // captionsTerminal has no entry for the channel code, so its header is renamed
                // here.
                if (dt.Columns.Contains("渠道编号"))
                {
                    dt.Columns["渠道编号"].ColumnName = "Customer_ID";
                }
                DataSet dsInput = KuaiQianPayTerminalManager.CheckImportData(dt.GetDataTableDataSet());
                if (dsInput.Tables[0].Rows.Count > 0)
                {
                    totalError++;
                    // The error grid lists Customer_ID first, then the terminal fields, the sheet
                    // row index and ErrorData.
                    GridViewerForm frmGridviewerForm = new GridViewerForm(dsInput.Tables[0])
                    {
                        IsVisibleOfExport = false,
                        Size = new Size(800, 500),
                        FieldListStrings = "Customer_ID," + string.Join(",", captionsTerminal.Keys.ToArray()) + "," + rowFlagColName + ",ErrorData",
                        FieldCaptionListStrings = "渠道编号," + string.Join(",", captionsTerminal.Values.ToArray()) + ",行号,错误信息"
                    };
                    frmGridviewerForm.ShowDialog();
                    return;
                }
                if (!(totalError > 0))
                {
                    // Saves the terminal rows directly, not through _DsMain; ShowData then
                    // replaces _DsMain with a fresh load.
                    KuaiQianPayTerminalManager.Save(dt.GetDataTableDataSet());
                    BusinessCommon.RecordOperateLogData((Int16)EditStatus.View, "Torvoza.Eip.KuaiQianPayTerminalManager.dll", "快钱支付信息配置", "导入快钱道终端信息", "", "");
                    ShowData();
                }
            }
            finally
            {
                frmwaiting?.Close();
            }
        }

        private void ShowData()
        {
            // Find receives a one-row table holding the current user's ID, and its result replaces
            // _DsMain.
            DataTable dt = new DataTable();
            dt.Columns.Add("UserNo", typeof(string));
            DataRow dr = dt.NewRow();
            dr["UserNo"] = GlobalObject.UserID;
            dt.Rows.Add(dr);
            DataSet ds = new DataSet();
            ds.Tables.Add(dt);
            _DsMain = KuaiQianPayTerminalManager.Find(ds);
            // Marks every loaded row Unchanged, so only edits made after this count as pending
            // changes for Save and Cancel.
            _DsMain.AcceptChanges();

            // The terminal source is bound before the channel source; binding the channel grid can
            // move focus, and GvPartner_FocusedRowChanged only filters once the terminal grid has
            // a source.
            dgTerminal.DataSource = _DsMain.Tables[TerminalInfoTable];
            dgPartner.DataSource = _DsMain.Tables[MAINTABLE];
        }

        /// <summary>
        /// 保存之前检查数据
        /// </summary>
        /// <returns></returns>
        private bool CheckBeforeSave()
        {
            // First drops blank channel rows, then checks required fields, then unique channel
            // codes; it shows a message and returns false at the first problem found.
            var dataTable = _DsMain.Tables[MAINTABLE];
            // Removes channel rows where every column is blank, such as an untouched row started
            // by Edit. Delete drops Added rows outright and marks others Deleted, hence the ToList
            // snapshot first.
            dataTable.AsEnumerable().Where(a => a.RowState != DataRowState.Deleted).Where(dr => dataTable.Columns.Cast<DataColumn>().All(col => string.IsNullOrWhiteSpace(dr[col.ColumnName].ConvertToString()))).ToList().ForEach(r => r.Delete());
            // Required fields are checked row by row; Abbrev and SSL_CertificateFileName may stay
            // blank.
            for (int i = dataTable.Rows.Count - 1; i >= 0; i--)
            {
                DataRow dr = dataTable.Rows[i];
                if (dr.RowState == DataRowState.Deleted || (dr.RowState == DataRowState.Detached))
                    continue;
                else
                {
                    if(string.IsNullOrWhiteSpace(dr["Customer_ID"].ConvertToString()))
                    {
                        BusinessCommon.ShowMessage("渠道不能为空，请检查！");
                        return false;
                    }
                    if (string.IsNullOrWhiteSpace(dr["MemberCode"].ConvertToString()))
                    {
                        BusinessCommon.ShowMessage("账户号不能为空，请检查！");
                        return false;
                    }
                    if (string.IsNullOrWhiteSpace(dr["VendorMemberCode"].ConvertToString()))
                    {
                        BusinessCommon.ShowMessage("平台账户号不能为空，请检查！");
                        return false;
                    }
                    if (string.IsNullOrWhiteSpace(dr["MerchantId"].ConvertToString()))
                    {
                        BusinessCommon.ShowMessage("商户号不能为空，请检查！");
                        return false;
                    }
                    if (string.IsNullOrWhiteSpace(dr["Customer_CertificateFileName"].ConvertToString()))
                    {
                        BusinessCommon.ShowMessage("商户证书文件名不能为空，请检查！");
                        return false;
                    }
                    if (string.IsNullOrWhiteSpace(dr["Customer_CertificateAlias"].ConvertToString()))
                    {
                        BusinessCommon.ShowMessage("商户证书别名不能为空，请检查！");
                        return false;
                    }
                    if (string.IsNullOrWhiteSpace(dr["Customer_CertificatePwd"].ConvertToString()))
                    {
                        BusinessCommon.ShowMessage("商户证书密码不能为空，请检查！");
                        return false;
                    }
                    if (string.IsNullOrWhiteSpace(dr["KuaiQian_CertificateFileName"].ConvertToString()))
                    {
                        BusinessCommon.ShowMessage("快钱证书文件名不能为空，请检查！");
                        return false;
                    }
                    if (string.IsNullOrWhiteSpace(dr["SSL_CertificateFileAlias"].ConvertToString()))
                    {
                        BusinessCommon.ShowMessage("ssl客户端证书密码不能为空，请检查！");
                        return false;
                    }
                }
            }
            // Groups live rows by trimmed code but compares against Rows.Count, which still
            // includes Deleted rows, so the check below decides: 3 live distinct codes plus 1
            // deleted row gives 3 against 4, no repeated code, and the check passes.
            var groupTemp = dataTable.AsEnumerable().Where(a => a.RowState != DataRowState.Deleted).GroupBy(a => a["Customer_ID"].ToString().Trim());
            if (groupTemp.Count() != dataTable.Rows.Count)
            {
                // Each code shared by more than one live row appears once in the error grid.
                var dupTemp = groupTemp.Where(a => a.Count() > 1).Select(a => a.Key).Distinct();

                DataTable dupData = new DataTable();
                dupData.Columns.Add("Customer_ID");
                dupData.Columns.Add("ErrorInfo");
                if (dupTemp.Count() > 0)
                {
                    foreach (var temp in dupTemp)
                    {
                        DataRow row = dupData.NewRow();
                        row["Customer_ID"] = temp;
                        row["ErrorInfo"] = "渠道编号不能重复，请检查！";
                        dupData.Rows.Add(row);
                    }
                    GridViewerForm frmgv = new GridViewerForm(dupData)
                    {
                        IsVisibleOfExport = false,
                        Size = new System.Drawing.Size(800, 500),
                        FieldListStrings = "Customer_ID,ErrorInfo",
                        FieldCaptionListStrings = "渠道编号,错误信息"
                    };
                    frmgv.ShowDialog();
                    return false;
                }
            }


            var dataTableTerminal = _DsMain.Tables[TerminalInfoTable];
            // Removes terminal rows blank in every column except Customer_ID;
            // GvTerminal_InitNewRow fills that code, so an otherwise untouched new terminal row is
            // removed here.
            dataTableTerminal.AsEnumerable().Where(a=>a.RowState!=DataRowState.Deleted).Where(dr => dataTableTerminal.Columns.Cast<DataColumn>().Where(col => col.ColumnName != "Customer_ID"). All(col => string.IsNullOrWhiteSpace(dr[col.ColumnName].ConvertToString()))).ToList().ForEach(r => r.Delete());
            // Same count check for terminals, keyed on trimmed channel code and trimmed machine
            // number; rows with the same channel and a blank machine number fall into one group.
            var groupTempTerminal = dataTableTerminal.AsEnumerable().Where(a=>a.RowState!=DataRowState.Deleted).GroupBy(a => new { Customer = a["Customer_ID"].ToString().Trim(), MachineID = a["MachineID"].ToString().Trim()});
            if (groupTempTerminal.Count() != dataTableTerminal.Rows.Count)
            {
                DataTable dupData = new DataTable();
                dupData.Columns.Add("Customer_ID");
                dupData.Columns.Add("MachineID");
                dupData.Columns.Add("ErrorInfo");
                var dupTemp = groupTempTerminal.Where(a => a.Count() > 1).Select(a => a.Key).Distinct();
                if (dupTemp.Count() > 0)
                {
                    foreach (var temp in dupTemp)
                    {
                        DataRow row = dupData.NewRow();
                        row["Customer_ID"] = temp.Customer;
                        row["MachineID"] = temp.MachineID;
                        row["ErrorInfo"] = "同一渠道下机器号不能重复，请检查！";
                        dupData.Rows.Add(row);
                    }
                    GridViewerForm frmgv = new GridViewerForm(dupData)
                    {
                        IsVisibleOfExport = false,
                        Size = new System.Drawing.Size(800, 500),
                        FieldListStrings = "Customer_ID,MachineID,ErrorInfo",
                        FieldCaptionListStrings = "渠道编号,机器号,错误信息",
                    };
                    frmgv.ShowDialog();
                    return false;
                }
            }
            
            return true;
        }

        private void SetControlStatus(EditStatus currentEditStatus)
        {
            // View makes both grids read-only; New and Edit make them editable except Abbrev,
            // which is filled only from the customer list. Any other status changes only the
            // toolbar.
            switch (currentEditStatus)
            {
                case EditStatus.View:
                    SetControlStatus(false);
                    break;
                case EditStatus.New:
                case EditStatus.Edit:
                    SetControlStatus(true);
                    gvPartner.Columns["Abbrev"].OptionsColumn.AllowEdit = false;
                    break;
            }
            this._BarManager.SetBarItemStatus(currentEditStatus);
            // The Import button and each of its menu entries are enabled only in view mode, so an
            // import, which reloads _DsMain, cannot start while grid edits are pending.
            this._BarManager.GetBarItem(ToolbarItems.Import).Enabled = (currentEditStatus == EditStatus.View);
            PopupMenu popupMenu = (PopupMenu)((BarButtonItem)(this._BarManager.GetBarItem(ToolbarItems.Import))).DropDownControl;
            if (popupMenu != null)
            {
                foreach (BarItemLink link in popupMenu.ItemLinks)
                {
                    link.Item.Enabled = (currentEditStatus == EditStatus.View);
                }
            }
        }

        /// <summary>
        /// Switches editing and new-row permission on both grids, and sets AllowEdit on each
        /// terminal column, which Load turned off one column at a time.
        /// </summary>
        private void SetControlStatus(bool bl)
        {
            gvPartner.OptionsBehavior.Editable = bl;
            gvPartner.AllowAddRow = bl;
            gvTerminal.OptionsBehavior.Editable = bl;
            gvTerminal.AllowAddRow = bl;
            foreach (GridColumn col in gvTerminal.Columns)
            {
                col.OptionsColumn.AllowEdit = bl;
            }
        }

        #region 编辑方法
        /// <summary>
        /// The chosen code is trimmed and put into the open editor, the abbreviation into the
        /// focused row. ValidateEditor then runs the channel checks on the code while the row
        /// still holds the old one.
        /// </summary>
        private void RibeCust_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            // The picker lists dtCustomer, showing code, abbreviation and name; closing it without
            // OK leaves the row untouched.
            SelectForm frmSelectForm = new SelectForm();
            frmSelectForm.FilterTable = dtCustomer;
            frmSelectForm.FilterFieldID = "Customer_ID";
            frmSelectForm.FilterTagID = "渠道编号";
            frmSelectForm.FieldCaptionList = new string[] { "渠道编号", "渠道简称", "渠道名称" };
            frmSelectForm.FieldList = new string[] { "Customer_ID", "Abbrev", "Customer_Na" };
            if (frmSelectForm.ShowDialog() == DialogResult.OK)
            {
                gvPartner.EditingValue = frmSelectForm.DataRowReturn["Customer_ID"].ConvertToString().Trim();
                gvPartner.SetFocusedRowCellValue("Abbrev", frmSelectForm.DataRowReturn["Abbrev"].ConvertToString().Trim());
                gvPartner.ValidateEditor();
            }
        }

        private void GvPartner_InitNewRow(object sender, InitNewRowEventArgs e)
        {
            // A new channel row starts with focus on Customer_ID, whose button opens the customer
            // picker.
            gvPartner.FocusedColumn = gvPartner.Columns["Customer_ID"];
        }

        private void GvTerminal_InitNewRow(object sender, InitNewRowEventArgs e)
        {
            // A new terminal row takes the focused channel's code so it stays inside the current
            // filter; with no focused channel the code stays empty and GvTerminal_ValidatingEditor
            // rejects its edits.
            var row = gvPartner.GetFocusedDataRow();
            if (row == null)
                return;
            gvTerminal.SetRowCellValue(e.RowHandle, "Customer_ID", row["Customer_ID"].ToString());
        }

        private void GvPartner_ValidatingEditor(object sender, BaseContainerValidateEditorEventArgs e)
        {
            // The blank test runs before the column test, so an empty value in any channel column
            // is rejected with the channel-code message.
            gvPartner.ClearColumnErrors();
            var Value = e.Value.ConvertToString().TrimEnd();
            // The row's code before this edit, used to find the terminal rows to rename and to let
            // the same code be entered again.
            var oldValue = gvPartner.GetFocusedRowCellValue("Customer_ID").ConvertToString();
            if (string.IsNullOrWhiteSpace(Value))
            {
                e.ErrorText = "渠道编号不能为空！";
                e.Valid = false;
                return;
            }
            if (gvPartner.FocusedColumn.FieldName == "Customer_ID" && !string.IsNullOrWhiteSpace(Value))
            {
                // Matching ignores case and trailing spaces, and the list's own spelling is then
                // kept: typing "c01" stores "C01" when the list holds "C01 ".
                var dr_customer = dtCustomer.AsEnumerable().FirstOrDefault(x => x["Customer_ID"].ConvertToString().TrimEnd().Equals(Value, StringComparison.OrdinalIgnoreCase));
                if (dr_customer == null)
                {
                    e.Valid = false;
                    e.ErrorText = "该渠道编号不存在";
                    return;
                }
                else
                {
                    Value = dr_customer["Customer_ID"].ConvertToString().Trim();
                }
                // Duplicates are checked only when the code changes, since the row itself would
                // match otherwise; other rows' codes are compared as stored, ignoring case.
                if (oldValue != Value && !string.IsNullOrWhiteSpace(Value))
                {
                    var dr = _DsMain.Tables[MAINTABLE].AsEnumerable().Where(a=>a.RowState!=DataRowState.Deleted).FirstOrDefault(a => a["Customer_ID"].ToString().Equals(Value, StringComparison.OrdinalIgnoreCase));
                    if (dr != null)
                    {
                        e.ErrorText= "渠道编号不能重复！";
                        e.Valid = false;
                        return;
                    }
                }
                gvPartner.SetFocusedRowCellValue("Abbrev", dr_customer["Abbrev"].ConvertToString().Trim());
                // Terminal rows carrying the old code get the new one, so they stay attached to
                // this channel. For a new row the old code is empty, so live terminal rows with a
                // blank code move to the new code.
                _DsMain.Tables[TerminalInfoTable].AsEnumerable().Where(a=>a.RowState!=DataRowState.Deleted).Where(a => a["Customer_ID"].ToString().TrimEnd() == oldValue.TrimEnd()).ToList().ForEach(a => a["Customer_ID"] = Value);
                SetgvTerminalRowFilter("Customer_ID = '" + Value + "'");
            }
            // Writes the list's trimmed spelling back, so the cell stores the canonical code
            // rather than what was typed.
            e.Value = Value;
        }

        private void GvTerminal_ValidatingEditor(object sender, BaseContainerValidateEditorEventArgs e)
        {
            // Terminal edits need a focused channel that already has a code; otherwise a message
            // is shown and the edit is rejected.
            var row = gvPartner.GetFocusedDataRow();
            if (row == null||string.IsNullOrWhiteSpace(row["Customer_ID"].ToString()))
            {
                BusinessCommon.ShowMessage("请先设置[渠道账户信息]！");
                e.Valid = false;
                return;
            }
            string customerID = row["Customer_ID"].ToString();
            if (gvTerminal.FocusedColumn.FieldName == "MachineID")
            {
                // A machine number is rejected when another live row of the same channel (code
                // compared ignoring case) already holds exactly the same value.
                var dr = _DsMain.Tables[TerminalInfoTable].AsEnumerable().Where(a=>a.RowState!=DataRowState.Deleted).FirstOrDefault(a => a["Customer_ID"].ToString().Equals(customerID, StringComparison.OrdinalIgnoreCase) && a["MachineID"].ToString().Equals(e.Value));
                if (dr != null)
                {
                    BusinessCommon.ShowMessage("渠机器号不能重复！");
                    e.Valid = false;
                }
            }
        }

        private void GvTerminal_InvalidRowException(object sender, InvalidRowExceptionEventArgs e)
        {
            // Both grids use this handler; NoAction suppresses the grid's own invalid-row dialog,
            // so the message from the ValidatingEditor handlers is the only one the user sees.
            e.ExceptionMode = ExceptionMode.NoAction;
        }

        #endregion
    }
}
