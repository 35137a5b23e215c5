/*
 * Holds only the base status and returned text; no other data is parsed.
 */
namespace ch.AlraBex.Xms.Server.CpuR.Modbus.SetConfiguration
{
    internal class SetConfigurationModbusResponse : ModbusResponse
    {
        public SetConfigurationModbusResponse(byte[] data, ModbusStatus status) : base(data, status) { }
    }
}
