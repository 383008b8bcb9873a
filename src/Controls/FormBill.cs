using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using Torvoza.Core;

namespace Torvoza.Controls
{
    /// <summary>Base form of the bill screens: a toolbar on top, a status bar at the bottom, their images.</summary>
    public class FormBill : XtraForm
    {
        protected Bar barNavigation = new Bar { Dock = DockStyle.Top };
        protected Bar barStatus = new Bar { Dock = DockStyle.Bottom };
        protected ImageList imageList1 = new ImageList();
        protected PopupMenu popupMenuContext = new PopupMenu();

        public FormBill()
        {
            Controls.Add(barStatus);
            Controls.Add(barNavigation);
        }

        public bool StatusBarVisible
        {
            get => barStatus.Visible;
            set => barStatus.Visible = value;
        }

        public EditStatus CurrentEditStatus { get; set; } = EditStatus.View;
    }
}
