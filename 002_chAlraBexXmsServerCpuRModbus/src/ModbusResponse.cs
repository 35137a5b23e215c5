using System.Text;

namespace ch.AlraBex.Xms.Server.CpuR.Modbus
{
    /// <summary>
    /// Base for replies from the card: a status plus the returned bytes decoded as UTF-8 text,
    /// which becomes the message of a ModbusException on failure.
    /// </summary>
    internal abstract class ModbusResponse
    {
        /// <summary>
        /// Gets or sets the modbus status.
        /// </summary>
        public ModbusStatus Status { get; private set; }

        /// <summary>
        /// Gets or sets the data returned from the card.
        /// </summary>
        public string ReturnedData { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModbusResponse"/> class.
        /// </summary>
        /// <param name="data">The data returned from the card.</param>
        /// <param name="status">The modbus status.</param>
        protected ModbusResponse(byte[] data, ModbusStatus status)
        {
            Status = status;
            // The card's bytes are decoded as UTF-8 whatever the status, so error replies can also
            // be read as text.
            ReturnedData = Encoding.UTF8.GetString(data);
        }
    }
}
