/*
 * Declares cdecl entry points into one native download library, plus a helper that turns the
 * library's returned string pointers into managed text. Strings go in as UTF-8. Progress comes
 * back through out parameters. Error, file-list and version results come back as raw pointers that
 * callers pass to PtrToStringUtf8. Nothing here tracks state or enforces an order of calls.
 */
using System;
using System.Runtime.InteropServices;

namespace WhisperUI
{
    /// <summary>
    /// Direct P/Invoke bindings for the native aria2 download engine (ixrevik-aria2.dll).
    /// </summary>
    public static class Aria2Interop
    {
        /// <summary>
        /// The runtime loader resolves this library when the first of these methods is called, so a
        /// missing file surfaces then as DllNotFoundException rather than at startup.
        /// </summary>
        private const string DLL = "ixrevik-aria2.dll";

        // Download status codes
        public const int STATUS_QUEUED = 0;
        public const int STATUS_DOWNLOADING = 1;
        public const int STATUS_PAUSED = 2;
        public const int STATUS_COMPLETE = 3;
        public const int STATUS_ERROR = 4;
        public const int STATUS_SEEDING = 5;
        /// <summary>
        /// This is the only negative named code; the others run from 0 to 5.
        /// </summary>
        public const int STATUS_NOT_FOUND = -1;

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int aria2_dl_init();

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int aria2_dl_add_uri(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string url,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string output_dir,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string? filename,
            int connections);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int aria2_dl_add_torrent(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string torrent_path,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string output_dir);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int aria2_dl_add_magnet(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string magnet_uri,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string output_dir);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int aria2_dl_pause(int download_id);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int aria2_dl_resume(int download_id);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int aria2_dl_cancel(int download_id);

        /// <summary>
        /// Each out value is written through a pointer to the caller's variable, and the int result
        /// is returned separately from them.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int aria2_dl_get_progress(
            int download_id,
            out double percent,
            out long speed_bps,
            out long total_bytes,
            out long downloaded_bytes);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int aria2_dl_get_status(int download_id);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr aria2_dl_get_error(int download_id);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr aria2_dl_get_files(int download_id);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int aria2_dl_get_active_count();

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int aria2_dl_run(int timeout_ms);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr aria2_dl_version();

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern void aria2_dl_shutdown();

        // Helper: marshal returned string pointer
        public static string PtrToStringUtf8(IntPtr ptr)
        {
            // This check comes first so that a null pointer yields an empty string; for example,
            // passing IntPtr.Zero returns "".
            if (ptr == IntPtr.Zero) return string.Empty;
            // Copies bytes up to the first zero byte and decodes them as UTF-8; the ?? covers a
            // null from the call, so the method never returns null.
            return Marshal.PtrToStringUTF8(ptr) ?? string.Empty;
        }
    }
}
