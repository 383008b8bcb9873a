namespace Torvoza.Eip
{
    partial class KuaiQianPayTerminalManagerForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(KuaiQianPayTerminalManagerForm));
            this.dgTerminal = new Torvoza.Controls.DevGridControl();
            this.gvTerminal = new Torvoza.Controls.DevGridView();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.dgPartner = new Torvoza.Controls.DevGridControl();
            this.gvPartner = new Torvoza.Controls.DevGridView();
            ((System.ComponentModel.ISupportInitialize)(this.popupMenuContext)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgTerminal)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvTerminal)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgPartner)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvPartner)).BeginInit();
            this.SuspendLayout();
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.Images.SetKeyName(0, "First");
            this.imageList1.Images.SetKeyName(1, "Previous");
            this.imageList1.Images.SetKeyName(2, "Next");
            this.imageList1.Images.SetKeyName(3, "Last");
            this.imageList1.Images.SetKeyName(4, "New");
            this.imageList1.Images.SetKeyName(5, "Modify");
            this.imageList1.Images.SetKeyName(6, "Delete");
            this.imageList1.Images.SetKeyName(7, "Save");
            this.imageList1.Images.SetKeyName(8, "Cancel");
            this.imageList1.Images.SetKeyName(9, "Find");
            this.imageList1.Images.SetKeyName(10, "Print");
            this.imageList1.Images.SetKeyName(11, "Post");
            this.imageList1.Images.SetKeyName(12, "Exit");
            this.imageList1.Images.SetKeyName(13, "GoodsSize");
            this.imageList1.Images.SetKeyName(14, "Info");
            this.imageList1.Images.SetKeyName(15, "Barcode");
            this.imageList1.Images.SetKeyName(16, "Copy");
            this.imageList1.Images.SetKeyName(17, "Export");
            this.imageList1.Images.SetKeyName(18, "Import");
            this.imageList1.Images.SetKeyName(19, "AssignSize");
            this.imageList1.Images.SetKeyName(20, "Disabled");
            this.imageList1.Images.SetKeyName(21, "Charge");
            this.imageList1.Images.SetKeyName(22, "CheckBox");
            // 
            // dgTerminal
            // 
            this.dgTerminal.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgTerminal.Location = new System.Drawing.Point(941, 3);
            this.dgTerminal.MainView = this.gvTerminal;
            this.dgTerminal.Name = "dgTerminal";
            this.dgTerminal.Size = new System.Drawing.Size(213, 564);
            this.dgTerminal.TabIndex = 4;
            this.dgTerminal.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gvTerminal});
            // 
            // gvTerminal
            // 
            this.gvTerminal.AllowAddRow = true;
            this.gvTerminal.AllowDeleteRow = true;
            this.gvTerminal.AllowSetEditColumnColor = true;
            this.gvTerminal.DisplayZeros = false;
            this.gvTerminal.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            this.gvTerminal.GridControl = this.dgTerminal;
            this.gvTerminal.Name = "gvTerminal";
            this.gvTerminal.OptionsCustomization.AllowColumnMoving = false;
            this.gvTerminal.OptionsCustomization.AllowQuickHideColumns = false;
            this.gvTerminal.OptionsView.ColumnAutoWidth = false;
            this.gvTerminal.OptionsView.ShowFooter = true;
            this.gvTerminal.OptionsView.ShowGroupPanel = false;
            this.gvTerminal.ShowDeleteMessage = true;
            this.gvTerminal.InvalidRowException += new DevExpress.XtraGrid.Views.Base.InvalidRowExceptionEventHandler(this.GvTerminal_InvalidRowException);
            this.gvTerminal.ValidatingEditor += new DevExpress.XtraEditors.Controls.BaseContainerValidateEditorEventHandler(this.GvTerminal_ValidatingEditor);
            this.gvTerminal.InitNewRow += new DevExpress.XtraGrid.Views.Grid.InitNewRowEventHandler(this.GvTerminal_InitNewRow);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 81.15816F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 18.84183F));
            this.tableLayoutPanel1.Controls.Add(this.dgTerminal, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.dgPartner, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 31);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(1157, 570);
            this.tableLayoutPanel1.TabIndex = 5;
            // 
            // dgPartner
            // 
            this.dgPartner.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgPartner.Location = new System.Drawing.Point(3, 3);
            this.dgPartner.MainView = this.gvPartner;
            this.dgPartner.Name = "dgPartner";
            this.dgPartner.Size = new System.Drawing.Size(932, 564);
            this.dgPartner.TabIndex = 4;
            this.dgPartner.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gvPartner});
            // 
            // gvPartner
            // 
            this.gvPartner.AllowAddRow = true;
            this.gvPartner.AllowDeleteRow = true;
            this.gvPartner.AllowSetEditColumnColor = true;
            this.gvPartner.DisplayZeros = false;
            this.gvPartner.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            this.gvPartner.GridControl = this.dgPartner;
            this.gvPartner.Name = "gvPartner";
            this.gvPartner.OptionsView.ColumnAutoWidth = false;
            this.gvPartner.OptionsView.ShowFooter = true;
            this.gvPartner.OptionsView.ShowGroupPanel = false;
            this.gvPartner.ShowDeleteMessage = true;
            this.gvPartner.InitNewRow += new DevExpress.XtraGrid.Views.Grid.InitNewRowEventHandler(this.GvPartner_InitNewRow);
            this.gvPartner.InvalidRowException += new DevExpress.XtraGrid.Views.Base.InvalidRowExceptionEventHandler(this.GvTerminal_InvalidRowException);
            this.gvPartner.ValidatingEditor += new DevExpress.XtraEditors.Controls.BaseContainerValidateEditorEventHandler(this.GvPartner_ValidatingEditor);
            // 
            // KuaiQianPayTerminalManagerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1157, 628);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "KuaiQianPayTerminalManagerForm";
            this.Text = "银联支付信息配置";
            this.Controls.SetChildIndex(this.tableLayoutPanel1, 0);
            ((System.ComponentModel.ISupportInitialize)(this.popupMenuContext)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgTerminal)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvTerminal)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgPartner)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvPartner)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private Torvoza.Controls.DevGridControl dgTerminal;
        private Torvoza.Controls.DevGridView gvTerminal;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private Torvoza.Controls.DevGridControl dgPartner;
        private Torvoza.Controls.DevGridView gvPartner;
    }
}
