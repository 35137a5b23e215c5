using System.Net.Sockets;

namespace ch.AlraBex.Xms.Server.CpuR.Modbus.GetConfiguration
{
    /// <summary>
    /// Modbus request to read the CPU-R configuration.
    /// </summary>
    internal class GetConfigurationModbusRequest : ModbusRequest<GetConfigurationModbusResponse>
    {
        /// <summary>
        /// Sent as UTF-8 followed by a null byte, so the card receives 11 bytes.
        /// </summary>
        private const string COMMAND_NAME = "readConfig";

        /// <summary> Gets the name of the command. </summary>
        protected override string CommandName { get { return COMMAND_NAME; } }

        /// <summary> Gets the size of the data sent by the request. </summary>
        protected override int DataSize { get { return 0; } }

        /// <summary> Gets the data sent by the request. </summary>
        /// <param name="connectedSocket">The connected socket.</param>
        protected override void SendData(Socket connectedSocket)
        {
            // Sends zero bytes, which matches the DataSize of 0.
            connectedSocket.Send(new byte[] { });
        }

        /// <summary>
        /// Creates a response.
        /// </summary>
        /// <param name="data">The data returned by the request.</param>
        /// <param name="status">The status returned by the request.</param>
        /// <returns>The response.</returns>
        protected override GetConfigurationModbusResponse CreateResponse(byte[] data, ModbusStatus status)
        {
            return new GetConfigurationModbusResponse(data, status);
        }
    }
}
