/*
 * Declares the entry points of scorpiox-bgrm.dll with Cdecl calls and UTF-8 path strings; GetError
 * turns the library's error pointer into a managed string.
 */
using System;
using System.Runtime.InteropServices;

namespace WhisperUI
{
    /// <summary>
    /// P/Invoke interface for the background remover native library.
    /// </summary>
    public static class BgrmInterop
    {
        private const string DLL = "scorpiox-bgrm.dll";

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int bgrm_init(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string model_path);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int bgrm_process(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string input_path,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string output_path);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        private static extern nint bgrm_get_error();

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern void bgrm_shutdown();

        /// <summary>
        /// Returns null when the library hands back a zero pointer; otherwise reads a UTF-8 string
        /// up to its terminator.
        /// </summary>
        public static string? GetError()
        {
            nint ptr = bgrm_get_error();
            if (ptr == nint.Zero) return null;
            return Marshal.PtrToStringUTF8(ptr);
        }
    }
}
