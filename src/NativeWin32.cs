/*
 * Declares the Win32 structures, callbacks and functions for finding, inspecting, focusing and
 * messaging windows, and for walking processes and threads through Toolhelp snapshots. Every
 * member is a plain P/Invoke declaration, so callers fill the structures, pass the delegates and
 * release any snapshot handle themselves.
 */
using System;
using System.Runtime.InteropServices;

namespace WebEcs
{
    public static class NativeWin32
    {
        //*******************//
        // Structures        //
        //*******************//
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct STRINGBUFFER
        {
            /// <summary>
            /// ByValTStr with SizeConst 256 marshals an inline buffer of 256 characters, ANSI or
            /// wide as CharSet.Auto chooses. The nMaxCount passed with it to GetWindowText or
            /// GetClassName must therefore be at most 256.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string szText;
        }

        /// <summary>
        /// Field order and types follow the Win32 layout. dwSize must be set to Marshal.SizeOf of
        /// this struct before Process32First, or the call fails.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct PROCESSENTRY32
        {
            public UInt32 dwSize;
            public UInt32 cntUsage;
            public UInt32 th32ProcessID;
            /// <summary>
            /// IntPtr makes this field 4 or 8 bytes to match the pointer size, which keeps the
            /// later field offsets right in both 32-bit and 64-bit processes.
            /// </summary>
            public IntPtr th32DefaultHeapID;
            public UInt32 th32ModuleID;
            public UInt32 cntThreads;
            public UInt32 th32ParentProcessID;
            public Int32 pcPriClassBase;
            public UInt32 dwFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szExeFile;
        }

        /// <summary>
        /// This struct has no strings, so it needs no CharSet. th32ThreadId is an int, so it can be
        /// passed straight to EnumThreadWindows and AttachThreadInput.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct THREADENTRY32
        {
            public UInt32 dwSize;
            public UInt32 cntUsage;
            public int th32ThreadId;
            public UInt32 th32OwnerProcessID;
            public Int32 tpBasePri;
            public Int32 tpDeltaPri;
            public UInt32 dwFlags;
        }

        //*******************//
        // Callbacks         //
        //*******************//
        public delegate bool EnumThreadProc(IntPtr hWnd, IntPtr lParam);
        /// <summary>
        /// Both callbacks return true to move on to the next window and false to stop the
        /// enumeration early.
        /// </summary>
        public delegate bool WndEnumProc(IntPtr hWnd, IntPtr lParam);

        //*******************//
        // user32            //
        //*******************//
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        /// <summary>
        /// The string overload marshals lParam as a pointer to the text, which is what messages
        /// such as WM_SETTEXT expect.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, string lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetWindowText(IntPtr hWnd, out STRINGBUFFER lpString, int nMaxCount);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetClassName(IntPtr hWnd, out STRINGBUFFER lpClassName, int nMaxCount);

        /// <summary>
        /// A null class or title matches any window. IntPtr.Zero as hwndChildAfter starts the
        /// search at the first child, and IntPtr.Zero as hwndParent searches top-level windows.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll")]
        public static extern bool EnumThreadWindows(int dwThreadId, EnumThreadProc lpfn, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool EnumChildWindows(IntPtr hWndParent, WndEnumProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr GetParent(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool IsWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr SetActiveWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr SetFocus(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int GetWindowThreadProcessId(IntPtr hWnd, int lpdwProcessId);

        /// <summary>
        /// Attaching the calling thread's input to another thread lets SetFocus and SetActiveWindow
        /// act on that thread's windows. Calling again with false detaches the two.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool AttachThreadInput(int idAttach, int idAttachTo, bool fAttach);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool BringWindowToTop(IntPtr hWnd);

        //*******************//
        // kernel32          //
        //*******************//
        [DllImport("kernel32.dll")]
        public static extern int GetCurrentThreadId();

        /// <summary>
        /// On failure this returns INVALID_HANDLE_VALUE, not IntPtr.Zero. A valid snapshot handle
        /// is released with CloseHandle.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern IntPtr CreateToolhelp32Snapshot(UInt32 dwFlags, UInt32 th32ProcessID);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool Process32First(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool Process32Next(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

        [DllImport("kernel32.dll")]
        public static extern bool Thread32First(IntPtr hSnapshot, ref THREADENTRY32 lpte);

        [DllImport("kernel32.dll")]
        public static extern bool Thread32Next(IntPtr hSnapshot, ref THREADENTRY32 lpte);

        [DllImport("kernel32.dll")]
        public static extern bool CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll")]
        public static extern void ExitProcess(uint uExitCode);
    }
}
