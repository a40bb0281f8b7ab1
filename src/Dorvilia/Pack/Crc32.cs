namespace Dorvilia.Pack
{
    /// <summary>
    /// The standard CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320). AddData may be called
    /// more than once; Crc32Value is the checksum of all the data added so far.
    /// </summary>
    public class Crc32
    {
        private static readonly uint[] _table = CreateTable();

        private uint _crc = 0xFFFFFFFF;

        public uint Crc32Value => ~_crc;

        public void AddData(byte[] data)
        {
            foreach (byte b in data)
            {
                _crc = _table[(_crc ^ b) & 0xFF] ^ (_crc >> 8);
            }
        }

        private static uint[] CreateTable()
        {
            var table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint value = i;
                for (int bit = 0; bit < 8; bit++)
                {
                    value = (value & 1) != 0 ? 0xEDB88320 ^ (value >> 1) : value >> 1;
                }
                table[i] = value;
            }
            return table;
        }
    }
}
