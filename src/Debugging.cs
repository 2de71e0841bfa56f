namespace _1258_Manager
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    public class Debugging
    {
        /// <summary>
        /// Builds a text line with the function name and the system message for the last Win32
        /// error. Any exception is swallowed, so the caller may get an empty or partial string.
        /// </summary>
        internal string ResultOfAPICall(string FunctionName)
        {
            int LastError;
            string cMessage = string.Empty;
            try
            {
                cMessage = new string('\0', 0x81);
                LastError = Marshal.GetLastWin32Error();
                long source = 0L;
                int ReturnedValue = DebuggingDeclarations.FormatMessage(0x1000, ref source, LastError, 0, cMessage, 0x80, 0);
                // The trailing two characters are cut off when the message is longer than two
                // characters.
                if (ReturnedValue > 2)
                {
                    cMessage = cMessage.Remove(ReturnedValue - 2, 2);
                }
                string[] textArray1 = new string[] { "\n", FunctionName, "\n  Result = ", cMessage.TrimEnd(new char[1]), "\n" };
                cMessage = string.Concat(textArray1);
            }
            catch (Exception)
            {
            }
            return cMessage;
        }
    }
}
