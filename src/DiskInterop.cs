/*
 * Declares cdecl calls into a native disk-scanning library, plus a pointer-to-string helper. Every
 * call after disk_scan takes an int scanId, and the results come back as pointers for PtrToString
 * to copy.
 */
using System;
using System.Runtime.InteropServices;

namespace WhisperUI
{
    /// <summary>
    /// P/Invoke bindings for the native disk scanning library (ixrevik-disk.dll).
    /// </summary>
    public static class DiskInterop
    {
        private const string DLL = "ixrevik-disk.dll";

        /// <summary>
        /// The explicit LPUTF8Str on path takes precedence over CharSet.Ansi, so the path is sent
        /// as UTF-8; followSymlinks is an int, not a bool.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int disk_scan(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string path,
            int depth,
            int followSymlinks);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int disk_scan_status(int scanId);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern nint disk_scan_result(int scanId);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern void disk_scan_cancel(int scanId);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern nint disk_get_top(int scanId, int n);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern nint disk_get_extensions(int scanId);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern void disk_free(int scanId);

        public static string? PtrToString(nint ptr)
        {
            // Returns null rather than an empty string for a zero pointer, unlike
            // Aria2Interop.PtrToStringUtf8.
            if (ptr == IntPtr.Zero) return null;
            return Marshal.PtrToStringUTF8(ptr);
        }
    }
}
