using System;
using System.Configuration;
using System.Windows.Forms;
using Torvoza.Core;

namespace Torvoza.Eip
{
    /// <summary>
    /// The start. It plays the part of the host program that opens this screen for a signed-in
    /// user: the user comes from App.config.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            GlobalObject.UserID = ConfigurationManager.AppSettings["UserID"];
            // As on .NET Framework, an error in an event handler is shown and the program goes on
            // (Mono would end it), e.g. when no program here can open a marked import sheet.
            Application.ThreadException += (s, e) => MessageBox.Show(e.Exception.Message);
            Application.EnableVisualStyles();
            Application.Run(new KuaiQianPayTerminalManagerForm());
        }
    }
}
