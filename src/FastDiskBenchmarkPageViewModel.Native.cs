/*
 * Declares the cdecl entry points of a native disk benchmark library and wraps the calls that
 * return strings, so callers get managed UTF-8 strings. A session begins with diskbench_start,
 * which returns an integer id. That id is then passed to status, progress, result, cancel and
 * free. Progress and Result turn a null pointer into an empty string.
 */
using System;
using System.Runtime.InteropServices;

namespace WhisperUI
{
    // P/Invoke wrapper around the native diskbench lib.
    public static class DiskbenchInterop
    {
        private const string DLL = "ixrevik-diskbench.dll";

        // states
        public const int STATE_IDLE = 0;
        /// <summary>
        /// These are the values returned by diskbench_status. The view model treats DONE,
        /// CANCELLED, ERROR and any negative value as terminal.
        /// </summary>
        public const int STATE_PREPARING = 1;
        public const int STATE_RUNNING = 2;
        public const int STATE_DONE = 3;
        public const int STATE_CANCELLED = 4;
        public const int STATE_ERROR = 5;

        // test masks
        public const int MASK_ALL = 255;

        /// <summary>
        /// Callers treat a negative return as a failed start and a non-negative one as the session
        /// id.
        /// </summary>
        [DllImport(DLL, EntryPoint = "diskbench_start", CallingConvention = CallingConvention.Cdecl)]
        public static extern int diskbench_start([MarshalAs(UnmanagedType.LPUTF8Str)] string dirPath, int fileSizeMb, int testMask, int durationMs);

        [DllImport(DLL, EntryPoint = "diskbench_status", CallingConvention = CallingConvention.Cdecl)]
        public static extern int diskbench_status(int id);

        /// <summary>
        /// This returns a pointer to a UTF-8 JSON string. It is reached only through Progress,
        /// which copies it with PtrToStringUTF8 and does not free it.
        /// </summary>
        [DllImport(DLL, EntryPoint = "diskbench_progress", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr diskbench_progress_ptr(int id);

        [DllImport(DLL, EntryPoint = "diskbench_result", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr diskbench_result_ptr(int id);

        [DllImport(DLL, EntryPoint = "diskbench_cancel", CallingConvention = CallingConvention.Cdecl)]
        public static extern void diskbench_cancel(int id);

        [DllImport(DLL, EntryPoint = "diskbench_free", CallingConvention = CallingConvention.Cdecl)]
        public static extern void diskbench_free(int id);

        [DllImport(DLL, EntryPoint = "diskbench_version", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr diskbench_version_ptr();

        public static string Progress(int id) => Marshal.PtrToStringUTF8(diskbench_progress_ptr(id)) ?? "";
        public static string Result(int id) => Marshal.PtrToStringUTF8(diskbench_result_ptr(id)) ?? "";
        public static string Version()
        {
            // The try/catch means a missing or unloadable library yields an empty string instead
            // of an exception. The view model reads that empty string as the engine failing to
            // load.
            try { return Marshal.PtrToStringUTF8(diskbench_version_ptr()) ?? ""; }
            catch { return ""; }
        }
    }
}
