/*
 * Holds one device setup block as moved by getSetupInfo and setSetupInfo; setupDataLen counts the
 * bytes of setupData that matter, and the last two of those carry a CRC.
 */
using System;
using System.Collections.Generic;

namespace _1258_Manager
{
#region PUBLIC DATATYPES
    public class SetupInfo
    {
        public ushort setupDataLen;
        public uint snr;
        public List<byte> setupData = new List<byte>();
        public byte[] SWversion = new byte[4];      // remains version when uploading and version in uploaded file when downloading

        public bool isCrcValid()
        {
            byte[] buf = setupData.ToArray();
            if (setupDataLen >= 2)  // check CRC
            {
                // Example: setupDataLen 100 reads the stored CRC from bytes 98–99 in machine byte
                // order and compares it with crc16.calcCRC16 given the buffer and length 98;
                // lengths under 2 always fail.
                ushort crc = BitConverter.ToUInt16(buf, setupDataLen - 2);
                ushort calcCrc = crc16.calcCRC16(buf, setupDataLen - 2);
                if (calcCrc == crc)
                {
                    return true;
                }
            }
            return false;
        }
    }
    #endregion
}
