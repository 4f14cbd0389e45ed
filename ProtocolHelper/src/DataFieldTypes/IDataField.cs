/*
 * Contract for fixed-length wire fields that write or read themselves at a shared, advancing
 * offset.
 */
namespace ProtocolHelper.DataFieldTypes
{
    public interface IDataField
    {
        uint Length { get; }
        bool BigEndian { get; set; }
        void Pack(byte[] array, ref uint offset);
        void UnPack(byte[] array, ref uint offset);
    }
}
