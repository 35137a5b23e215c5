using System.Text;

namespace ch.AlraBex.Xms.Server.CpuR.Modbus.GetConfiguration
{
    /// <summary>
    /// Modbus Configuration Response returned by the card.
    /// </summary>
    internal class GetConfigurationModbusResponse : ModbusResponse
    {
        /// <summary>
        /// Gets the configuration file.
        /// </summary>
        public string FileContent { get { return m_fileContent; } }
        /// <summary>
        /// Holds the same UTF-8 decoding of the data as ReturnedData, and is kept only for the
        /// Success path.
        /// </summary>
        private string m_fileContent;

        /// <summary>
        /// Initializes a new instance of the <see cref="GetConfigurationModbusResponse"/> class.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="status"></param>
        public GetConfigurationModbusResponse(byte[] data, ModbusStatus status) : base(data, status)
        {
            m_fileContent = Encoding.UTF8.GetString(data);
        }
    }
}
