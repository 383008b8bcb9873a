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
            Application.EnableVisualStyles();
            Application.Run(new KuaiQianPayTerminalManagerForm());
        }
    }
}
