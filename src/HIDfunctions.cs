/*
 * Talks to one USB HID device, matched by a vendor ID and one of two product IDs, through
 * fixed-size output and input reports. Every device command first calls initHidStuff. On the first
 * call it runs FindTheHid to open the device handles and read the report capabilities, and later
 * calls reuse them through the shared fields until OnDeviceChange sees the device removed. A
 * command sends an output report holding 0x55 0xAA, a command byte and its complement, then reads
 * one input report whose byte 1 must be USB_ACK. Firmware images and setup blocks are framed by
 * GetFirmware or GetSetup and sent in report-sized chunks, and the netinfo and setup replies
 * arrive as further reports sized by a count in the first reply.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace _1258_Manager
{
    public class HIDfunctions
    {
        #region combined stuff from other sources
        /// <summary>
        /// FindTheHid accepts a device only if it reports one of these two product IDs together
        /// with the expected vendor ID, and it turns the match into the unit name.
        /// </summary>
        public const short MyProductID_1258 = 1258; // 1258 device product ID
        public const short MyProductID_1267 = 1267; // 1267 device product ID
        /// <summary>
        /// Handle to the matched device, opened with zero access rights during the scan; it stays
        /// open after a match, is passed to every input report read and is closed in Shutdown.
        /// </summary>
        private int _HIDHandle;
        /// <summary>
        /// Separate handles to the same device path, with the read handle opened overlapped;
        /// initHidStuff refuses to continue while either of them is -1.
        /// </summary>
        private int _WriteHandle;
        private int _ReadHandle;
        /// <summary>
        /// Caches whether the scan found the device, and while it is true initHidStuff skips
        /// rescanning. FindTheHid resets it, a matching removal notice clears it, and it is passed
        /// by ref into every input report read.
        /// </summary>
        private bool _MyDeviceDetected;
        private DeviceManagement _MyDeviceManagement = new DeviceManagement();
        private Hid _MyHID = new Hid();
        /// <summary>
        /// Path of the matched device, kept so OnDeviceChange can tell whether a notice concerns
        /// this device and so notifications can be registered for it.
        /// </summary>
        private string _MyDevicePathName;
        private string HIDUsage;
        private IntPtr _DeviceNotificationHandle;
        /// <summary>
        /// The window handle last given to FindTheHid; initHidStuff passes it again when it has to
        /// rescan, so device notices keep going to the same window.
        /// </summary>
        private IntPtr WindowHandle;

        /// <summary>
        /// Holds the matched device's product ID after a successful FindTheHid.
        /// </summary>
        public short productID;

        /// <summary>
        /// Values of byte 1 of a reply report: USB_ACK means the command was taken, and
        /// programFirmware and setSetupInfo report USB_NACK as invalid file content.
        /// </summary>
        public const int USB_ACK = 6;
        public const int USB_NACK = 15;
        public const int USB_CANCEL = 24;
        /// <summary>
        /// Compared with byte 12 of a firmware file in GetFirmware; a match marks the image as a
        /// boot loader, which makes programFirmware skip its wait for programming.
        /// </summary>
        private const int BOOT_LOADER = 0x24;

        /// <summary>
        /// Has the same signature as Hid.InputReport.Read, so setSetupInfo can run that read
        /// through BeginInvoke and EndInvoke.
        /// </summary>
        private delegate void ReadInputReportDelegate(int readHandle, int hidHandle, int writeHandle, ref Boolean myDeviceDetected, ref Byte[] readBuffer, ref Boolean success, int timeOut);

        #endregion

        #region Firmware update handling
        /// <summary>
        /// Sends a firmware file to the device and waits for its reply. Returns true only when
        /// every report was written and the device answered USB_ACK; msg then holds any text the
        /// device sent after the ACK, or an empty string. Progress goes to backgroundWorker as a
        /// percentage, and callBack gets status text between phases.
        /// </summary>
        public bool programFirmware(ref System.ComponentModel.BackgroundWorker backgroundWorker, string FilePath, ref string msg, Form1.SetTextCallback callBack)
        {
            bool lSuccess = false;
            byte[] inputBuffer;
            try
            {
                // Stays as the failure text when GetFirmware yields an empty array, because that
                // path returns without setting msg.
                msg = "Program update failed!";
                if (!initHidStuff(ref msg))
                {
                    return false;
                }
                // Report byte 0 is the report ID, so each output report carries
                // OutputReportByteLength − 1 bytes of the frame.
                Byte[] outBuffer = new Byte[_MyHID.Capabilities.OutputReportByteLength];
                outBuffer[0] = 0;           //Report ID

                bool bootLoader = false;
                // The file is framed with an 8-byte header and padded to whole reports. On a read
                // error the result is empty and the update stops.
                byte[] fd = GetFirmware(_MyHID.Capabilities.OutputReportByteLength, FilePath, ref bootLoader);
                if (fd.Length == 0)
                {
                    return false;
                }

                Hid.OutputReport myOutputReport = new Hid.OutputReport();

                // Seeded true so the loop runs at all; after that it holds the result of the last
                // write.
                lSuccess = true;
                int lTotBytes = fd.Length;

                int source = 0;
                backgroundWorker.ReportProgress(0);

                // Sends the frame in chunks of OutputReportByteLength − 1 bytes and stops at the
                // first failed write. Example: a 65-byte report length and a 1000-byte file give a
                // 1024-byte frame, sent as 16 reports of 64 bytes, with progress reported as 6, 12
                // and so on up to 100.
                while (lTotBytes > 0 && lSuccess != false)
                {
                    Buffer.BlockCopy(fd, source, outBuffer, 1, _MyHID.Capabilities.OutputReportByteLength - 1);
                    source += (_MyHID.Capabilities.OutputReportByteLength - 1);
                    lSuccess = myOutputReport.Write(outBuffer, _WriteHandle);
                    lTotBytes -= (_MyHID.Capabilities.OutputReportByteLength - 1);
                    backgroundWorker.ReportProgress(source * 100 / fd.Length);
                    // Sleep(0) only gives up the rest of the time slice between reports.
                    System.Threading.Thread.Sleep(0);
                }
                if (lSuccess == false)
                {
                    msg = "Write failed, error code: " + myOutputReport.lastErrorCode;
                    return false;
                }

                // For an image that is not a boot loader, the device gets about 9 seconds (100 ×
                // 90 ms) before the reply is read, with the progress bar restarted from 0 to show
                // the wait.
                if (!bootLoader)
                {
                    callBack("Waiting for firmware to be programmed...");
                    backgroundWorker.ReportProgress(0);
                    for (int i = 0; i < 100; i++)
                    {
                        System.Threading.Thread.Sleep(90);
                        backgroundWorker.ReportProgress(i);
                    }
                }

                callBack("Waiting for acknowledge...");
                inputBuffer = new byte[_MyHID.Capabilities.InputReportByteLength];
                Hid.InputReport myInputReport = new Hid.InputReport();
                // A timeout of 5000 is passed to Read. Whether a report arrived comes back through
                // lSuccess, not through a return value.
                myInputReport.Read(_ReadHandle, _HIDHandle, _WriteHandle, ref _MyDeviceDetected, ref inputBuffer, ref lSuccess, 5000);

                if (lSuccess == false)
                {
                    msg = "Failed getting acknowledge from the device!";
                    return false;
                }
                // Reply layout: byte 0 is the report ID and must be 0, byte 1 is USB_ACK or
                // USB_NACK, and optional text follows.
                if (inputBuffer[0] != 0x00)
                {
                    msg = "Invalid Report ID: " + inputBuffer[0];
                    return false;
                }
                if (inputBuffer[1] == USB_NACK)
                {
                    msg = "Program update failed! (Invalid file content)";
                    return false;
                }
                else if (inputBuffer[1] != USB_ACK)
                {
                    msg = "Invalid ACK: " + inputBuffer[1];
                    return false;
                }
                // Shifts the payload down by two so it starts at index 0, while the last two bytes
                // keep their old values. A non-zero first byte means the device sent text, which
                // becomes msg with any trailing zero bytes decoded as NUL characters.
                Buffer.BlockCopy(inputBuffer, 2, inputBuffer, 0, inputBuffer.Length - 2);
                if (inputBuffer[0] != 0x00)
                {
                    msg = System.Text.Encoding.ASCII.GetString(inputBuffer);
                }
                else
                {
                    msg = "";
                }
                return lSuccess;
            }
            catch (Exception e)
            {
                // Any exception becomes a false return, with the exception text in msg.
                msg = "Program update exception: " + e.Message;
                return false;
            }
        }

        #endregion

        #region SW version handling
        /// <summary>
        /// Asks the device for its software version. inData gets the ASCII text after the ACK, and
        /// version gets four numbers when that text holds four three-digit groups, otherwise it
        /// stays all zero. A failed write or a bad reply returns false, and a timed-out read
        /// returns false with inData left empty.
        /// </summary>
        public bool getSWversion(ref string inData, ref byte[] version)
        {
            bool lSuccess = false;
            byte[] inputBuffer;
            try
            {
                inData = string.Empty;
                // A fresh array replaces the caller's, so a failed call leaves zeros rather than
                // an older version.
                version = new byte[4];
                if (!initHidStuff(ref inData))
                {
                    return false;
                }
                Byte[] outBuffer = new Byte[_MyHID.Capabilities.OutputReportByteLength];
                outBuffer[0] = 0x00;        // Report ID
                // Command report: byte 0 is the report ID, bytes 1–2 are 0x55 0xAA, byte 3 is the
                // command and byte 4 is its bitwise complement (0x02 + 0xFD = 0xFF). Every command
                // report and frame header built in this class follows this pattern.
                outBuffer[1] = 0x55;
                outBuffer[2] = 0xAA;
                outBuffer[3] = 0x02;
                outBuffer[4] = 0xFD;

                Hid.OutputReport myOutputReport = new Hid.OutputReport();
                lSuccess = myOutputReport.Write(outBuffer, _WriteHandle);
                if (lSuccess == false)
                {
                    inData = "Failed writing!";
                    return false;
                }

                inputBuffer = new byte[_MyHID.Capabilities.InputReportByteLength];
                Hid.InputReport myInputReport = new Hid.InputReport();

                // 2000 is the timeout handed to Read, and lSuccess tells whether a report arrived.
                myInputReport.Read(_ReadHandle, _HIDHandle, _WriteHandle, ref _MyDeviceDetected, ref inputBuffer, ref lSuccess, 2000);

                if (lSuccess == true)
                {
                    if (inputBuffer[0] != 0x00)
                    {
                        inData = "Invalid Report ID: " + inputBuffer[0];
                        return false;
                    }
                    if (inputBuffer[1] != USB_ACK)
                    {
                        inData = "Invalid ACK: " + inputBuffer[1];
                        return false;
                    }
                    // Drops the report ID and ACK so the text starts at index 0. The last two
                    // bytes are left as they were and are decoded as part of the string.
                    Buffer.BlockCopy(inputBuffer, 2, inputBuffer, 0, inputBuffer.Length - 2);
                    inData = System.Text.Encoding.ASCII.GetString(inputBuffer);

                    System.Text.RegularExpressions.Regex v_value = new System.Text.RegularExpressions.Regex(@"(\d\d\d).(\d\d\d).(\d\d\d).(\d\d\d)");
                    System.Text.RegularExpressions.Match printVers = v_value.Match(inData);

                    if (printVers.Success)
                    {
                        // Groups.Count is 5 here (the whole match plus four groups), so i runs
                        // from 1 to 4 and fills version[0] to version[3]. A group above 255 makes
                        // Convert.ToByte throw, and the catch turns that into a false return.
                        for (int i = 1; i < printVers.Groups.Count; ++i)
                        {
                            version[i - 1] = System.Convert.ToByte(printVers.Groups[i].Value);
                        }
                    }
                }

                return lSuccess;
            }
            catch (Exception e)
            {
                inData = "Version exception: " + e.Message;
                return false;
            }
        }

        #endregion

        #region terminal mode / keystroke handling

        /// <summary>
        /// Turns the device's terminal mode on or off with an argument byte of 1 for enable and 2
        /// for disable. Returns true only on a valid ACK; a timed-out read returns false with msg
        /// unchanged.
        /// </summary>
        public bool handleTerminalMode(bool enable, ref string msg)
        {
            bool lSuccess = false;
            byte[] inputBuffer;
            try
            {
                if (!initHidStuff(ref msg))
                {
                    return false;
                }
                Byte[] outBuffer = new Byte[_MyHID.Capabilities.OutputReportByteLength];
                outBuffer[0] = 0x00;        // Report ID
                outBuffer[1] = 0x55;
                outBuffer[2] = 0xAA;
                outBuffer[3] = 0x07;
                outBuffer[4] = 0xF8;
                // Report byte 9 is frame offset 8: the first byte after the four length bytes that
                // GetSetup and GetFirmware put at frame offsets 4–7, shifted by one for the report
                // ID. In command reports those length bytes stay zero.
                if (enable)
                {
                    outBuffer[9] = 0x01;
                }
                else
                {
                    outBuffer[9] = 0x02;
                }

                Hid.OutputReport myOutputReport = new Hid.OutputReport();
                lSuccess = myOutputReport.Write(outBuffer, _WriteHandle);
                if (lSuccess == false)
                {
                    msg = "Failed writing!";
                    return false;
                }


                inputBuffer = new byte[_MyHID.Capabilities.InputReportByteLength];
                Hid.InputReport myInputReport = new Hid.InputReport();
                myInputReport.Read(_ReadHandle, _HIDHandle, _WriteHandle, ref _MyDeviceDetected, ref inputBuffer, ref lSuccess, 2000);

                if (lSuccess == true)
                {
                    if (inputBuffer[0] != 0x00)
                    {
                        msg = "Invalid Report ID: " + inputBuffer[0];
                        return false;
                    }
                    if (inputBuffer[1] != USB_ACK)
                    {
                        msg = "Invalid ACK: " + inputBuffer[1];
                        return false;
                    }
                }
                return lSuccess;
            }
            catch (Exception e)
            {
                msg = "Terminal mode exception: " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// Polls the device for pending keystroke bytes. Returns the bytes after the ACK up to the
        /// first zero, or null when there are none, the read timed out or the reply was invalid.
        /// msg is set only on setup, write, report ID, ACK and exception failures.
        /// </summary>
        public byte[] getTerminalKey(ref string msg)
        {
            bool lSuccess = false;
            byte[] inputBuffer;
            try
            {
                if (!initHidStuff(ref msg))
                {
                    return null;
                }
                Byte[] outBuffer = new Byte[_MyHID.Capabilities.OutputReportByteLength];
                outBuffer[0] = 0x00;        // Report ID
                outBuffer[1] = 0x55;
                outBuffer[2] = 0xAA;
                outBuffer[3] = 0x09;
                outBuffer[4] = 0xF6;

                Hid.OutputReport myOutputReport = new Hid.OutputReport();
                lSuccess = myOutputReport.Write(outBuffer, _WriteHandle);
                if (lSuccess == false)
                {
                    msg = "Failed writing!";
                    return null;
                }

                inputBuffer = new byte[_MyHID.Capabilities.InputReportByteLength];
                Hid.InputReport myInputReport = new Hid.InputReport();

                myInputReport.Read(_ReadHandle, _HIDHandle, _WriteHandle, ref _MyDeviceDetected, ref inputBuffer, ref lSuccess, 2000);

                byte[] ret = null;
                if (lSuccess == true)
                {
                    if (inputBuffer[0] != 0x00)
                    {
                        msg = "Invalid Report ID: " + inputBuffer[0];
                        return null;
                    }
                    if (inputBuffer[1] != USB_ACK)
                    {
                        msg = "Invalid ACK: " + inputBuffer[1];
                        return null;
                    }

                    // After the report ID and ACK are dropped, len counts the bytes up to the
                    // first zero or the end of the buffer. Example: a payload of 0x41 0x42 0x00
                    // gives len 2 and returns {0x41, 0x42}, while a leading zero gives len 0 and
                    // null.
                    Buffer.BlockCopy(inputBuffer, 2, inputBuffer, 0, inputBuffer.Length - 2);
                    int len = 0;
                    while (len < inputBuffer.Length && inputBuffer[len] != 0)
                    {
                        len++;
                    }
                    if (len > 0)
                    {
                        ret = new byte[len];
                        Buffer.BlockCopy(inputBuffer, 0, ret, 0, len);
                    }
                }
                return ret;
            }
            catch (Exception e)
            {
                msg = "Get keystroke exception: " + e.Message;
                return null;
            }
        }

        /// <summary>
        /// Sends one character to the device in terminal mode. Only the low 8 bits of key go into
        /// argument byte 9. Returns true only on an ACK reply, and a timed-out read returns false
        /// with msg unchanged.
        /// </summary>
        public bool sendTerminalKey(char key, ref string msg)
        {
            bool lSuccess = false;
            byte[] inputBuffer;
            try
            {
                if (!initHidStuff(ref msg))
                {
                    return false;
                }
                Byte[] outBuffer = new Byte[_MyHID.Capabilities.OutputReportByteLength];
                outBuffer[0] = 0x00;        // Report ID
                outBuffer[1] = 0x55;
                outBuffer[2] = 0xAA;
                outBuffer[3] = 0x08;
                outBuffer[4] = 0xF7;
                outBuffer[9] = (byte)key;

                Hid.OutputReport myOutputReport = new Hid.OutputReport();
                lSuccess = myOutputReport.Write(outBuffer, _WriteHandle);
                if (lSuccess == false)
                {
                    msg = "Failed writing!";
                    return false;
                }

                inputBuffer = new byte[_MyHID.Capabilities.InputReportByteLength];
                Hid.InputReport myInputReport = new Hid.InputReport();

                myInputReport.Read(_ReadHandle, _HIDHandle, _WriteHandle, ref _MyDeviceDetected, ref inputBuffer, ref lSuccess, 2000);

                if (lSuccess == true)
                {
                    if (inputBuffer[0] != 0x00)
                    {
                        msg = "Invalid Report ID: " + inputBuffer[0];
                        return false;
                    }
                    if (inputBuffer[1] != USB_ACK)
                    {
                        msg = "Invalid ACK: " + inputBuffer[1];
                        return false;
                    }

                }
                return lSuccess;
            }
            catch (Exception e)
            {
                msg = "Send keystroke exception: " + e.Message;
                return false;
            }
        }
        #endregion

        #region HWversion\NetInfo handling
        /// <summary>
        /// Requests either the hardware version (netInfo false) or network information (netInfo
        /// true) and returns it as ASCII in inData. The hardware version comes from the first reply
        /// report; network information comes from the further reports announced by the count in
        /// that first reply.
        /// </summary>
        public bool getHWversionOrNetinfo(ref string inData, bool netInfo)
        {
            bool lSuccess = false;
            byte[] inputBuffer;
            try
            {
                inData = string.Empty;
                if (!initHidStuff(ref inData))
                {
                    return false;
                }
                Byte[] outBuffer = new Byte[_MyHID.Capabilities.OutputReportByteLength];
                outBuffer[0] = 0x00;        // Report ID
                if (!netInfo)
                {
                    outBuffer[1] = 0x55;
                    outBuffer[2] = 0xAA;
                    outBuffer[3] = 0x05;
                    outBuffer[4] = 0xFA;
                }
                else
                {
                    outBuffer[1] = 0x55;
                    outBuffer[2] = 0xAA;
                    outBuffer[3] = 0x06;
                    outBuffer[4] = 0xF9;
                }

                Hid.OutputReport myOutputReport = new Hid.OutputReport();
                lSuccess = myOutputReport.Write(outBuffer, _WriteHandle);
                if (lSuccess == false)
                {
                    inData = "Failed writing!";
                    return false;
                }

                inputBuffer = new byte[_MyHID.Capabilities.InputReportByteLength];
                Hid.InputReport myInputReport = new Hid.InputReport();

                myInputReport.Read(_ReadHandle, _HIDHandle, _WriteHandle, ref _MyDeviceDetected, ref inputBuffer, ref lSuccess, 2000);

                if (lSuccess == true)
                {
                    if (inputBuffer[0] != 0x00)
                    {
                        inData = "Invalid Report ID: " + inputBuffer[0];
                        return false;
                    }
                    if (inputBuffer[1] != USB_ACK)
                    {
                        inData = "Invalid ACK: " + inputBuffer[1];
                        return false;
                    }
                    // Bytes 2–3 of the reply form a little-endian count of data bytes still to
                    // come, read before the shift below moves them. Example: 0x90 0x01 gives 0x90
                    // + 0x01 × 256 = 400.
                    int reportDataLeft = inputBuffer[2] + (inputBuffer[3] << 8);
                    Buffer.BlockCopy(inputBuffer, 2, inputBuffer, 0, inputBuffer.Length - 2);
                    if (!netInfo)
                    {
                        // Decodes everything after the report ID and ACK, stopping before the two
                        // bytes left over by the shift. The text therefore begins with the
                        // original count bytes 2–3.
                        inData = System.Text.Encoding.ASCII.GetString(inputBuffer, 0, inputBuffer.Length - 2);
                    }
                    else // netinfo data follows in further packages, its length is given in the first package
                    {
                        // size is the number of data bytes taken from each follow-up report. When
                        // the report length is 8·n + 1, the first byte is treated as the report ID
                        // and skipped. Example: a 65-byte report gives 64 bytes copied from offset
                        // 1, and a 64-byte report gives 64 bytes copied from offset 0.
                        short size = _MyHID.Capabilities.InputReportByteLength;
                        if (((size - 1) % 8) == 0)
                        {
                            --size;
                        }
                        byte[] reportData = new byte[size];

                        // Reads follow-up reports with a timeout of 500 until the count is used up
                        // or a read fails; a failure returns false with the text gathered so far.
                        // Each report adds all size bytes, so a count of 100 with size 64 takes
                        // two reads, adds 128 bytes and leaves the count at −28.
                        while (lSuccess && reportDataLeft > 0)
                        {
                            myInputReport.Read(_ReadHandle, _HIDHandle, _WriteHandle, ref _MyDeviceDetected, ref inputBuffer, ref lSuccess, 500);
                            if (lSuccess == true)
                            {
                                if (size != _MyHID.Capabilities.InputReportByteLength)
                                {
                                    Buffer.BlockCopy(inputBuffer, 1, reportData, 0, size);
                                }
                                else
                                {
                                    Buffer.BlockCopy(inputBuffer, 0, reportData, 0, size);
                                }
                                inData += System.Text.Encoding.ASCII.GetString(reportData);
                                reportDataLeft -= size;
                            }
                        }
                    }
                }

                return lSuccess;
            }
            catch (Exception e)
            {
                inData = "Version exception: " + e.Message;
                return false;
            }
        }

        #endregion

        #region SetupInfo handling
        /// <summary>
        /// Uploads a setup block to the device. GetSetup frames it, the frame goes out in
        /// report-sized chunks, and one reply is awaited for up to 15 s. Returns true only on a
        /// USB_ACK reply; msg then holds any text the device added, or an empty string.
        /// </summary>
        public bool setSetupInfo(SetupInfo setupInfo, ref System.ComponentModel.BackgroundWorker backgroundWorker, ref string msg, int setupNumber)
        {
            bool lSuccess = false;
            byte[] inputBuffer;
            try
            {
                msg = "Setup save failed!";
                if (!initHidStuff(ref msg))
                {
                    return false;
                }
                Byte[] outBuffer = new Byte[_MyHID.Capabilities.OutputReportByteLength];
                outBuffer[0] = 0;           //Report ID

                // setupNumber picks the save command in the frame header. GetSetup throws if
                // setupData holds fewer than setupDataLen bytes, and that throw ends here as a
                // setup save exception.
                byte[] fd = GetSetup(_MyHID.Capabilities.OutputReportByteLength, setupInfo, setupNumber);

                Hid.OutputReport outputReport = new Hid.OutputReport();

                lSuccess = true;
                int lTotBytes = fd.Length;

                int source = 0;
                backgroundWorker.ReportProgress(0);

                // Same chunking as programFirmware: each report carries OutputReportByteLength − 1
                // frame bytes after the report ID, and sending stops at the first failed write.
                while (lTotBytes > 0 && lSuccess != false)
                {
                    Buffer.BlockCopy(fd, source, outBuffer, 1, _MyHID.Capabilities.OutputReportByteLength - 1);
                    source += (_MyHID.Capabilities.OutputReportByteLength - 1);
                    lSuccess = outputReport.Write(outBuffer, _WriteHandle);
                    lTotBytes -= (_MyHID.Capabilities.OutputReportByteLength - 1);
                    backgroundWorker.ReportProgress(source * 100 / fd.Length);
                    System.Threading.Thread.Sleep(0);
                }
                if (lSuccess == false)
                {
                    msg = "Write failed!";
                    return false;
                }

                inputBuffer = new byte[_MyHID.Capabilities.InputReportByteLength];
                Hid.InputReport myInputReport = new Hid.InputReport();
                ReadInputReportDelegate myRead = new ReadInputReportDelegate(myInputReport.Read);
                // The read runs on a delegate, and the wait is bounded at 15 s separately. The ref
                // arguments are copied back by EndInvoke once the read has finished.
                IAsyncResult arReader = myRead.BeginInvoke(_ReadHandle, _HIDHandle, _WriteHandle, ref _MyDeviceDetected, ref inputBuffer, ref lSuccess, 15000, null, null);
                System.Threading.Thread.Sleep(0);
                // If no reply has arrived when the wait runs out, the method reports that no
                // acknowledge came.
                if (!arReader.AsyncWaitHandle.WaitOne(15000, false))
                {
                    msg = "Failed getting acknowledge from the device!";
                    return false;
                }
                myRead.EndInvoke(ref _MyDeviceDetected, ref inputBuffer, ref lSuccess, arReader);
                // The reply is checked as in programFirmware: the report ID must be 0, USB_NACK
                // means invalid content, and anything other than USB_ACK is an error.
                if (inputBuffer[0] != 0x00)
                {
                    msg = "Invalid Report ID: " + inputBuffer[0];
                    return false;
                }
                if (inputBuffer[1] == USB_NACK)
                {
                    msg = "Setup save failed! (Invalid file content)";
                    return false;
                }
                else if (inputBuffer[1] != USB_ACK)
                {
                    msg = "Invalid ACK: " + inputBuffer[1];
                    return false;
                }
                // Any text after the ACK is returned in msg; a zero first payload byte leaves msg
                // empty.
                Buffer.BlockCopy(inputBuffer, 2, inputBuffer, 0, inputBuffer.Length - 2);
                if (inputBuffer[0] != 0x00)
                {
                    msg = System.Text.Encoding.ASCII.GetString(inputBuffer);
                }
                else
                {
                    msg = "";
                }
                return lSuccess;
            }
            catch (Exception e)
            {
                msg = "Setup save exception: " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// Downloads setup block setupNumber from the device. The first reply gives the data count
        /// and the software version, and follow-up reports are appended to setupData until the
        /// count is used up. Returns the filled SetupInfo, or null with msg set on a setup, write,
        /// read, report ID or ACK failure; a failed follow-up read returns null without a message.
        /// </summary>
        public SetupInfo getSetupInfo(ref System.ComponentModel.BackgroundWorker worker, ref string msg, int setupNumber)
        {
            bool lSuccess = false;
            byte[] inputBuffer;
            try
            {
                msg = string.Empty;
                SetupInfo retval;

                if (!initHidStuff(ref msg))
                {
                    return null;
                }

                Byte[] outBuffer = new Byte[_MyHID.Capabilities.OutputReportByteLength];
                // Data bytes taken from each follow-up report, computed as in
                // getHWversionOrNetinfo: a 65-byte report gives 64 bytes from offset 1.
                short size = _MyHID.Capabilities.InputReportByteLength;
                if (((size - 1) % 8) == 0)
                {
                    --size;
                }

                outBuffer[0] = 0x00;        // Report ID
                outBuffer[1] = 0x55;
                outBuffer[2] = 0xAA;
                outBuffer[3] = 0x03;
                outBuffer[4] = 0xFC;
                // Argument byte 9 selects which setup block to read, and only the low 8 bits of
                // setupNumber are sent.
                outBuffer[9] = (byte)setupNumber;


                Hid.OutputReport myOutputReport = new Hid.OutputReport();
                lSuccess = myOutputReport.Write(outBuffer, _WriteHandle);
                if (lSuccess == false)
                {
                    msg = "Failed writing!";
                    return null;
                }

                inputBuffer = new byte[_MyHID.Capabilities.InputReportByteLength];
                Hid.InputReport myInputReport = new Hid.InputReport();

                myInputReport.Read(_ReadHandle, _HIDHandle, _WriteHandle, ref _MyDeviceDetected, ref inputBuffer, ref lSuccess, 2000);
                if (lSuccess == false)
                {
                    msg = "Failed reading!";
                    return null;
                }

                if (inputBuffer[0] != 0x00)
                {
                    msg = "Invalid Report ID: " + inputBuffer[0];
                    return null;
                }
                if (inputBuffer[1] != USB_ACK)
                {
                    msg = "Invalid ACK: " + inputBuffer[1];
                    return null;
                }

                // Little-endian count of setup bytes to fetch; it drops by size for each follow-up
                // report.
                int reportDataLeft = inputBuffer[2] + (inputBuffer[3] << 8);

                retval = new SetupInfo();
                // The same bytes 2–3 as reportDataLeft, read as a little-endian ushort. The 4
                // bytes after them hold the software version.
                retval.setupDataLen = BitConverter.ToUInt16(inputBuffer, 2);
                Buffer.BlockCopy(inputBuffer, 4, retval.SWversion, 0, retval.SWversion.Length);

                byte[] reportData = new byte[size];
                // Whole chunks of size bytes are appended, so setupData can be longer than
                // setupDataLen, and isCrcValid uses setupDataLen rather than the list length to
                // find the CRC. Example: setupDataLen 100 with size 64 takes two reads and puts
                // 128 bytes in setupData.
                while (lSuccess && reportDataLeft > 0)
                {
                    myInputReport.Read(_ReadHandle, _HIDHandle, _WriteHandle, ref _MyDeviceDetected, ref inputBuffer, ref lSuccess, 500);
                    if (lSuccess)
                    {
                        if (size != _MyHID.Capabilities.InputReportByteLength)
                        {
                            Buffer.BlockCopy(inputBuffer, 1, reportData, 0, size);
                        }
                        else
                        {
                            Buffer.BlockCopy(inputBuffer, 0, reportData, 0, size);
                        }
                        retval.setupData.AddRange(reportData);
                        reportDataLeft -= size;
                    }
                }
                // A timed-out follow-up read discards everything read so far.
                return lSuccess ? retval : null;
            }
            catch (Exception e)
            {
                msg = "GetSetupInfo exception: " + e.Message;
                return null;
            }
        }

        /// <summary>
        /// Builds the upload frame for a setup block: header at bytes 0–3, setupDataLen as four
        /// bytes at 4–7, then setupDataLen bytes of setupData from offset 8, zero-padded up to a
        /// multiple of the chunk size.
        /// </summary>
        protected byte[] GetSetup(short outLen, SetupInfo setupInfo, int setupNumber)
        {
            // outLen becomes the chunk size: a report length that is not a multiple of 8 loses one
            // byte for the report ID, so 65 becomes 64. Example: setupDataLen 300 needs 308 bytes,
            // which is not a multiple of 64, so len = (308 / 64 + 1) × 64 = 320.
            if (outLen % 8 != 0)
            {
                outLen--;
            }
            long dataLen = setupInfo.setupDataLen + 8;

            long len;
            if (dataLen % outLen == 0)
            {
                len = dataLen;
            }
            else
            {
                len = (dataLen / outLen + 1) * outLen;
            }

            Byte[] retbuffer = new Byte[len];

            // HEADER
            retbuffer[0] = 0X55;
            retbuffer[1] = 0xAA;
            // Only setupNumber 0 and 1 set a command; any other value leaves header bytes 2–3
            // zero.
            if (setupNumber == 0)
            {
                retbuffer[2] = 0x04;
                retbuffer[3] = 0xFB;
            }
            else if (setupNumber == 1)
            {
                retbuffer[2] = 0x0B;
                retbuffer[3] = 0xF4;
            }
            // HEADER

            Byte[] length = BitConverter.GetBytes((uint)setupInfo.setupDataLen);
            // BitConverter yields four bytes in machine byte order, which fill frame offsets 4–7.
            Buffer.BlockCopy(length, 0, retbuffer, 4, length.Length);

            // Copies exactly setupDataLen bytes, so extra list entries, such as padding gathered
            // by getSetupInfo, are not sent.
            Buffer.BlockCopy(setupInfo.setupData.ToArray(), 0, retbuffer, 8, setupInfo.setupDataLen);

            return retbuffer;
        }
        #endregion

        /// <summary>
        /// Reads a firmware file into an upload frame: header 0x55 0xAA 0x01 0xFE, the file length
        /// as four bytes at offsets 4–7, the file from offset 8, and zero padding to whole chunks.
        /// bootLoader is set when byte 12 of the file equals BOOT_LOADER. Any error, including a
        /// file too short for that check, goes to Form1.HandleException and yields an empty array.
        /// </summary>
        protected byte[] GetFirmware(short outLen, string FilePath, ref bool bootLoader)
        {
            bootLoader = false;
            System.IO.FileStream stream = null;
            try
            {
                stream = new System.IO.FileStream(FilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                System.IO.BinaryReader file = new System.IO.BinaryReader(stream);

                // Chunk size is computed as in GetSetup, so a 65-byte report gives 64. Example: a
                // 1000-byte file needs 1008 bytes, which round up to 1024.
                if (outLen % 8 != 0)
                {
                    outLen--;
                }
                long dataLen = stream.Length + 8;

                long len;
                if (dataLen % outLen == 0)
                {
                    len = dataLen;
                }
                else
                {
                    len = (dataLen / outLen + 1) * outLen;
                }

                Byte[] retbuffer = new Byte[len];

                // HEADER
                retbuffer[0] = 0X55;
                retbuffer[1] = 0xAA;
                retbuffer[2] = 0x01;
                retbuffer[3] = 0xFE;
                // HEADER

                Byte[] length = BitConverter.GetBytes((uint)stream.Length);
                Buffer.BlockCopy(length, 0, retbuffer, 4, length.Length);

                Byte[] data = file.ReadBytes((int)stream.Length);
                // check if boot loader
                if (data[12] == BOOT_LOADER)
                {
                    bootLoader = true;
                }

                Buffer.BlockCopy(data, 0, retbuffer, 8, data.Length);
                file.Close();
                stream.Close();
                return retbuffer;
            }
            catch (Exception e)
            {
                if (stream != null)
                {
                    stream.Close();
                }
                Form1.HandleException("GetFirmware", e);
                return new Byte[0];
            }
        }

        #region HID communication helpers
        /// <summary>
        /// Makes sure a usable device is open before any command. A cached detection is reused;
        /// otherwise FindTheHid scans again with the last window handle. Returns false with msg
        /// naming the first failed check: no device, a handle still at -1, or a report length of
        /// zero or less.
        /// </summary>
        private bool initHidStuff(ref string msg)
        {
            // if device detected, skip all detection since we have a device already...
            string myUnitName = "";
            int myProductID = 0;
            if (!_MyDeviceDetected)
            {
                _MyDeviceDetected = FindTheHid(WindowHandle, ref myUnitName, ref myProductID);
                if (!_MyDeviceDetected)
                {
                    msg = "Device not found!";
                    return false;
                }
            }

            // if we found a HID, check if HID has a Read and Write open...
            if (_ReadHandle == -1 || _WriteHandle == -1)
            {
                // No Writeable device was found.
                msg = "Device not writeable/readable!";
                return false;
            }

            // check if we can write stuff to the device?
            if (_MyHID.Capabilities.OutputReportByteLength <= 0)
            {
                msg = "Device not writeable!";
                return false;
            }

            // check if we can read at all...
            if (_MyHID.Capabilities.InputReportByteLength <= 0)
            {
                msg = "Device not readable!";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Scans the HID device paths for the first one with the wanted vendor ID and product ID
        /// 1258 or 1267. On a match it keeps the device handle and path, sets unitName and
        /// productID, registers Handle for device notices, reads the report capabilities, opens
        /// read and write handles and flushes the input queue. Returns whether a device was found;
        /// exceptions go to Form1.HandleException.
        /// </summary>
        public bool FindTheHid(IntPtr Handle, ref string unitName, ref int productID)
        {
            WindowHandle = Handle;
            bool lDevFound = false;           //   device found flag
            // At most 128 device paths are taken from FindDeviceFromGuid, and the scan loop ends
            // after the last of these slots.
            String[] devicePathName = new String[128];
            Guid hidGuid;
            int myDeviceIndex = 0;
            // The only vendor ID accepted at the attribute check below.
            short myVendorID = 7739;
            int result = 0;

            FileIOApiDeclarations.SECURITY_ATTRIBUTES mySecurityAttributes = new FileIOApiDeclarations.SECURITY_ATTRIBUTES();
            bool success = false;

            try
            {
                // *** 
                // API function: 'HidD_GetHidGuid
                //  
                // Purpose:      Gets  the GUID for all system HIDs.
                //  
                // Accepts:      'hidGuid'   - The address of an System.Guid to   
                //                             be filled with the GUID for all 
                //                             system HIDs.
                // ***

                hidGuid = Guid.Empty;
                // Detection is reset first, so a failed scan leaves the class in the not-detected
                // state.
                _MyDeviceDetected = false;

                // These security attributes are passed to every CreateFile call here; they ask for
                // an inheritable handle, and nLength is set to the marshalled size of the
                // structure.
                mySecurityAttributes.lpSecurityDescriptor = 0;
                mySecurityAttributes.bInheritHandle = Convert.ToInt32(true);
                mySecurityAttributes.nLength = Marshal.SizeOf(mySecurityAttributes);

                HidApiDeclarations.HidD_GetHidGuid(ref hidGuid);
                lDevFound = _MyDeviceManagement.FindDeviceFromGuid(hidGuid, ref devicePathName);
                if (lDevFound)
                {
                    // Each path is opened with access 0, which allows the attributes to be queried
                    // without read or write rights, and a device that does not match has its
                    // handle closed again. The loop stops at the first match, so _HIDHandle stays
                    // open only for that device.
                    myDeviceIndex = 0;
                    do
                    {
                        // ***
                        // API function: 'CreateFile
                        //  
                        // Purpose:      Retrieves a handle to a device.
                        //  
                        // Returns:      If the function succeeds, the return value is an open handle.
                        //               If the function fails, the return value is INVALID_HANDLE_VALUE.
                        // ***

                        _HIDHandle = FileIOApiDeclarations.CreateFile(devicePathName[myDeviceIndex], 0, FileIOApiDeclarations.FILE_SHARE_READ | FileIOApiDeclarations.FILE_SHARE_WRITE, ref mySecurityAttributes, FileIOApiDeclarations.OPEN_EXISTING, 0, 0);
                        if ((_HIDHandle != FileIOApiDeclarations.INVALID_HANDLE_VALUE))
                        {
                            // It is a HID device

                            // ***
                            // API function: 'HidD_GetAttributes
                            //  
                            // Purpose:      Retrieves the attributes of a specified top-level collection.
                            //  
                            // Accepts:      'hidDevice'          -  An open handle to a top-level collection of a HID device.
                            //                                     Returned by the CreateFile function
                            //                                     in the 'hidHandle' parameter.
                            //               'myHIDAttributes'    -  An _MyHID.DeviceAttributes(_MyHID.DeviceAttributes) structure
                            //                                     that is filled by the DLL.
                            // ***

                            //  Set the Size property of _MyHID.DeviceAttributes structure.
                            _MyHID.DeviceAttributes.Size = Marshal.SizeOf(_MyHID.DeviceAttributes);

                            result = HidApiDeclarations.HidD_GetAttributes(_HIDHandle, ref _MyHID.DeviceAttributes);

                            if ((result != 0))
                            {
                                if (_MyHID.DeviceAttributes.VendorID == myVendorID)
                                {
                                    if (_MyHID.DeviceAttributes.ProductID == MyProductID_1258 || _MyHID.DeviceAttributes.ProductID == MyProductID_1267)
                                    {
                                        // this vendor and product
                                        _MyDeviceDetected = true;
                                        // save the DevicePathName for constructing any device arrival filters
                                        _MyDevicePathName = devicePathName[myDeviceIndex];
                                        // this.productID sets the public field, while the
                                        // unqualified productID is the ref parameter, so the
                                        // caller gets the same value.
                                        this.productID = _MyHID.DeviceAttributes.ProductID;
                                        productID = _MyHID.DeviceAttributes.ProductID;

                                        if (_MyHID.DeviceAttributes.ProductID == MyProductID_1258)
                                        {
                                            unitName = "1258";
                                        }
                                        else if (_MyHID.DeviceAttributes.ProductID == MyProductID_1267)
                                        {
                                            unitName = "1267";
                                        }
                                    } // if this vendor and product
                                    else
                                    {
                                        _MyDeviceDetected = false;
                                        result = FileIOApiDeclarations.CloseHandle(_HIDHandle);
                                    }
                                } // if Vendor
                                else
                                {
                                    _MyDeviceDetected = false;
                                    result = FileIOApiDeclarations.CloseHandle(_HIDHandle);
                                }
                            } // if HidD_GetAttributes
                            else
                            {
                                _MyDeviceDetected = false;
                                result = FileIOApiDeclarations.CloseHandle(_HIDHandle);
                            }
                        } // if HID device

                        myDeviceIndex = (myDeviceIndex + 1);
                    }
                    while ((!_MyDeviceDetected && (myDeviceIndex != devicePathName.Length)));
                } // if FindDeviceFromGuid(hidGuid, devicePathName)



                // Capabilities are read even when notification registration fails, but the read
                // and write handles are opened only after a successful registration; otherwise
                // they keep their earlier values.
                if ((_MyDeviceDetected))
                {
                    // we have a matching device. Register for device notifications
                    success = _MyDeviceManagement.RegisterForDeviceNotifications(_MyDevicePathName, Handle, hidGuid, ref _DeviceNotificationHandle);

                    // retrieve the device capabilities
                    _MyHID.Capabilities = _MyHID.GetDeviceCapabilities(_HIDHandle);

                    if (success)
                    {
                        HIDUsage = _MyHID.GetHIDUsage(_MyHID.Capabilities);

                        // GET INPUT BUFFER INFO
                        GetInputReportBufferSize();

                        // create read file handle
                        _ReadHandle = FileIOApiDeclarations.CreateFile(_MyDevicePathName, FileIOApiDeclarations.GENERIC_READ, (FileIOApiDeclarations.FILE_SHARE_READ | FileIOApiDeclarations.FILE_SHARE_WRITE), ref mySecurityAttributes, FileIOApiDeclarations.OPEN_EXISTING, FileIOApiDeclarations.FILE_FLAG_OVERLAPPED, 0);
                        // A read handle of -1 skips opening the write handle, and initHidStuff
                        // then rejects the device.
                        if (_ReadHandle != -1)
                        {
                            _WriteHandle = FileIOApiDeclarations.CreateFile(_MyDevicePathName, FileIOApiDeclarations.GENERIC_WRITE, (FileIOApiDeclarations.FILE_SHARE_READ | FileIOApiDeclarations.FILE_SHARE_WRITE), ref mySecurityAttributes, FileIOApiDeclarations.OPEN_EXISTING, 0, 0);
                        }
                        // Input reports already queued are flushed so they are not read as replies
                        // to later commands.
                        _MyHID.FlushQueue(_ReadHandle);
                    }
                } // if myDeviceDetected
            }
            catch (Exception ex)
            {
                Form1.HandleException("FindTheHid:" + MethodInfo.GetCurrentMethod(), ex);
            }

            return _MyDeviceDetected;
        }

        /// <summary>
        /// Asks the Hid helper for the number of input buffers of the open device; errors go to
        /// Form1.HandleException and are not rethrown.
        /// </summary>
        private void GetInputReportBufferSize()
        {
            int numberOfInputBuffers = 0;
            try
            {
                _MyHID.GetNumberOfInputBuffers(_HIDHandle, ref numberOfInputBuffers);

            }
            catch (Exception ex)
            {
                Form1.HandleException("GetInputReportBufferSize:" + MethodInfo.GetCurrentMethod(), ex);
            }
        }

        /// <summary>
        /// Closes each handle field that is non-zero and stops the device notices; the fields keep
        /// their values afterwards.
        /// </summary>
        public void Shutdown()
        {
            try
            {
                // ***
                // API function: 'CloseHandle
                //  
                // Purpose:      Closes an open Windows handle.
                //  
                // Returns:      TRUE on success, FALSE in failure.
                // ***

                if (_HIDHandle != 0)
                {
                    FileIOApiDeclarations.CloseHandle(_HIDHandle);
                }


                if (_ReadHandle != 0)
                {
                    FileIOApiDeclarations.CloseHandle(_ReadHandle);
                }

                if (_WriteHandle != 0)
                {
                    FileIOApiDeclarations.CloseHandle(_WriteHandle);
                }

                // Stop receiving notifications about changes to the specified device.
                _MyDeviceManagement.StopReceivingDeviceNotifications(_DeviceNotificationHandle);
            }
            catch (Exception ex)
            {
                Form1.HandleException("Shutdown: " + MethodInfo.GetCurrentMethod(), ex);
            }
        }

        // **
        // onDeviceChange
        //  
        // Called when there is a change in the device.
        // Sets _MyDeviceDetected to false if the device is
        // removed. 
        // **
        internal DeviceState OnDeviceChange(System.Windows.Forms.Message m)
        {
            try
            {
                // Only arrival and remove-complete notices for the stored device path are acted
                // on; any other message, or a notice for another device, gives DeviceState.None.
                if (m.WParam.ToInt32() == DeviceManagement.DBT_DEVICEARRIVAL)
                {
                    // *** 
                    // API function:
                    // DeviceNameMatch
                    //  
                    // Purpose:     Find out if the name of the device 
                    //  attached matches the device we are searching for.
                    //  
                    // Accepts:     A message object - m.
                    //  
                    // Returns:     True - if the device is attached.
                    //              False - if not.
                    // ***

                    if (_MyDeviceManagement.DeviceNameMatch(m, _MyDevicePathName))
                    {
                        return DeviceState.Attached;

                    } // if message name

                }
                else if (m.WParam.ToInt32() == DeviceManagement.DBT_DEVICEREMOVECOMPLETE)
                {
                    // If the device name is the same as the device we are 
                    // searching for:
                    if (_MyDeviceManagement.DeviceNameMatch(m, _MyDevicePathName))
                    {
                        // Clearing detection makes the next initHidStuff call run FindTheHid
                        // again. An arrival only reports Attached and leaves the rescan to that
                        // next call.
                        _MyDeviceDetected = false;
                        return DeviceState.Detached;

                    } // if name
                }

            }
            catch (Exception ex)
            {
                Form1.HandleException("OnDeviceChange: " + MethodInfo.GetCurrentMethod(), ex);
            }
            return DeviceState.None;

        }

        #endregion

        #region Set default settings handling
        /// <summary>
        /// Tells the device to restore its default settings with a command that has no argument
        /// bytes. Returns true only on a valid ACK; a timed-out read returns false with msg
        /// unchanged.
        /// </summary>
        public bool orderDefaultSettings(ref string msg)
        {
            bool lSuccess = false;
            byte[] inputBuffer;
            try
            {
                if (!initHidStuff(ref msg))
                {
                    return false;
                }
                Byte[] outBuffer = new Byte[_MyHID.Capabilities.OutputReportByteLength];
                outBuffer[0] = 0x00;        // Report ID
                outBuffer[1] = 0x55;
                outBuffer[2] = 0xAA;
                outBuffer[3] = 0x0A;
                outBuffer[4] = 0xF5;

                Hid.OutputReport myOutputReport = new Hid.OutputReport();
                lSuccess = myOutputReport.Write(outBuffer, _WriteHandle);
                if (lSuccess == false)
                {
                    msg = "Failed writing!";
                    return false;
                }


                inputBuffer = new byte[_MyHID.Capabilities.InputReportByteLength];
                Hid.InputReport myInputReport = new Hid.InputReport();
                myInputReport.Read(_ReadHandle, _HIDHandle, _WriteHandle, ref _MyDeviceDetected, ref inputBuffer, ref lSuccess, 2000);

                if (lSuccess == true)
                {
                    if (inputBuffer[0] != 0x00)
                    {
                        msg = "Invalid Report ID: " + inputBuffer[0];
                        return false;
                    }
                    if (inputBuffer[1] != USB_ACK)
                    {
                        msg = "Invalid ACK: " + inputBuffer[1];
                        return false;
                    }
                }
                return lSuccess;
            }
            catch (Exception e)
            {
                msg = "Set defaults exception: " + e.Message;
                return false;
            }
        }

        #endregion
    }
}
