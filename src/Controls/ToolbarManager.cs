using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraBars;
using Torvoza.Core;

namespace Torvoza.Controls
{
    public enum ToolbarItems { New, Save, Cancel, Import, Export, Printer }

    /// <summary>Puts the standard buttons on a form's toolbar and switches them with the edit status.</summary>
    public class ToolbarManager
    {
        static readonly Dictionary<ToolbarItems, string> Captions = new Dictionary<ToolbarItems, string>
        {
            { ToolbarItems.New, "新增(&N)" }, { ToolbarItems.Save, "保存(&S)" }, { ToolbarItems.Cancel, "取消(&C)" },
            { ToolbarItems.Import, "导入(&I)" }, { ToolbarItems.Export, "导出(&X)" }, { ToolbarItems.Printer, "打印(&P)" },
        };

        readonly Bar bar;
        readonly ImageList images;
        readonly Dictionary<ToolbarItems, BarItem> items = new Dictionary<ToolbarItems, BarItem>();

        public ToolbarManager(Bar bar, ImageList images, Bar statusBar)
        {
            this.bar = bar;
            this.images = images;
        }

        /// <summary>Puts the shown buttons on the bar, each with the image of its name; the disabled ones start disabled.</summary>
        public void InitToolbar(ToolbarItems[] shown, ToolbarItems[] disabled)
        {
            foreach (ToolbarItems item in shown)
            {
                var button = new BarButtonItem { Caption = Captions[item], Glyph = images.Images[item.ToString()] };
                if (item == ToolbarItems.Import)
                    button.DropDownControl = new PopupMenu();
                bar.AddItem(button);
                items[item] = button;
            }
            foreach (ToolbarItems item in disabled)
                SetEnabled(item, false);
        }

        public BarItem GetBarItem(ToolbarItems item)
        {
            return items[item];
        }

        /// <summary>View: New on, Save and Cancel off; New and Edit the other way round.</summary>
        public void SetBarItemStatus(EditStatus status)
        {
            bool view = status == EditStatus.View;
            SetEnabled(ToolbarItems.New, view);
            SetEnabled(ToolbarItems.Save, !view);
            SetEnabled(ToolbarItems.Cancel, !view);
        }

        void SetEnabled(ToolbarItems item, bool enabled)
        {
            if (items.TryGetValue(item, out BarItem barItem))
                barItem.Enabled = enabled;
        }
    }
}
