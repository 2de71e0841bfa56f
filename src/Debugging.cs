/*
 * Turns the thread's last Win32 error code into the system's message text and wraps it with the
 * given API function name for diagnostic output.
 */
namespace _1258_Manager
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Text;

    public class Debugging
    {
        internal string ResultOfAPICall(string FunctionName)
        {
            int LastError;
            string cMessage = string.Empty;
            try
            {
                StringBuilder buffer = new StringBuilder(0x81);
                // Read first, before any other interop call can overwrite the thread's last error.
                LastError = Marshal.GetLastWin32Error();
                long source = 0L;
                int ReturnedValue = DebuggingDeclarations.FormatMessage(DebuggingDeclarations.FORMAT_MESSAGE_FROM_SYSTEM | DebuggingDeclarations.FORMAT_MESSAGE_IGNORE_INSERTS, ref source, LastError, 0, buffer, 0x80, 0);
                cMessage = buffer.ToString();
                // FormatMessage returns the character count, and the last two characters (the
                // system text's trailing line break) are cut. On any exception an empty string is
                // returned.
                if (ReturnedValue > 2)
                {
                    cMessage = cMessage.Remove(ReturnedValue - 2, 2);
                }
                cMessage = "\n" + FunctionName + "\n  Result = " + cMessage.TrimEnd('\0') + "\n";
            }
            catch (Exception)
            {
            }
            return cMessage;
        }
    }
}
