// Stand-in for DevExpress.XtraBars (no registry serves it): bars are ToolStrips, a bar item is a
// ToolStripMenuItem, so it works on a bar and in a popup menu, and a popup menu is a ContextMenuStrip.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraBars
{
    public class ItemClickEventArgs : EventArgs
    {
    }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class BarItem : Component
    {
        internal readonly ToolStripMenuItem Tool = new ToolStripMenuItem();

        public BarItem() { Tool.Click += (s, e) => ItemClick?.Invoke(this, new ItemClickEventArgs()); }

        public event ItemClickEventHandler ItemClick;
        public string Caption { get => Tool.Text; set => Tool.Text = value; }
        public Image Glyph { get => Tool.Image; set => Tool.Image = value; }
        public bool Enabled { get => Tool.Enabled; set => Tool.Enabled = value; }
    }

    public class BarButtonItem : BarItem
    {
        /// <summary>The menu that opens when the button is clicked.</summary>
        public PopupMenu DropDownControl { get => Tool.DropDown as PopupMenu; set => Tool.DropDown = value; }
    }

    public class BarItemLink
    {
        internal BarItemLink(BarItem item) { Item = item; }
        public BarItem Item { get; }
    }

    public class BarItemLinkCollection : Collection<BarItemLink>
    {
        readonly ToolStrip owner;

        internal BarItemLinkCollection(ToolStrip owner) { this.owner = owner; }

        protected override void InsertItem(int index, BarItemLink link)
        {
            base.InsertItem(index, link);
            owner.Items.Insert(index, link.Item.Tool);
        }

        internal BarItemLink Add(BarItem item)
        {
            var link = new BarItemLink(item);
            Add(link);
            return link;
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            owner.Items.Clear();
        }
    }

    public class Bar : ToolStrip
    {
        public void AddItem(BarItem item) => Items.Add(item.Tool);
    }

    public class PopupMenu : ContextMenuStrip, ISupportInitialize
    {
        public PopupMenu() { ItemLinks = new BarItemLinkCollection(this); }

        public BarItemLinkCollection ItemLinks { get; }

        public BarItemLink AddItem(BarItem item) => ItemLinks.Add(item);

        public void BeginInit() { }
        public void EndInit() { }
    }
}
