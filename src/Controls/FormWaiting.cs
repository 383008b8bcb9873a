using System;
using System.Drawing;
using System.Windows.Forms;

namespace Torvoza.Controls
{
    /// <summary>Shows the progress of a long task, such as an import.</summary>
    public class FormWaiting : Form
    {
        readonly ProgressBar progressBar = new ProgressBar { Dock = DockStyle.Fill };

        public FormWaiting()
        {
            Text = "正在处理，请稍候...";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(320, 24);
            Controls.Add(progressBar);
        }

        /// <summary>The number of steps; a negative length (a sheet with only its header) counts as none.</summary>
        public int ProgressBarLength
        {
            get => progressBar.Maximum;
            set => progressBar.Maximum = Math.Max(value, 0);
        }

        /// <summary>Moves the bar one step, up to its length.</summary>
        public void SetProgressValue()
        {
            if (progressBar.Value < progressBar.Maximum)
                progressBar.Value++;
            progressBar.Refresh();
        }
    }
}
