using System;
using System.Management;
using System.IO;
using System.Text;

namespace test
{
    /// <summary>
    /// Collects the machine model, processor and firmware details from three WMI classes into one
    /// log section.
    /// </summary>
    class ProcessorInfo
    {
        ManagementObjectSearcher _searcherProc;
        private StreamWriter _stream;
        private StringBuilder _builder;

        public void WriteInFile()
        {
            _builder = new StringBuilder();

            Console.WriteLine("** PROCESSOR, NOTEBOOK AND BIOS INFO **");

            // The searcher field is reassigned for each query; only the last one remains
            // referenced after this method.
            _searcherProc = new ManagementObjectSearcher("root\\CIMV2", "Select * From Win32_ComputerSystemProduct");
            foreach (ManagementObject queryObj in _searcherProc.Get())
            {
                Console.WriteLine("PC name: " + queryObj["Name"]);
                _builder.AppendLine("PC name: " + queryObj["Name"]);
            }

            _searcherProc = new ManagementObjectSearcher("root\\CIMV2", "Select * From Win32_Processor");
            // Multi-socket machines return one Win32_Processor row per socket, so the name can
            // repeat.
            foreach (ManagementObject queryObj in _searcherProc.Get())
            {   
                Console.WriteLine("Processor name: " + queryObj["Name"]);
                _builder.AppendLine("Processor name: " + queryObj["Name"]);
            }

            _searcherProc = new ManagementObjectSearcher("root\\CIMV2", "Select * From Win32_BIOS");
            foreach (ManagementObject queryObj in _searcherProc.Get())
            {

                Console.WriteLine("BIOS name: " + queryObj["Name"]);
                _builder.AppendLine("BIOS name: " + queryObj["Name"]);

                Console.WriteLine("BIOS manufacturer: " + queryObj["Manufacturer"]);
                _builder.AppendLine("BIOS manufacturer: " + queryObj["Manufacturer"]);

                // SMBIOSBIOSVersion is the firmware's own version string, shown alongside the Name
                // property.
                Console.WriteLine("BIOS version: " + queryObj["SMBIOSBIOSVersion"]);
                _builder.AppendLine("BIOS version: " + queryObj["SMBIOSBIOSVersion"]);
            }

            // Appends, like the other sections, so its position in the log follows the call order
            // in Main.
            using (_stream = new StreamWriter("chant_noir_log.txt", true, Encoding.UTF8))
            {
                _stream.WriteLine("** PROCESSOR, NOTEBOOK AND BIOS INFO **");
                _stream.Write(_builder.ToString());
                _stream.Close();
            }
        }
    }
}
