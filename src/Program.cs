using System;
using System.Windows.Forms;

namespace NwSapSetupAdmin
{
    static class Program
    {
        /// <summary>
        /// The installation server administered is the folder the program runs from.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new Form1(Application.StartupPath));
        }
    }
}
