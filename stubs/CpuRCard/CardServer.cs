// Stand-in for the CPU-R card (a device that cannot be had here): a TCP server on loopback at the
// library's port, speaking the protocol that ModbusRequest writes and reads. It keeps the card's
// configuration in a file: readConfig returns that file, writeConfig stores well-formed XML in it.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using ch.AlraBex.Xms.Server.CpuR.Modbus;
using ch.AlraBex.Xms.Server.CpuR.Modbus.SetConfiguration;

namespace CpuRCard
{
    /// <summary>
    /// Serves one request per connection, as the library opens one connection per request.
    /// </summary>
    public class CardServer : IDisposable
    {
        public const int PROTOCOL_VERSION = 1;

        private readonly string m_configurationPath;
        private readonly int m_protocolVersion;
        private readonly TcpListener m_listener;

        public CardServer(string configurationPath, int protocolVersion = PROTOCOL_VERSION)
        {
            m_configurationPath = configurationPath;
            m_protocolVersion = protocolVersion;
            m_listener = new TcpListener(IPAddress.Loopback, SetConfiguration.PortNumber);
            m_listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            m_listener.Start();
            new Thread(Run) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            m_listener.Stop();
        }

        private void Run()
        {
            while (true)
            {
                Socket client;
                try
                {
                    client = m_listener.AcceptSocket();
                }
                catch (Exception)
                {
                    // The listener was stopped.
                    return;
                }
                using (var stream = new NetworkStream(client, ownsSocket: true))
                {
                    try
                    {
                        Serve(stream);
                    }
                    catch (IOException)
                    {
                        // The driver went away in the middle of a request (e.g. after a version
                        // mismatch).
                    }
                }
            }
        }

        private void Serve(Stream stream)
        {
            WriteInteger(stream, m_protocolVersion);
            var command = Encoding.UTF8.GetString(Read(stream, ReadInteger(stream))).TrimEnd('\0');
            var data = Read(stream, ReadInteger(stream));

            ModbusStatus status;
            byte[] reply = Execute(command, data, out status);
            WriteInteger(stream, reply.Length);
            stream.Write(reply, 0, reply.Length);
            WriteInteger(stream, (int)status);
        }

        private byte[] Execute(string command, byte[] data, out ModbusStatus status)
        {
            status = ModbusStatus.Success;
            switch (command)
            {
                case "readConfig":
                    if (!File.Exists(m_configurationPath))
                    {
                        status = ModbusStatus.FileNotFound;
                        return Encoding.UTF8.GetBytes("No configuration is stored on the card.");
                    }
                    return File.ReadAllBytes(m_configurationPath);
                case "writeConfig":
                    try
                    {
                        using (var reader = XmlReader.Create(new MemoryStream(data)))
                        {
                            while (reader.Read()) { }
                        }
                    }
                    catch (XmlException e)
                    {
                        status = ModbusStatus.ParsingError;
                        return Encoding.UTF8.GetBytes(e.Message);
                    }
                    File.WriteAllBytes(m_configurationPath, data);
                    return new byte[0];
                default:
                    status = ModbusStatus.InvalidCommand;
                    return Encoding.UTF8.GetBytes("Unknown command: " + command);
            }
        }

        private static byte[] Read(Stream stream, int size)
        {
            var data = new byte[size];
            for (int read = 0, chunk; read < size; read += chunk)
            {
                if ((chunk = stream.Read(data, read, size - read)) == 0)
                {
                    throw new IOException("The connection was closed.");
                }
            }
            return data;
        }

        private static int ReadInteger(Stream stream)
        {
            return IPAddress.NetworkToHostOrder(BitConverter.ToInt32(Read(stream, sizeof(int)), 0));
        }

        private static void WriteInteger(Stream stream, int value)
        {
            stream.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(value)), 0, sizeof(int));
        }
    }
}
