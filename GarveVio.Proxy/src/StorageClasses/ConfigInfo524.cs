namespace GarveVio.Proxy.StorageClasses
{
    /// <summary>
    /// Firmware 524 to 767: the original layout with the 900 MHz radio flag in bit 12.
    /// </summary>
    public class ConfigInfo524 : ConfigInfoOriginal
    {
        public ConfigInfo524(ushort value) : base(value)
        {
        }

        public override bool Hz900 { get => GetBits(12, 1) != 0; set => SetBits(12, 1, value ? 1u : 0u); }
    }
}
