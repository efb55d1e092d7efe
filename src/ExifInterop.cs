/*
 * Binds a native EXIF library whose string results come back as pointers, and adds helpers that
 * turn those pointers into nullable managed strings. ReadJson and Version pass the pointer
 * straight through PtrToString, so a zero pointer becomes null.
 */
using System;
using System.Runtime.InteropServices;

namespace WhisperUI
{
    /// <summary>
    /// P/Invoke bindings for the native EXIF library (ixrevik-exif.dll).
    /// </summary>
    public static class ExifInterop
    {
        private const string DLL = "ixrevik-exif.dll";

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr exif_version();

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr exif_read([MarshalAs(UnmanagedType.LPUTF8Str)] string path);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int exif_has_gps([MarshalAs(UnmanagedType.LPUTF8Str)] string path);

        /// <summary>
        /// mode is passed as a raw int, and no values for it are defined here.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int exif_strip(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string inPath,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string outPath,
            int mode);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int exif_supported([MarshalAs(UnmanagedType.LPUTF8Str)] string path);

        public static string? PtrToString(IntPtr ptr)
            => ptr == IntPtr.Zero ? null : Marshal.PtrToStringUTF8(ptr);

        /// <summary>
        /// Null propagates: when exif_read returns a zero pointer, ReadJson returns null instead of
        /// throwing.
        /// </summary>
        public static string? ReadJson(string path) => PtrToString(exif_read(path));
        public static string? Version() => PtrToString(exif_version());
    }
}
