/*
 * Declares Win32 exports from kernel32, gdi32, user32, urlmon and shell32 for the launcher parts;
 * each method maps onto the export of the same name with no logic of its own, so marshaling
 * attributes decide behaviour.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace EvdeVel.Common
{
    /// <summary>
    /// The Win32 functions that the launcher calls.
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// Capacity for StringBuilder buffers that Win32 fills, such as the path
        /// SHGetSpecialFolderPath writes.
        /// </summary>
        public const int MAX_PATH = 260;
        public const int URLMON_OPTION_USERAGENT = 0x10000001;

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        public static extern void OutputDebugStringA(string lpOutputString);

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error give the reason after a false return.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool AttachConsole(int dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool FreeConsole();

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// Returns the count of characters copied into retVal; size should match retVal's capacity,
        /// and def is copied when the key is missing.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int GetPrivateProfileString(string section, string key, string def,
            StringBuilder retVal, int size, string filePath);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern bool WritePrivateProfileString(string section, string key, string val, string filePath);

        /// <summary>
        /// The returned handle must be released with DeleteDC.
        /// </summary>
        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateDC(string lpszDriver, string lpszDevice, string lpszOutput, IntPtr lpInitData);

        [DllImport("gdi32.dll")]
        public static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteDC(IntPtr hdc);

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// SpiderHost uses this to place its spider form inside the launcher's window.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        /// <summary>
        /// With URLMON_OPTION_USERAGENT, sets the user agent for urlmon requests in this process;
        /// dwBufferLength is the string's length.
        /// </summary>
        [DllImport("urlmon.dll", CharSet = CharSet.Ansi)]
        public static extern int UrlMkSetSessionOption(int dwOption, string pBuffer, int dwBufferLength, int dwReserved);

        /// <summary>
        /// lpszPath needs a capacity of at least MAX_PATH.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, StringBuilder lpszPath, int nFolder, bool fCreate);
    }
}
