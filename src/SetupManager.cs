using System;

namespace _1258_Manager
{
    /// <summary>
    /// Tells which setup layouts this program has a dialog for.
    /// </summary>
    public class SetupManager
    {
        /// <summary>
        /// Returns the layout version from bytes 0-1 of the block when its CRC is valid and a
        /// dialog exists for it: block 0 of 1258 layouts 1 to 9, block 0 of 1267 layout 1, block 1
        /// layout 1. Anything else returns 0.
        /// </summary>
        public static ushort versionSupported(SetupInfo setupInfo, int productID, int setupNumber)
        {
            if (!setupInfo.isCrcValid())
            {
                return 0;
            }
            ushort version = BitConverter.ToUInt16(setupInfo.setupData.ToArray(), 0);
            if (setupNumber == 0 && productID == HIDfunctions.MyProductID_1258 && version >= 1 && version <= 9)
            {
                return version;
            }
            if (setupNumber == 0 && productID == HIDfunctions.MyProductID_1267 && version == 1)
            {
                return version;
            }
            if (setupNumber == 1 && version == 1)
            {
                return version;
            }
            return 0;
        }
    }
}
