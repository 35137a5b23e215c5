using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ch.AlraBex.Xms.Server.CpuR.Modbus
{
    /// <summary>
    /// Modbus request to connect to a CPU-R,
    /// send configurations and commands to execute on the device
    /// and receive the result of those commands.
    /// </summary>
    /// <typeparam name="TModbusResponse">Response associated with the request.</typeparam>
    internal abstract class ModbusRequest<TModbusResponse> where TModbusResponse : ModbusResponse
    {
        private const int SOCKET_TIMEOUT_MS = 120000;
        private const int CURRENT_PROTOCOL_VERSION = 1;
        public const int PORT_NUMBER = 16002;
        private const char NULL_CHAR = (char)0;
        private const int RECEIVE_BUFFER_SIZE = 8192;

        private Socket m_socket;
        private Encoding m_encoding = new UTF8Encoding();

        /// <summary>
        /// Gets the name of the command to execute.
        /// </summary>
        protected abstract string CommandName { get; }

        /// <summary>
        /// Gets the size to send with the request.
        /// </summary>
        protected abstract int DataSize { get; }

        /// <summary>
        /// Sends data to the connected socket.
        /// </summary>
        /// <param name="connectedSocket">The socket where the data will be sent.</param>
        protected abstract void SendData(Socket connectedSocket);

        /// <summary>
        /// Creates the response.
        /// </summary>
        /// <param name="data">The data data returned by the request.</param>
        /// <param name="status">The modbus status.</param>
        /// <returns>The response.</returns>
        protected abstract TModbusResponse CreateResponse(byte[] data, ModbusStatus status);

        /// <summary>
        /// Executes the request that connect the card and get the data from it.
        /// </summary>
        /// <returns>The response sent by the card.</returns>
        /// <exception cref="InvalidVersionException">The protocol version
        /// differs between the card, and the driver.</exception>
        public TModbusResponse Execute(IPAddress ipAddress)
        {
            try
            {
                Connect(ipAddress);
                int version;
                // The card sends its protocol version first, before any command, so a mismatch
                // stops the exchange before anything is written to the card.
                if ((version = ReadInteger()) != CURRENT_PROTOCOL_VERSION)
                {
                    throw new InvalidVersionException(string.Format(
                        "The version supported by the driver is the version {0} of the modbus protocol. " +
                        "The card version is {1}.", CURRENT_PROTOCOL_VERSION, version));
                }

                // The size sent is the byte count of the encoded name plus its terminating null,
                // not the character count, so it matches exactly what SendCommand writes.
                var commandNameSize = m_encoding.GetByteCount(CommandName + NULL_CHAR);
                SendSize(commandNameSize);
                SendCommand();

                // Each size goes out as a 4-byte big-endian integer followed by exactly that many
                // bytes; if SendData writes more or fewer bytes than DataSize, the stream falls
                // out of step.
                SendSize(DataSize);
                SendData(m_socket);

                // The reply comes as a size, then that many data bytes, then a 4-byte status, in
                // that order.
                int returnedDataSize = ReadInteger();
                if (returnedDataSize < 0)
                {
                    throw new InvalidOperationException("The card did send an invalid data size");
                }
                var returnedData = Read(returnedDataSize);

                ModbusStatus status;
                try
                {
                    // Any integer is accepted here; a value with no named ModbusStatus still ends
                    // up as a status other than Success.
                    status = (ModbusStatus)ReadInteger();
                }
                catch (SocketException)
                {
                    // Didn't receive a status. => Timeout.
                    throw;
                }
                catch (Exception)
                {
                    // Invalid response (sync problem?)
                    throw new InvalidOperationException("The card did send an invalid status");
                }

                return CreateResponse(returnedData, status);
            }
            finally
            {
                // Runs even when Connect fails or the version check throws, so the socket is
                // always closed.
                Disconnect();
            }
        }

        private void Connect(IPAddress ipAddress)
        {
            m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Only receives time out, after 120 s; sends and the connect itself use the socket
            // defaults.
            m_socket.ReceiveTimeout = SOCKET_TIMEOUT_MS;
            var endPoint = new IPEndPoint(ipAddress, PORT_NUMBER);

            m_socket.Connect(endPoint);
        }

        private void Disconnect()
        {
            // m_socket is null only if the Socket constructor itself failed on the first call.
            if (m_socket != null)
            {
                // A socket whose connect failed is only closed, so the connect error is the one
                // raised.
                if (m_socket.Connected)
                {
                    m_socket.Disconnect(reuseSocket: false);
                }
                m_socket.Close();
            }
        }

        private byte[] Read(int size)
        {
            if (size < 0)
            {
                throw new ArgumentOutOfRangeException("size");
            }

            using (var stream = new MemoryStream())
            {
                // The buffer is capped at 8192 bytes, so a large reply is read in chunks; a size
                // of 0 returns an empty array without reading.
                var buffer = new byte[Math.Min(size, RECEIVE_BUFFER_SIZE)];
                int received = 0;
                while (received < size)
                {
                    int chunk = m_socket.Receive(buffer, 0, Math.Min(buffer.Length, size - received), SocketFlags.None);
                    // Receive returns 0 when the peer closes the connection, so a short reply ends
                    // in a SocketException instead of a loop that never ends.
                    if (chunk == 0)
                    {
                        throw new SocketException((int)SocketError.ConnectionReset);
                    }
                    stream.Write(buffer, 0, chunk);
                    received += chunk;
                }

                return stream.ToArray();
            }
        }

        private int ReadInteger()
        {
            var data = Read(sizeof(int));
            // The card sends integers big-endian; for example, bytes 00 00 00 01 become 1.
            return IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0));
        }

        protected void Send(byte[] data)
        {
            int sent = 0;
            // Send may write only part of the buffer, so this loops until every byte has been
            // sent.
            do
            {
                sent += m_socket.Send(data, sent, data.Length - sent, SocketFlags.None);
            }
            while (sent < data.Length);
        }

        private void SendSize(int size)
        {
            Send(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(size)));
        }

        private void SendCommand()
        {
            Send(m_encoding.GetBytes(CommandName + NULL_CHAR));
        }
    }
}
