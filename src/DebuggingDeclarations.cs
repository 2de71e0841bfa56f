/*
 * Declares the Win32 FormatMessage call, which writes the message text for a system error code
 * into a caller-supplied StringBuilder, plus two flag values for it.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace _1258_Manager
{
    internal sealed class DebuggingDeclarations
    {

        // *** 
        // Constants
        // *** 

        public const short FORMAT_MESSAGE_FROM_SYSTEM = 0x1000;
        /// <summary>
        /// ORed into dwFlags, these take the text from the system message table and leave inserts
        /// unexpanded, so Arguments can be passed as zero.
        /// </summary>
        public const short FORMAT_MESSAGE_IGNORE_INSERTS = 0x200;

        // ***
        // API declarations.
        // ***

        //  Returns a message defining a system error code.

        [DllImport("kernel32.dll",
            EntryPoint = "FormatMessage",
            CharSet = CharSet.Auto, SetLastError = false)]

        public static extern int FormatMessage(int dwFlags,
            ref Int64 lpSource,
            int dwMessageId,
            int dwLanguageId,
            StringBuilder lpBuffer,
            int nSize,
            int Arguments);
    }
}
