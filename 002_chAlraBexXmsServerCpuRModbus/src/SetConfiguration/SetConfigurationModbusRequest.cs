/*
 * Uploads a configuration file to the card under the writeConfig command: the base request sends
 * the command name, then this file's length as the data size, then calls SendData to stream the
 * file's bytes.
 */
using System;
using System.IO;
using System.Net.Sockets;

namespace ch.AlraBex.Xms.Server.CpuR.Modbus.SetConfiguration
{
    /// <summary>
    /// Sends data as configuration files to the card.
    /// </summary>
    internal class SetConfigurationModbusRequest : ModbusRequest<SetConfigurationModbusResponse>
    {
        private const string COMMAND_NAME = "writeConfig";
        private FileInfo m_configurationFile;

        protected override string CommandName { get { return COMMAND_NAME; } }

        /// <summary>
        /// The card is told this many bytes follow, so it must equal what SendData streams next.
        /// </summary>
        protected override int DataSize { get { return (int)m_configurationFile.Length; } }

        public SetConfigurationModbusRequest(FileInfo configurationFile)
        {
            // Checked here so a missing file fails before any connection is opened.
            if (!configurationFile.Exists)
            {
                throw new ArgumentException("The configuration file does not exists.", "configurationFile");
            }
            m_configurationFile = configurationFile;
        }

        protected override void SendData(Socket connectedSocket)
        {
            // Streams the file's whole content over the connected socket.
            connectedSocket.SendFile(m_configurationFile.FullName);
        }

        protected override SetConfigurationModbusResponse CreateResponse(byte[] data, ModbusStatus status)
        {
            return new SetConfigurationModbusResponse(data, status);
        }
    }
}
