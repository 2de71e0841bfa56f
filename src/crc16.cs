/*
 * Computes a 16-bit CRC bit by bit over the first length bytes of data, so length may be shorter
 * than the array.
 */
namespace _1258_Manager
{
    /// <summary>
    /// CRC-16/CCITT-FALSE: polynomial 0x1021, start value 0xFFFF, no reflection, no final XOR.
    /// </summary>
    public class crc16
    {
        public static ushort calcCRC16(byte[] data, int length)
        {
            // With length 0 the loop never runs and 0xFFFF is returned.
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= (ushort)(data[i] << 8);
                for (int bit = 0; bit < 8; bit++)
                {
                    // A set top bit is shifted out and the polynomial folded in.
                    if ((crc & 0x8000) != 0)
                    {
                        crc = (ushort)((crc << 1) ^ 0x1021);
                    }
                    else
                    {
                        crc = (ushort)(crc << 1);
                    }
                }
            }
            return crc;
        }
    }
}
