using System;
using System.Management;
using System.IO;
using System.Text;

namespace test
{
    /// <summary>
    /// Writes the operating system name, version and architecture as the last log section.
    /// </summary>
    class Osinfo
    {
        ManagementObjectSearcher _searcherOs;
        private StreamWriter _stream;
        private StringBuilder _builder;

        public void WriteInFile()
        {
            _searcherOs = new ManagementObjectSearcher("root\\CIMV2", "Select * From Win32_OperatingSystem");
            _builder = new StringBuilder();

            Console.WriteLine("** OS INFO **");

            //Create a string for store the OS name
            string os;

            foreach (ManagementObject queryObj in _searcherOs.Get())
            {
                // Name holds the display name followed by '|' and further fields.
                os = (string)queryObj["Name"];
                //Indexof('|') cut the useless part of the string for have just the name of the OS
                os = os.Substring(0, os.IndexOf('|'));

                Console.WriteLine("OS: " + os);
                _builder.AppendLine("OS: " + os);

                Console.WriteLine("Version: " + queryObj["Version"]);
                _builder.AppendLine("Version: " + queryObj["Version"]);

                Console.WriteLine("Architecture: " + queryObj["OSArchitecture"]);
                _builder.AppendLine("Architecture: " + queryObj["OSArchitecture"]);
            }

            // Appends after the sections already written by the earlier classes.
            using (_stream = new StreamWriter("chant_noir_log.txt", true, Encoding.UTF8))
            {
                _stream.WriteLine("** OS INFO ** ");
                _stream.Write(_builder.ToString());
                _stream.Close();
            }
        }
    }
}
