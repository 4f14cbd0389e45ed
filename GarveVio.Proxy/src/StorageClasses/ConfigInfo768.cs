namespace GarveVio.Proxy.StorageClasses
{
    /// <summary>
    /// Firmware 768 and later: the 524 layout with the node type (a FirmwareNodeType value) in
    /// bits 13 to 15.
    /// </summary>
    public class ConfigInfo768 : ConfigInfo524
    {
        public ConfigInfo768(ushort value) : base(value)
        {
        }

        public override FirmwareNodeType GetFirmwareNodeType()
        {
            return (FirmwareNodeType)GetBits(13, 3);
        }
    }
}
