using System.IO;
using System.Net;

namespace ch.AlraBex.Xms.Server.CpuR.Modbus.SetConfiguration
{
    /// <summary>
    /// Writes a configuration file to the card; it returns normally only when the card answers with
    /// Success.
    /// </summary>
    public static class SetConfiguration
    {
        /// <summary>
        /// Gets the CPU-R port number used to connect over modbus protocol.
        /// </summary>
        public static int PortNumber { get { return ModbusRequest<SetConfigurationModbusResponse>.PORT_NUMBER; } }

        /// <summary>
        /// Sets the CPU-R configuration file using modbus protocol.
        /// </summary>
        /// <param name="file">The file containing the configuration.</param>
        /// <param name="ipAddress">CPU-R IPv4 address.</param>
        public static void Execute(FileInfo file, IPAddress ipAddress)
        {
            var request = new SetConfigurationModbusRequest(file);
            var response = request.Execute(ipAddress);
            switch (response.Status)
            {
                case ModbusStatus.Success:
                    {
                        break;
                    }
                default:
                    {
                        throw new ModbusException(response.Status, response.ReturnedData);
                    }
            }
        }
    }
}
