using System;
using System.Runtime.InteropServices;

namespace _1258_Manager
{
    internal sealed class DebuggingDeclarations
    {

        // *** 
        // Constants
        // *** 

        public const short FORMAT_MESSAGE_FROM_SYSTEM = 0x1000;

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
            int dwLanguageZId,
            string lpBuffer,
            int nSize,
            int Arguments);
    }
}
