using System;
using System.Windows.Forms;

namespace App
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // Loaded before the form is built, so a language given on the command line overrides
            // the saved one; Save after Run then keeps it.
            AppConfig.Load();
            Application.Run(new DownloadForm(args));
            AppConfig.Save();
        }
    }
}
