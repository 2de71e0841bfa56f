using System;
using System.Runtime.InteropServices;

namespace _1258_Manager
{
    /// <summary>
    /// The HID device's attributes and capabilities, and its input and output reports.
    /// </summary>
    internal class Hid
    {
        public HidApiDeclarations.HIDP_CAPS Capabilities;
        public HidApiDeclarations.HIDD_ATTRIBUTES DeviceAttributes;

        /// <summary>
        /// Reads the report lengths and usage of the device. On failure the returned
        /// capabilities are all zero, which initHidStuff reports as not readable/writeable.
        /// </summary>
        public HidApiDeclarations.HIDP_CAPS GetDeviceCapabilities(int hidHandle)
        {
            HidApiDeclarations.HIDP_CAPS capabilities = new HidApiDeclarations.HIDP_CAPS();
            IntPtr preparsedData = IntPtr.Zero;
            if (HidApiDeclarations.HidD_GetPreparsedData(hidHandle, ref preparsedData) != 0)
            {
                HidApiDeclarations.HidP_GetCaps(preparsedData, ref capabilities);
                HidApiDeclarations.HidD_FreePreparsedData(preparsedData);
            }
            return capabilities;
        }

        /// <summary>
        /// Names the top-level collection by its usage page and usage.
        /// </summary>
        public string GetHIDUsage(HidApiDeclarations.HIDP_CAPS capabilities)
        {
            int usage = ((ushort)capabilities.UsagePage << 16) | (ushort)capabilities.Usage;
            switch (usage)
            {
                case 0x10002:
                    return "mouse";
                case 0x10006:
                    return "keyboard";
                default:
                    return "usage 0x" + usage.ToString("X8");
            }
        }

        /// <summary>
        /// Drops the input reports that are waiting in the driver's buffer.
        /// </summary>
        public bool FlushQueue(int hidHandle)
        {
            return HidApiDeclarations.HidD_FlushQueue(hidHandle) != 0;
        }

        public bool GetNumberOfInputBuffers(int hidHandle, ref int numberOfInputBuffers)
        {
            return HidApiDeclarations.HidD_GetNumInputBuffers(hidHandle, ref numberOfInputBuffers) != 0;
        }

        internal class OutputReport
        {
            public int lastErrorCode;

            /// <summary>
            /// Writes one whole output report, report ID first, on the (non-overlapped) write
            /// handle. On failure lastErrorCode holds the Win32 error.
            /// </summary>
            public bool Write(byte[] reportBuffer, int writeHandle)
            {
                int numberOfBytesWritten = 0;
                bool success = FileIOApiDeclarations.WriteFile(writeHandle, reportBuffer, reportBuffer.Length, ref numberOfBytesWritten, IntPtr.Zero);
                if (!success)
                {
                    lastErrorCode = Marshal.GetLastWin32Error();
                }
                return success;
            }
        }

        internal class InputReport
        {
            /// <summary>
            /// Reads one input report on the overlapped read handle into readBuffer. The read is
            /// cancelled when no report arrives within timeOut milliseconds, and success is false.
            /// A failed read also clears myDeviceDetected, so the next command searches again.
            /// </summary>
            public void Read(int readHandle, int hidHandle, int writeHandle, ref bool myDeviceDetected, ref byte[] readBuffer, ref bool success, int timeOut)
            {
                int numberOfBytesRead = 0;
                FileIOApiDeclarations.OVERLAPPED overlapped = new FileIOApiDeclarations.OVERLAPPED();
                IntPtr eventObject = FileIOApiDeclarations.CreateEvent(IntPtr.Zero, false, false, null);
                IntPtr nativeOverlapped = Marshal.AllocHGlobal(Marshal.SizeOf(overlapped));
                IntPtr nativeBuffer = Marshal.AllocHGlobal(readBuffer.Length);
                try
                {
                    overlapped.hEvent = eventObject;
                    Marshal.StructureToPtr(overlapped, nativeOverlapped, false);

                    success = FileIOApiDeclarations.ReadFile(readHandle, nativeBuffer, readBuffer.Length, ref numberOfBytesRead, nativeOverlapped);
                    if (!success && Marshal.GetLastWin32Error() != FileIOApiDeclarations.ERROR_IO_PENDING)
                    {
                        myDeviceDetected = false;
                        return;
                    }

                    int result = FileIOApiDeclarations.WaitForSingleObject(eventObject, timeOut);
                    if (result == FileIOApiDeclarations.WAIT_OBJECT_0)
                    {
                        Marshal.Copy(nativeBuffer, readBuffer, 0, readBuffer.Length);
                        success = true;
                    }
                    else
                    {
                        FileIOApiDeclarations.CancelIo(readHandle);
                        success = false;
                        if (result != FileIOApiDeclarations.WAIT_TIMEOUT)
                        {
                            myDeviceDetected = false;
                        }
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(nativeBuffer);
                    Marshal.FreeHGlobal(nativeOverlapped);
                    FileIOApiDeclarations.CloseHandle(eventObject.ToInt32());
                }
            }
        }
    }
}
