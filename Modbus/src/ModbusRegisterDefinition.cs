namespace Modbus
{
    /// <summary>
    /// Where a value lives: the slave address and its register address.
    /// </summary>
    public class ModbusRegisterDefinition
    {
        public ModbusRegisterDefinition(byte slaveAddress, ushort registerAddress)
        {
            SlaveAddress = slaveAddress;
            RegisterAddress = registerAddress;
        }

        public byte SlaveAddress { get; }

        public ushort RegisterAddress { get; }
    }
}
