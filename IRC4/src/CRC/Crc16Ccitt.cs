/*
 * Computes a table-driven, MSB-first 16-bit CRC with polynomial 0x1021 and a start value of zero,
 * and returns it either as a number or as two big-endian bytes; char input is cut down to its low
 * bytes before hashing.
 */
namespace IRC4.CRC
{
    public class Crc16Ccitt
    {
        ushort[] table = new ushort[256];
        ushort initialValue = 0x0000;
        const ushort poly = 0x1021;

        public Crc16Ccitt()
        {
            ushort temp, a;

            for (int i = 0; i < table.Length; ++i)
            {
                temp = 0;
                a = (ushort)(i << 8);

                for (int j = 0; j < 8; ++j)
                {
                    // Each entry is the register after the byte value, placed in the high byte,
                    // has gone through eight steps of polynomial division.
                    if (((temp ^ a) & 0x8000) != 0)
                    {
                        temp = (ushort)((temp << 1) ^ poly);
                    }
                    else
                    {
                        temp <<= 1;
                    }
                    a <<= 1;
                }
                table[i] = temp;
            }
        }

        public ushort ComputeChecksum(byte[] bytes)
        {
            ushort crc = this.initialValue;
            for (int i = 0; i < bytes.Length; ++i)
            {
                // The register's high byte XOR the input byte indexes the table; an empty array
                // returns 0.
                crc = (ushort)((crc << 8) ^ table[((crc >> 8) ^ (0xff & bytes[i]))]);
            }
            return crc;
        }

        public byte[] ComputeChecksumBytes(byte[] bytes)
        {
            ushort crc = ComputeChecksum(bytes);
            byte[] result = new byte[2];
            result[0] = (byte)(crc >> 8);
            result[1] = (byte)(crc & 0xff);
            return result;
        }

        public byte[] ComputeChecksumBytes(char[] chars)
        {
            byte[] dummy = new byte[chars.Length];
            for (int i = 0; i < chars.Length; i++)
                dummy[i] = (byte)(chars[i] & 0xFF);
            return ComputeChecksumBytes(dummy);
        }
    }
}
