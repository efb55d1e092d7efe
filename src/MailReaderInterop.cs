/*
 * Binds a native mail-reader library and exposes each private import through a public wrapper that
 * turns its pointer result into a managed string. Five of the six reading calls take the same
 * maildir and account pair. The wrappers keep no state between calls, and Cleanup forwards to
 * mail_reader_cleanup. Ptr maps null pointers to empty strings, so no wrapper returns null.
 */
using System;
using System.Runtime.InteropServices;

namespace WhisperUI
{
    /// <summary>
    /// P/Invoke bindings for the native mail-reader library.
    /// </summary>
    public static class MailReaderInterop
    {
        /// <summary>
        /// All seven imports use this name, and they also share one search-path attribute that
        /// limits lookup to the assembly and application directories.
        /// </summary>
        private const string DLL = "ixrevik-mail-reader.dll";

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory | DllImportSearchPath.UseDllDirectoryForDependencies | DllImportSearchPath.ApplicationDirectory)]
        private static extern nint mail_reader_accounts([MarshalAs(UnmanagedType.LPUTF8Str)] string maildir);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory | DllImportSearchPath.UseDllDirectoryForDependencies | DllImportSearchPath.ApplicationDirectory)]
        private static extern nint mail_reader_list(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string maildir,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string account,
            int count);

        /// <summary>
        /// index is a plain int position passed as given, with no bounds check on this side.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory | DllImportSearchPath.UseDllDirectoryForDependencies | DllImportSearchPath.ApplicationDirectory)]
        private static extern nint mail_reader_read(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string maildir,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string account,
            int index);

        /// <summary>
        /// Takes the same maildir and account pair as mail_reader_read but selects a message by
        /// filename instead of by index.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory | DllImportSearchPath.UseDllDirectoryForDependencies | DllImportSearchPath.ApplicationDirectory)]
        private static extern nint mail_reader_read_file(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string maildir,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string account,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string filename);

        /// <summary>
        /// inBody is an int flag because the import takes a C-style integer; the Search wrapper
        /// supplies 1 or 0.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory | DllImportSearchPath.UseDllDirectoryForDependencies | DllImportSearchPath.ApplicationDirectory)]
        private static extern nint mail_reader_search(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string maildir,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string account,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string query,
            int inBody,
            int count);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory | DllImportSearchPath.UseDllDirectoryForDependencies | DllImportSearchPath.ApplicationDirectory)]
        private static extern nint mail_reader_unread(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string maildir,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string account,
            int count);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory | DllImportSearchPath.UseDllDirectoryForDependencies | DllImportSearchPath.ApplicationDirectory)]
        private static extern void mail_reader_cleanup();

        /// <summary>
        /// Handles null for every wrapper in one place: Marshal.PtrToStringUTF8 returns null for a
        /// zero pointer, which becomes "".
        /// </summary>
        private static string Ptr(nint p) => Marshal.PtrToStringUTF8(p) ?? "";

        public static string Accounts(string maildir) => Ptr(mail_reader_accounts(maildir));
        public static string List(string maildir, string account, int count) => Ptr(mail_reader_list(maildir, account, count));
        public static string Read(string maildir, string account, int index) => Ptr(mail_reader_read(maildir, account, index));
        public static string ReadFile(string maildir, string account, string filename) => Ptr(mail_reader_read_file(maildir, account, filename));
        public static string Search(string maildir, string account, string query, bool inBody, int count)
            => Ptr(mail_reader_search(maildir, account, query, inBody ? 1 : 0, count));
        public static string Unread(string maildir, string account, int count) => Ptr(mail_reader_unread(maildir, account, count));
        /// <summary>
        /// Forwards directly with no guard, so a repeated call, or a call made before any other,
        /// goes straight to the native side.
        /// </summary>
        public static void Cleanup() => mail_reader_cleanup();
    }
}
