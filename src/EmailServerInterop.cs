/*
 * Binds a native email-server library and wraps two of its pointer-returning calls as string
 * methods. Every import names the library file directly and limits loader search to the assembly
 * directory, the application directory and the DLL directory for dependencies. The two
 * pointer-returning imports are private, so callers reach them only through GetConfig and
 * GetInbox, which copy the UTF-8 text into managed strings.
 */
using System;
using System.Runtime.InteropServices;

namespace WhisperUI
{
    /// <summary>
    /// P/Invoke bindings for the native email server library.
    /// </summary>
    public static class EmailServerInterop
    {
        /// <summary>
        /// Each of the seven imports repeats the same file name and search attribute instead of
        /// sharing a constant, so a rename must touch all seven.
        /// </summary>
        [DllImport("ixrevik-email.dll", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory | DllImportSearchPath.UseDllDirectoryForDependencies | DllImportSearchPath.ApplicationDirectory)]
        public static extern int email_server_start(int port, [MarshalAs(UnmanagedType.LPUTF8Str)] string config_json);

        [DllImport("ixrevik-email.dll", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory | DllImportSearchPath.UseDllDirectoryForDependencies | DllImportSearchPath.ApplicationDirectory)]
        public static extern void email_server_stop();

        [DllImport("ixrevik-email.dll", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory | DllImportSearchPath.UseDllDirectoryForDependencies | DllImportSearchPath.ApplicationDirectory)]
        public static extern int email_server_status();

        [DllImport("ixrevik-email.dll", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory | DllImportSearchPath.UseDllDirectoryForDependencies | DllImportSearchPath.ApplicationDirectory)]
        private static extern nint email_server_get_config();

        [DllImport("ixrevik-email.dll", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory | DllImportSearchPath.UseDllDirectoryForDependencies | DllImportSearchPath.ApplicationDirectory)]
        public static extern int email_server_send(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string to,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string subject,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string body);

        [DllImport("ixrevik-email.dll", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory | DllImportSearchPath.UseDllDirectoryForDependencies | DllImportSearchPath.ApplicationDirectory)]
        public static extern int email_server_get_inbox_count([MarshalAs(UnmanagedType.LPUTF8Str)] string mailbox);

        /// <summary>
        /// Offset and limit are passed through unchanged, and nothing on this side checks them for
        /// negative values.
        /// </summary>
        [DllImport("ixrevik-email.dll", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory | DllImportSearchPath.UseDllDirectoryForDependencies | DllImportSearchPath.ApplicationDirectory)]
        private static extern nint email_server_get_inbox(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string mailbox,
            int offset,
            int limit);

        public static string GetConfig()
        {
            var ptr = email_server_get_config();
            // A zero pointer makes Marshal.PtrToStringUTF8 return null, which is mapped here to an
            // empty string.
            return Marshal.PtrToStringUTF8(ptr) ?? "";
        }

        public static string GetInbox(string mailbox, int offset, int limit)
        {
            var ptr = email_server_get_inbox(mailbox, offset, limit);
            // Falls back to "[]", the text of an empty JSON array, rather than to an empty string
            // as GetConfig does, so a null pointer still yields array-shaped text.
            return Marshal.PtrToStringUTF8(ptr) ?? "[]";
        }
    }
}
