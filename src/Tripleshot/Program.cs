using System;
using System.Windows.Forms;

namespace Cappuccino.Tripleshot
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Visual styles must be enabled before any control is created.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Runs the message loop until MainForm closes.
            Application.Run(new MainForm());

        }
    }
}
