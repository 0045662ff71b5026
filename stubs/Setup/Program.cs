// Stand-in for a package's setup (Setup.exe) and uninstaller (the same program copied as
// Uninstall.exe). It installs nothing: it records its arguments in setup.log in its working
// directory; as setup it adds one Uninstall registry entry (DisplayName = the folder's name) for
// each folder under its working directory, 200 ms apart, and as Uninstall.exe it removes them the
// same way. It waits 200 ms before the first, so that a caller's first look comes before it.
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace Setup
{
    static class Program
    {
        const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        static void Main(string[] args)
        {
            string self = Path.GetFileName(Assembly.GetEntryAssembly().Location);
            bool uninstall = string.Equals(self, "Uninstall.exe", StringComparison.OrdinalIgnoreCase);
            File.AppendAllText("setup.log", self + " " + string.Join(" ", args) + Environment.NewLine);
            string[] folders = Directory.GetDirectories(Directory.GetCurrentDirectory());
            Array.Sort(folders, StringComparer.Ordinal);
            System.Threading.Thread.Sleep(200);
            foreach (string folder in folders)
            {
                string name = Path.GetFileName(folder);
                if (uninstall)
                {
                    Registry.LocalMachine.DeleteSubKeyTree(UninstallKey + "\\" + name, false);
                }
                else
                {
                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey(UninstallKey + "\\" + name))
                    {
                        key.SetValue("DisplayName", name);
                    }
                }
                Console.WriteLine((uninstall ? "removed " : "added ") + name);
                System.Threading.Thread.Sleep(200);
            }
        }
    }
}
