/*
 * Starts the application: after enabling visual styles it opens Form1 when the first command-line
 * argument is "metadata", and otherwise opens the ConverterUI window.
 */
using System;
using System.Windows.Forms;

namespace GarriRa
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            if (args.Length > 0 && args[0] == "metadata")
            {
                Application.Run(new Form1());
                return;
            }
            Application.Run(new ConverterUI());
        }
    }
}
