/*
 * Entry point that refuses to start unless the current Windows user is in the Administrators role.
 * A refused user gets an error box and the program exits; otherwise the main form's message loop
 * runs.
 */
using System;
using System.Windows.Forms;
using System.Security.Principal;

namespace Troubleshooter
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            WindowsIdentity wi = WindowsIdentity.GetCurrent();
            WindowsPrincipal wp = new WindowsPrincipal(wi);
            // Checked before any form is created, so a refused user sees only the message box.
            if (!wp.IsInRole("Administrators"))
            {
                MessageBox.Show("You need to have Administrator privileges to start Troubleshooter.", Properties.Resources.strAppName,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            Application.Run(new frmMain());
        }
    }
}
