// Stand-in for DevExpress.XtraEditors (no registry serves it): the form base class, the editor
// validation arguments and the button editor, on Windows Forms.
using System;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors
{
    public class XtraForm : Form
    {
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum ExceptionMode { DisplayError, NoAction }

    public class BaseContainerValidateEditorEventArgs : EventArgs
    {
        public BaseContainerValidateEditorEventArgs(object value) { Value = value; }
        public object Value { get; set; }
        public bool Valid { get; set; } = true;
        public string ErrorText { get; set; }
    }

    public delegate void BaseContainerValidateEditorEventHandler(object sender, BaseContainerValidateEditorEventArgs e);

    public class ButtonPressedEventArgs : EventArgs
    {
    }

    public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);
}

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>A cell editor with a button; the grid raises ButtonClick on double-click or F4.</summary>
    public class RepositoryItemButtonEdit
    {
        public event ButtonPressedEventHandler ButtonClick;

        internal void PressButton() => ButtonClick?.Invoke(this, new ButtonPressedEventArgs());
    }
}
