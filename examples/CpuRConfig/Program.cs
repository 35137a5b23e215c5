// Reads or writes a CPU-R card's configuration:
//   CpuRConfig.exe get <ip>
//   CpuRConfig.exe set <file> <ip>
using System;
using System.IO;
using System.Net;
using ch.AlraBex.Xms.Server.CpuR.Modbus;
using ch.AlraBex.Xms.Server.CpuR.Modbus.GetConfiguration;
using ch.AlraBex.Xms.Server.CpuR.Modbus.SetConfiguration;

namespace CpuRConfig
{
    internal static class Program
    {
        /// <summary>
        /// Exit codes are 0 on success, 1 when the card answers with a ModbusException, and 2 for
        /// wrong arguments.
        /// </summary>
        private static int Main(string[] args)
        {
            try
            {
                if (args.Length == 2 && args[0] == "get")
                {
                    Console.WriteLine(GetConfiguration.Execute(IPAddress.Parse(args[1])));
                    return 0;
                }
                if (args.Length == 3 && args[0] == "set")
                {
                    SetConfiguration.Execute(new FileInfo(args[1]), IPAddress.Parse(args[2]));
                    // The address is echoed as typed, together with the port the library connects
                    // to.
                    Console.WriteLine("Configuration written to {0}:{1}.", args[2], SetConfiguration.PortNumber);
                    return 0;
                }
                Console.Error.WriteLine("usage: CpuRConfig.exe get <ip> | set <file> <ip>");
                return 2;
            }
            catch (ModbusException e)
            {
                // Only card replies end up here; other exceptions leave Main unhandled.
                Console.Error.WriteLine("The card answered {0}: {1}", e.Status, e.Message);
                return 1;
            }
        }
    }
}
