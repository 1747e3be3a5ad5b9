/*
 * Entry point that configures Windows Forms, installs WindowThreadContext, sets NetworkInfo's
 * server URL from resources, then runs MainForm until it closes.
 */
using System;
using System.Windows.Forms;
using WelsaVik;

namespace Dorlavio
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // Must run before any window is created, or Windows Forms throws.
            Application.SetCompatibleTextRenderingDefault(false);
            WindowThreadContext.Install();
            NetworkInfo.ServerUrl = Properties.Resources.ImageVersionUrl;
            Application.Run(new MainForm());
        }
    }
}
