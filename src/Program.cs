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
        static void Main()
        {
            Application.EnableVisualStyles();
            // Both settings must be made before any window exists, so they come before the form is
            // created.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new ConverterUI());
        }
    }
}
