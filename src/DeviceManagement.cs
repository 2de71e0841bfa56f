using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace _1258_Manager
{
    /// <summary>
    /// Lists the device interfaces of a class and handles the device change notifications.
    /// </summary>
    internal class DeviceManagement
    {
        public const int DBT_DEVICEARRIVAL = 0x8000;
        public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;

        /// <summary>
        /// Fills devicePathName with the paths of the present interfaces of the class, from index
        /// 0, as far as the array reaches. Returns true when at least one was found.
        /// </summary>
        public bool FindDeviceFromGuid(Guid myGuid, ref string[] devicePathName)
        {
            bool deviceFound = false;
            IntPtr deviceInfoSet = DeviceManagementApiDeclarations.SetupDiGetClassDevs(ref myGuid, IntPtr.Zero, IntPtr.Zero, DeviceManagementApiDeclarations.DIGCF_PRESENT | DeviceManagementApiDeclarations.DIGCF_DEVICEINTERFACE);
            try
            {
                DeviceManagementApiDeclarations.SP_DEVICE_INTERFACE_DATA interfaceData = new DeviceManagementApiDeclarations.SP_DEVICE_INTERFACE_DATA();
                interfaceData.cbSize = Marshal.SizeOf(interfaceData);
                for (int memberIndex = 0; memberIndex < devicePathName.Length; memberIndex++)
                {
                    if (!DeviceManagementApiDeclarations.SetupDiEnumDeviceInterfaces(deviceInfoSet, IntPtr.Zero, ref myGuid, memberIndex, ref interfaceData))
                    {
                        break;
                    }
                    // The first call only tells the size of the detail structure.
                    int bufferSize = 0;
                    DeviceManagementApiDeclarations.SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref interfaceData, IntPtr.Zero, 0, ref bufferSize, IntPtr.Zero);
                    IntPtr detailData = Marshal.AllocHGlobal(bufferSize);
                    try
                    {
                        // cbSize is the size of the fixed part: a DWORD and one character, padded
                        // to 8 on 64-bit systems. The path follows the DWORD.
                        Marshal.WriteInt32(detailData, IntPtr.Size == 4 ? 4 + Marshal.SystemDefaultCharSize : 8);
                        if (DeviceManagementApiDeclarations.SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref interfaceData, detailData, bufferSize, ref bufferSize, IntPtr.Zero))
                        {
                            devicePathName[memberIndex] = Marshal.PtrToStringAuto(new IntPtr(detailData.ToInt64() + 4));
                            deviceFound = true;
                        }
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(detailData);
                    }
                }
            }
            finally
            {
                DeviceManagementApiDeclarations.SetupDiDestroyDeviceInfoList(deviceInfoSet);
            }
            return deviceFound;
        }

        /// <summary>
        /// Asks for WM_DEVICECHANGE messages about the interfaces of classGuid to be sent to the
        /// window formHandle.
        /// </summary>
        public bool RegisterForDeviceNotifications(string devicePathName, IntPtr formHandle, Guid classGuid, ref IntPtr deviceNotificationHandle)
        {
            DeviceManagementApiDeclarations.DEV_BROADCAST_DEVICEINTERFACE broadcastInterface = new DeviceManagementApiDeclarations.DEV_BROADCAST_DEVICEINTERFACE();
            int size = Marshal.SizeOf(broadcastInterface);
            broadcastInterface.dbcc_size = size;
            broadcastInterface.dbcc_devicetype = DeviceManagementApiDeclarations.DBT_DEVTYP_DEVICEINTERFACE;
            broadcastInterface.dbcc_classguid = classGuid;
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(broadcastInterface, buffer, false);
                deviceNotificationHandle = DeviceManagementApiDeclarations.RegisterDeviceNotification(formHandle, buffer, DeviceManagementApiDeclarations.DEVICE_NOTIFY_WINDOW_HANDLE);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            return deviceNotificationHandle != IntPtr.Zero;
        }

        public void StopReceivingDeviceNotifications(IntPtr deviceNotificationHandle)
        {
            DeviceManagementApiDeclarations.UnregisterDeviceNotification(deviceNotificationHandle);
        }

        /// <summary>
        /// True when the message's DEV_BROADCAST_DEVICEINTERFACE names mydevicePathName. The name
        /// is UTF-16 and fills the structure from offset 28 to dbch_size; case is ignored.
        /// </summary>
        public bool DeviceNameMatch(Message m, string mydevicePathName)
        {
            DeviceManagementApiDeclarations.DEV_BROADCAST_HDR header = (DeviceManagementApiDeclarations.DEV_BROADCAST_HDR)Marshal.PtrToStructure(m.LParam, typeof(DeviceManagementApiDeclarations.DEV_BROADCAST_HDR));
            if (header.dbch_devicetype != DeviceManagementApiDeclarations.DBT_DEVTYP_DEVICEINTERFACE)
            {
                return false;
            }
            int nameOffset = (int)Marshal.OffsetOf(typeof(DeviceManagementApiDeclarations.DEV_BROADCAST_DEVICEINTERFACE), "dbcc_name");
            string deviceName = Marshal.PtrToStringUni(new IntPtr(m.LParam.ToInt64() + nameOffset), (header.dbch_size - nameOffset) / 2).TrimEnd('\0');
            return string.Compare(deviceName, mydevicePathName, true) == 0;
        }
    }
}
