using System;
using System.Management;
using System.IO;
using System.Diagnostics;
using System.Text;

namespace test
{
    class Program
    {

        /// <summary>
        /// Sections land in the log in the order of these calls, because every class appends to the
        /// same file.
        /// </summary>
        public static void Main(string[] args)
        {
            // Create the file or empty it if it exists.
            using (StreamWriter stream = new StreamWriter("chant_noir_log.txt", false, Encoding.UTF8))
            {
            }

            //Call each class and method
            GraphicsAdapter g = new GraphicsAdapter();
            g.WriteInFile();

            ProcessorInfo p = new ProcessorInfo();
            p.WriteInFile();

            Osinfo o = new Osinfo();
            o.WriteInFile();

            Console.Write("Press any key to continue . . . ");
            //Open the log file with its default program
            Process.Start("chant_noir_log.txt");
        }
    }
}
