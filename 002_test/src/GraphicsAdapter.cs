using System;
using System.Management;
using System.IO;
using Microsoft.Win32;
using System.Text;

namespace test
{
    /// <summary>
    /// Queries WMI for every video controller, prints each one's details and appends them as one
    /// section to the shared log.
    /// </summary>
    class GraphicsAdapter
    {
        ManagementObjectSearcher _searcherVideo;
        private StreamWriter _stream;
        private StringBuilder _builder;

        public GraphicsAdapter()
        {
        }

        public void WriteInFile()
        {
            _searcherVideo = new ManagementObjectSearcher("root\\CIMV2", "Select * From Win32_VideoController");
            _builder = new StringBuilder();

            Console.WriteLine("** GRAPHICS ADAPTER(S) **");

            //Find key in the register
            string AMD = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\amdkmdag", "Catalyst_Version", "unknow");
            Console.WriteLine("Catalyst Driver Version: " + AMD);
            _builder.AppendLine("Catalyst Driver Version: " + AMD);
            

            // Each adapter adds its own block of lines, so a machine with two cards gets two
            // consecutive blocks under one header.
            foreach (ManagementObject queryObj in _searcherVideo.Get())
            {

                Console.WriteLine("Name: " + queryObj["Name"]);
                _builder.AppendLine("Name: " + queryObj["Name"]);

                Console.WriteLine("Chipset manufacturer: " + queryObj["AdapterCompatibility"]); // manufacturer
                _builder.AppendLine("Chipset manufacturer: " + queryObj["AdapterCompatibility"]); // manufacturer

                // AdapterRAM is printed raw, as a byte count with no unit conversion.
                Console.WriteLine("Video RAM: " + queryObj["AdapterRAM"]); // ram gpu
                _builder.AppendLine("Video RAM: " + queryObj["AdapterRAM"]); // ram gpu

                Console.WriteLine("Driver version: " + queryObj["DriverVersion"]); // driver version
                _builder.AppendLine("Driver version: " + queryObj["DriverVersion"]); // driver version

                Console.WriteLine("ID: " + queryObj["PNPDeviceID"]); // device id
                _builder.AppendLine("ID: " + queryObj["PNPDeviceID"]); // device id

                Console.WriteLine("Status: " + queryObj["Status"]); // status
                _builder.AppendLine("Status: " + queryObj["Status"]); // status
            }

            // Append mode matters: Main has already truncated the file, and each section adds to
            // it. The builder is only flushed here, so if WMI throws earlier, this section never
            // reaches the log.
            using (_stream = new StreamWriter("chant_noir_log.txt", true, Encoding.UTF8))
            {
                _stream.WriteLine("** GRAPHICS ADAPTER(S) **");
                _stream.Write(_builder.ToString());
            }
        }

    }
}
