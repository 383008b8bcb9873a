// Stand-in for DevExpress.XtraGrid (no registry serves it): the grid control is a WinForms
// DataGridView bound to a DataView of the bound table; the view holds the DevExpress-style API.
// Row handles are positions in the filtered DataView.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
    public class GridControl : DataGridView
    {
        public GridControl()
        {
            AutoGenerateColumns = false;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
        }

        public List<BaseView> ViewCollection { get; } = new List<BaseView>();
        public BaseView MainView { get; set; }

        /// <summary>The bound DataTable; binding it makes the view's columns.</summary>
        public new object DataSource
        {
            get => ((GridView)MainView).DataSource;
            // Only a DataTable binds here; any other source fails the cast, while the DevExpress
            // grid also accepts other list sources.
            set => ((GridView)MainView).Bind((DataTable)value);
        }

        internal void SetView(DataView view) => base.DataSource = view;

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            return ((GridView)MainView).ProcessKey(keyData) || base.ProcessCmdKey(ref msg, keyData);
        }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public class OptionsColumn
    {
        public bool AllowEdit { get; set; } = true;
    }

    public class GridColumn : DataGridViewTextBoxColumn
    {
        public string FieldName { get => DataPropertyName; set => DataPropertyName = value; }
        public string Caption { get => HeaderText; set => HeaderText = value; }
        public RepositoryItemButtonEdit ColumnEdit { get; set; }
        public OptionsColumn OptionsColumn { get; } = new OptionsColumn();
    }

    public class GridColumnCollection : KeyedCollection<string, GridColumn>
    {
        /// <summary>
        /// The string indexer throws KeyNotFoundException for a field that has no column, where the
        /// DevExpress collection gives null.
        /// </summary>
        protected override string GetKeyForItem(GridColumn column) => column.FieldName;
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public enum ShowFilterPanelMode { Never }

    public abstract class BaseView : Component, ISupportInitialize
    {
        public string Name { get; set; }
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class FocusedRowChangedEventArgs : EventArgs
    {
        public FocusedRowChangedEventArgs(int prevFocusedRowHandle, int focusedRowHandle)
        {
            PrevFocusedRowHandle = prevFocusedRowHandle;
            FocusedRowHandle = focusedRowHandle;
        }

        public int PrevFocusedRowHandle { get; }
        public int FocusedRowHandle { get; }
    }

    public delegate void FocusedRowChangedEventHandler(object sender, FocusedRowChangedEventArgs e);

    public class InvalidRowExceptionEventArgs : EventArgs
    {
        public InvalidRowExceptionEventArgs(string errorText) { ErrorText = errorText; }
        public string ErrorText { get; }
        public ExceptionMode ExceptionMode { get; set; }
    }

    public delegate void InvalidRowExceptionEventHandler(object sender, InvalidRowExceptionEventArgs e);
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public enum DrawFocusRectStyle { RowFocus }

    public class InitNewRowEventArgs : EventArgs
    {
        public InitNewRowEventArgs(int rowHandle) { RowHandle = rowHandle; }
        public int RowHandle { get; }
    }

    public delegate void InitNewRowEventHandler(object sender, InitNewRowEventArgs e);

    /// <summary>
    /// These options, like OptionsCustomization and FocusRectStyle, are only stored and nothing
    /// reads them, whereas DevExpress changes how the grid looks and behaves by them.
    /// </summary>
    public class GridOptionsView
    {
        public bool ShowFooter { get; set; }
        public bool ShowGroupPanel { get; set; }
        public bool ShowAutoFilterRow { get; set; }
        public bool ColumnAutoWidth { get; set; }
        public ShowFilterPanelMode ShowFilterPanelMode { get; set; }
    }

    public class GridOptionsCustomization
    {
        public bool AllowColumnMoving { get; set; }
        public bool AllowQuickHideColumns { get; set; }
    }

    public class GridOptionsBehavior
    {
        bool editable = true;
        internal Action Changed;

        public bool Editable { get => editable; set { editable = value; Changed?.Invoke(); } }
    }

    public class GridView : BaseView
    {
        GridControl grid;
        DataView view;
        string filter = "";
        int focusedRow = -1;
        DataRow focusedDataRow;
        object validatedValue;

        public GridColumnCollection Columns { get; } = new GridColumnCollection();
        public GridOptionsView OptionsView { get; } = new GridOptionsView();
        public GridOptionsCustomization OptionsCustomization { get; } = new GridOptionsCustomization();
        public GridOptionsBehavior OptionsBehavior { get; } = new GridOptionsBehavior();
        public DrawFocusRectStyle FocusRectStyle { get; set; }

        public event FocusedRowChangedEventHandler FocusedRowChanged;
        public event InvalidRowExceptionEventHandler InvalidRowException;
        public event BaseContainerValidateEditorEventHandler ValidatingEditor;
        public event InitNewRowEventHandler InitNewRow;
        public event KeyEventHandler KeyDown;

        public GridControl GridControl
        {
            get => grid;
            set
            {
                grid = value;
                OptionsBehavior.Changed = OnEditableChanged;
                grid.CellBeginEdit += (s, e) => e.Cancel = !CanEdit((GridColumn)grid.Columns[e.ColumnIndex]);
                grid.CellValidating += Grid_CellValidating;
                grid.CellEndEdit += Grid_CellEndEdit;
                grid.CurrentCellChanged += (s, e) => OnFocusedRowChanged();
                grid.RowsRemoved += (s, e) => OnFocusedRowChanged();
                grid.CellDoubleClick += (s, e) => { if (e.RowIndex >= 0) PressButton(); };
            }
        }

        /// <summary>The bound DataTable, or null before binding.</summary>
        public object DataSource => view?.Table;
        public int RowCount => view?.Count ?? 0;
        public int FocusedRowHandle => grid.CurrentRow?.Index ?? -1;

        public GridColumn FocusedColumn
        {
            get => grid.CurrentCell?.OwningColumn as GridColumn;
            set { if (FocusedRowHandle >= 0) grid.CurrentCell = grid[value.Index, FocusedRowHandle]; }
        }

        /// <summary>The DataView's RowFilter.</summary>
        public string ActiveFilterString
        {
            get => filter;
            set { filter = value; if (view != null) view.RowFilter = value; }
        }

        /// <summary>Whether the focused row holds an editor's error; the grid shows it in the row header.</summary>
        public bool HasColumnErrors => FocusedRowHandle >= 0 && grid.Rows[FocusedRowHandle].ErrorText != "";

        internal void Bind(DataTable table)
        {
            foreach (DataColumn column in table.Columns)
            {
                if (!Columns.Contains(column.ColumnName))
                {
                    var gridColumn = new GridColumn { FieldName = column.ColumnName, Caption = column.ColumnName };
                    Columns.Add(gridColumn);
                    grid.Columns.Add(gridColumn);
                }
            }
            view = new DataView(table) { RowFilter = filter };
            focusedRow = int.MinValue;
            grid.SetView(view);
            OnFocusedRowChanged();
        }

        public DataRow GetDataRow(int rowHandle) => rowHandle >= 0 && rowHandle < RowCount ? view[rowHandle].Row : null;
        public DataRow GetFocusedDataRow() => GetDataRow(FocusedRowHandle);
        public object GetFocusedRowCellValue(string fieldName) => GetFocusedDataRow()?[fieldName];
        public void SetRowCellValue(int rowHandle, string fieldName, object value) => view[rowHandle][fieldName] = value ?? DBNull.Value;

        public void SetFocusedRowCellValue(string fieldName, object value) => SetRowCellValue(FocusedRowHandle, fieldName, value);

        /// <summary>Sets the open editor's value, not yet validated or posted to the row.</summary>
        public object EditingValue { set => grid.EditingControl.Text = Convert.ToString(value); }

        /// <summary>Adds a row to the table, focuses it and raises InitNewRow.</summary>
        public void AddNewRow()
        {
            if (!ValidateEditor())
                return;
            var column = FocusedColumn ?? Columns.First(c => c.Visible);
            DataRowView row = view.AddNew();
            grid.CurrentCell = grid[column.Index, RowCount - 1];
            // The handle passed is the new row's position, RowCount - 1, and the row is committed
            // at once below. DevExpress passes its special new-item handle instead and keeps the
            // row open until it is posted.
            InitNewRow?.Invoke(this, new InitNewRowEventArgs(RowCount - 1));
            column = FocusedColumn;
            row.EndEdit();
            // Mono's grid shows a row added through DataView.AddNew twice: bind it again.
            ((CurrencyManager)grid.BindingContext[view]).Refresh();
            for (int i = 0; i < RowCount; i++)
                if (view[i].Row == row.Row)
                    grid.CurrentCell = grid[column.Index, i];
        }

        public void DeleteRow(int rowHandle) => view[rowHandle].Delete();
        public bool ValidateEditor() => !grid.IsCurrentCellInEditMode || grid.EndEdit();
        public void PostEditor() => ValidateEditor();
        public void UpdateCurrentRow() => (grid.CurrentRow?.DataBoundItem as DataRowView)?.EndEdit();
        public void BestFitColumns() => grid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);

        public void ClearColumnErrors()
        {
            if (FocusedRowHandle >= 0)
                grid.Rows[FocusedRowHandle].ErrorText = "";
        }

        /// <summary>Whether the view and the column let a cell be edited.</summary>
        public bool CanEdit(GridColumn column) => OptionsBehavior.Editable && column.OptionsColumn.AllowEdit;

        void OnFocusedRowChanged()
        {
            int row = FocusedRowHandle;
            // While the grid removes a row, its current row can point past the view's rows for a moment.
            if (row >= RowCount || row == focusedRow && GetDataRow(row) == focusedDataRow)
                return;
            var e = new FocusedRowChangedEventArgs(focusedRow, row);
            focusedRow = row;
            focusedDataRow = GetDataRow(row);
            FocusedRowChanged?.Invoke(this, e);
        }

        /// <summary>A view that stops being editable drops its open editor.</summary>
        void OnEditableChanged()
        {
            if (!OptionsBehavior.Editable && grid.IsCurrentCellInEditMode)
                CancelEditor();
            grid.Invalidate();
        }

        /// <summary>Drops the open editor and its error; the keyboard stays in the grid (Mono's own Escape loses it).</summary>
        void CancelEditor()
        {
            ClearColumnErrors();
            grid.CancelEdit();
            grid.EndEdit();
            grid.Focus();
        }

        void PressButton()
        {
            var column = FocusedColumn;
            if (column?.ColumnEdit != null && CanEdit(column) && grid.BeginEdit(true))
                column.ColumnEdit.PressButton();
        }

        /// <summary>A key pressed in the grid or its open editor; true when it was handled.</summary>
        internal bool ProcessKey(Keys keyData)
        {
            var e = new KeyEventArgs(keyData);
            if (keyData == Keys.F4)
                PressButton();
            if (keyData == Keys.Escape && grid.IsCurrentCellInEditMode)
            {
                CancelEditor();
                return true;
            }
            KeyDown?.Invoke(this, e);
            return e.Handled;
        }

        void Grid_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            validatedValue = null;
            if (!grid.IsCurrentCellInEditMode)
                return;
            grid.Rows[e.RowIndex].ErrorText = "";
            string text = Convert.ToString(e.FormattedValue);
            if (text == Convert.ToString(GetDataRow(e.RowIndex)?[grid.Columns[e.ColumnIndex].DataPropertyName]))
                return;
            var args = new BaseContainerValidateEditorEventArgs(text);
            ValidatingEditor?.Invoke(this, args);
            if (args.Valid)
            {
                validatedValue = args.Value;
                return;
            }
            grid.Rows[e.RowIndex].ErrorText = args.ErrorText ?? "";
            e.Cancel = true;
            var invalid = new InvalidRowExceptionEventArgs(args.ErrorText);
            InvalidRowException?.Invoke(this, invalid);
            if (invalid.ExceptionMode == ExceptionMode.DisplayError)
                MessageBox.Show(args.ErrorText);
        }

        /// <summary>Mono's grid commits the typed text: store what the ValidatingEditor handlers left in e.Value.</summary>
        void Grid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if (validatedValue != null && !Equals(validatedValue, Convert.ToString(grid[e.ColumnIndex, e.RowIndex].Value)))
                SetRowCellValue(e.RowIndex, grid.Columns[e.ColumnIndex].DataPropertyName, validatedValue);
            validatedValue = null;
        }
    }
}
