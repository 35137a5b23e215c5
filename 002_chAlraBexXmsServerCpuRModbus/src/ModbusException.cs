using System;

namespace ch.AlraBex.Xms.Server.CpuR.Modbus
{
    /// <summary>
    /// Thrown when something wrong happens with modbus.
    /// </summary>
    [Serializable]
    public class ModbusException : ApplicationException
    {
        /// <summary>
        /// Gets the modbus status related to the exception.
        /// </summary>
        public ModbusStatus Status { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModbusException"/> class.
        /// </summary>
        /// <param name="status">The modbus status.</param>
        /// <param name="message">The exception message.</param>
        public ModbusException(ModbusStatus status, string message) : base(message)
        {
            // Keeps the card's status so that callers can branch on it; the message holds the
            // card's returned text.
            Status = status;
        }
    }
}
