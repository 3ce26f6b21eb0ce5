/*
 * Declares the Windows API that the program calls from kernel32, user32, cryptui and wininet. The
 * imports fall into a few groups: mapping a view of shared memory, the session, tick-count and
 * thread queries, finding windows and controls and bringing a window to the front, a dialog that
 * shows a certificate, and walking and deleting WinINet URL cache entries. Imports marked
 * SetLastError let a caller read the Win32 error code with Marshal.GetLastWin32Error right after a
 * call fails.
 */
using System;
using System.Runtime.InteropServices;

namespace PelvoVo
{
    /// <summary>
    /// The Windows API that the program calls. The libraries are named without ".dll": Windows
    /// accepts that, and Mono then loads the stand-ins (stubs/win32.c) from the exe's folder.
    /// </summary>
    static class Win
    {
        public static class Api
        {
            /// <summary>
            /// The access flag passed as dwDesiredAccess to MapViewOfFile to get a view that can be
            /// written to.
            /// </summary>
            public const uint FILE_MAP_WRITE = 0x0002;
            /// <summary>
            /// The message that, when sent to a button's window handle with zero wParam and lParam,
            /// makes the button act as if it were clicked.
            /// </summary>
            public const uint BM_CLICK = 0x00F5;

            /// <summary>
            /// Returns IntPtr.Zero on failure; the 64-bit offset is split into high and low 32-bit
            /// halves, and a byte count of zero maps up to the end of the mapping.
            /// </summary>
            [DllImport("kernel32", SetLastError = true)]
            public static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject, uint dwDesiredAccess, uint dwFileOffsetHigh, uint dwFileOffsetLow, IntPtr dwNumberOfBytesToMap);

            /// <summary>
            /// Takes the exact base address returned by MapViewOfFile.
            /// </summary>
            [DllImport("kernel32", SetLastError = true)]
            public static extern bool UnmapViewOfFile(IntPtr lpBaseAddress);

            [DllImport("kernel32", SetLastError = true)]
            public static extern bool ProcessIdToSessionId(uint dwProcessId, out uint pSessionId);

            /// <summary>
            /// Milliseconds since boot as a 64-bit count, so it does not wrap after about 49.7 days
            /// as GetTickCount does.
            /// </summary>
            [DllImport("kernel32")]
            public static extern ulong GetTickCount64();

            [DllImport("kernel32")]
            public static extern uint GetCurrentThreadId();

            [DllImport("user32")]
            public static extern IntPtr GetForegroundWindow();

            [DllImport("user32", SetLastError = true)]
            public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

            /// <summary>
            /// Joins or splits the input state of two threads, whose ids come from
            /// GetCurrentThreadId and GetWindowThreadProcessId; an attach with true stays in effect
            /// until the same pair is detached with false.
            /// </summary>
            [DllImport("user32")]
            public static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool fAttach);

            [DllImport("user32")]
            public static extern bool SetForegroundWindow(IntPtr hWnd);

            [DllImport("user32", SetLastError = true)]
            public static extern bool BringWindowToTop(IntPtr hWnd);

            /// <summary>
            /// Synchronous: it returns only after the target window's thread has handled the
            /// message. No CharSet is needed because every argument is a handle or an integer.
            /// </summary>
            [DllImport("user32", EntryPoint = "SendMessageW")]
            public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

            /// <summary>
            /// Takes effect only for windows created after the call.
            /// </summary>
            [DllImport("user32")]
            public static extern bool SetProcessDPIAware();

            /// <summary>
            /// A zero parent searches top-level windows, a zero hwndChildAfter starts at the first
            /// child, and a null class or title matches any window.
            /// </summary>
            [DllImport("user32", EntryPoint = "FindWindowExW", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

            /// <summary>
            /// Returns IntPtr.Zero when the dialog has no control with that id.
            /// </summary>
            [DllImport("user32", SetLastError = true)]
            public static extern IntPtr GetDlgItem(IntPtr hDlg, int nIDDlgItem);

            /// <summary>
            /// With dwContextType 1, pvContext is a certificate context such as
            /// X509Certificate.Handle.
            /// </summary>
            [DllImport("cryptui", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern bool CryptUIDlgViewContext(uint dwContextType, IntPtr pvContext, IntPtr hwnd, string pwszTitle, uint dwFlags, IntPtr pvReserved);

            /// <summary>
            /// Mirrors the native entry header field by field; the pointer fields point into the
            /// same variable-length buffer that holds the header.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct INTERNET_CACHE_ENTRY_INFOW
            {
                public uint dwStructSize;
                public IntPtr lpszSourceUrlName;
                public IntPtr lpszLocalFileName;
                public uint CacheEntryType;
                public uint dwUseCount;
                public uint dwHitRate;
                public uint dwSizeLow;
                public uint dwSizeHigh;
                public System.Runtime.InteropServices.ComTypes.FILETIME LastModifiedTime;
                public System.Runtime.InteropServices.ComTypes.FILETIME ExpireTime;
                public System.Runtime.InteropServices.ComTypes.FILETIME LastAccessTime;
                public System.Runtime.InteropServices.ComTypes.FILETIME LastSyncTime;
                public IntPtr lpHeaderInfo;
                public uint dwHeaderInfoSize;
                public IntPtr lpszFileExtension;
                public uint dwExemptDelta;
            }

            /// <summary>
            /// Entries vary in length, so the buffer is an IntPtr. A buffer that is too small fails
            /// with ERROR_INSUFFICIENT_BUFFER and sets lpcbCacheEntryInfo to the size needed. The
            /// returned handle is zero on failure and otherwise must be closed with
            /// FindCloseUrlCache.
            /// </summary>
            [DllImport("wininet", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern IntPtr FindFirstUrlCacheEntryW(string lpszUrlSearchPattern, IntPtr lpFirstCacheEntryInfo, ref uint lpcbCacheEntryInfo);

            /// <summary>
            /// Uses the same buffer-size rule and fails with ERROR_NO_MORE_ITEMS once the
            /// enumeration is exhausted.
            /// </summary>
            [DllImport("wininet", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern bool FindNextUrlCacheEntryW(IntPtr hEnumHandle, IntPtr lpNextCacheEntryInfo, ref uint lpcbCacheEntryInfo);

            [DllImport("wininet", SetLastError = true)]
            public static extern bool FindCloseUrlCache(IntPtr hEnumHandle);

            [DllImport("wininet", EntryPoint = "DeleteUrlCacheEntryW", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern bool DeleteUrlCacheEntry(string lpszUrlName);
        }
    }
}
