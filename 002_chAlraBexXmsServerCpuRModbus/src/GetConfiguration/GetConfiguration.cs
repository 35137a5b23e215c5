using System.Net;

namespace ch.AlraBex.Xms.Server.CpuR.Modbus.GetConfiguration
{
    /// <summary>
    /// Reads the configuration file from the card; any status other than Success is raised as a
    /// ModbusException carrying the card's status and its reply decoded as text.
    /// </summary>
    public static class GetConfiguration
    {
        /// <summary>
        /// Gets the CPU-R configuration file using modbus protocol.
        /// </summary>
        /// <param name="ipAddress">CPU-R IPv4 address.</param>
        /// <returns>The CPU-R configuration file content.</returns>
        public static string Execute(IPAddress ipAddress)
        {
            var request = new GetConfigurationModbusRequest();
            var response = request.Execute(ipAddress);
            switch (response.Status)
            {
                case ModbusStatus.Success:
                    {
                        return response.FileContent;
                    }
                default:
                    {
                        throw new ModbusException(response.Status, response.ReturnedData);
                    }
            }
        }
    }
}
