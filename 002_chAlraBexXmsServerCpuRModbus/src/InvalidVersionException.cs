using System;

namespace ch.AlraBex.Xms.Server.CpuR.Modbus
{
    /// <summary>
    /// Thrown when the card speaks another version of the modbus protocol than the driver.
    /// </summary>
    [Serializable]
    public class InvalidVersionException : ApplicationException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidVersionException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        public InvalidVersionException(string message) : base(message) { }
    }
}
