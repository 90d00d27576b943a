/*
 * Starts the application on an STA thread with visual styles enabled, and runs the card list form
 * until it closes.
 */
using System;
using System.Windows.Forms;

namespace GerenciadorDigitais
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
            Application.Run(new frmPrincipal());
        }
    }
}
