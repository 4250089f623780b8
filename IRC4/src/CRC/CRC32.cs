/*
 * Computes a table-driven, bit-reflected CRC-32. The constructor builds a 256-entry table from the
 * reversed polynomial, and ComputeChecksum folds each byte into a register that starts at all ones
 * and is inverted at the end.
 */
namespace IRC4.CRC
{
    public class CRC32
    {
        private uint[] table;

        public uint ComputeChecksum(byte[] bytes)
        {
            uint crc = 0xffffffff;
            for (int i = 0; i < bytes.Length; ++i)
            {
                // The low register byte XOR the input byte picks the table entry; an empty array
                // returns ~0xffffffff, which is 0.
                byte index = (byte)(((crc) & 0xff) ^ bytes[i]);
                crc = (uint)((crc >> 8) ^ table[index]);
            }
            return ~crc;
        }

        public CRC32()
        {
            uint poly = 0xedb88320;
            table = new uint[256];
            uint temp = 0;

            for (uint i = 0; i < table.Length; ++i)
            {
                temp = i;
                for (uint j = 8; j > 0; --j)
                {
                    if ((temp & 1) == 1)
                    {
                        temp = (uint)((temp >> 1) ^ poly);
                    }
                    else
                    {
                        temp >>= 1;
                    }
                }
                table[i] = temp;
            }
        }
    }
}
