namespace ch.AlraBex.Xms.Server.CpuR.Modbus
{
    /// <summary>
    /// The values are the 4-byte status codes sent by the card at the end of each reply; the gap
    /// between 0x04 and 0x0A is part of the card's numbering.
    /// </summary>
    public enum ModbusStatus
    {
        /// <summary>
        /// Command execution successfull.
        /// </summary>
        Success = 0x00,

        /// <summary>
        /// Socket read error.
        /// </summary>
        SocketReadError = 0x01,

        /// <summary>
        /// Command too big.
        /// </summary>
        CmdTooBig = 0x02,

        /// <summary>
        /// Command is invalid.
        /// </summary>
        InvalidCommand = 0x03,

        /// <summary>
        /// Command received an unexpected argument.
        /// </summary>
        UnexpectedArgument = 0x04,

        /// <summary>
        /// Error when parsing XML file.
        /// </summary>
        ParsingError = 0x0A,

        /// <summary>
        /// SYNC error when parsing XML.
        /// </summary>
        SyncError = 0x0B,

        /// <summary>
        /// Error when renaming a file.
        /// </summary>
        RenameError = 0x0C,

        /// <summary>
        /// File containing can't be found by CPU-R
        /// </summary>
        FileNotFound = 0x0D
    }
}
