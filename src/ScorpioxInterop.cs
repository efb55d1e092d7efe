/*
 * Declares P/Invoke entry points into the native libsx library. They cover sending text and
 * images, receiving results, interrupting work, the working directory, settings, slash commands,
 * profiles and sessions, and registering native-to-managed callbacks. Strings the library returns
 * as IntPtr are NUL-terminated UTF-8. Recv, GetCwd and ConfigGet copy such a string into a managed
 * one and then release it with sx_free, while the raw IntPtr externs leave that release to their
 * callers. ConfigSave maps tier names to numeric levels, and ConfigGet and ConfigSave turn
 * exceptions into null and -1.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace WhisperUI
{
    public static class ScorpioxInterop
    {
        /// <summary>
        /// Has no extension, so the runtime adds the platform suffix when it loads the library;
        /// SetDllDirectory can add a Windows search folder before the first call.
        /// </summary>
        private const string DLL = "libsx";

        /// <summary>
        /// The pointer is a JSON string owned by the library. A delegate passed to native code must
        /// stay referenced by the caller, or the garbage collector may free it while the library
        /// still calls it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void SxEventCallback(IntPtr json);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl,
                   CharSet = CharSet.Ansi)]
        public static extern int sx_init(string repo, string model, string provider);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl,
                   CharSet = CharSet.Ansi)]
        public static extern void sx_set_exe_dir(string path);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl,
                   CharSet = CharSet.Ansi)]
        public static extern void sx_set_model(string model);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl,
                   CharSet = CharSet.Ansi)]
        public static extern int sx_send([MarshalAs(UnmanagedType.LPUTF8Str)] string message);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl,
                   CharSet = CharSet.Ansi)]
        public static extern int sx_send_image([MarshalAs(UnmanagedType.LPUTF8Str)] string message, [MarshalAs(UnmanagedType.LPUTF8Str)] string image_path);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr sx_recv();

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern void sx_free(IntPtr ptr);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sx_is_busy();

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern void sx_shutdown();

        // Event streaming callback
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern void sx_set_callback(SxEventCallback cb);

        /// <summary>
        /// Receives a pointer to request JSON and returns a pointer as its reply; HostStrdup gives
        /// a library-produced pointer from a managed string.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IntPtr SxRequestCallback(IntPtr requestJson);

        // Permission / ask_user request callbacks
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern void sx_set_permission_callback(SxRequestCallback cb);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern void sx_set_askuser_callback(SxRequestCallback cb);

        /// <summary>
        /// Takes raw bytes rather than a string, so HostStrdup must supply the terminating zero
        /// itself.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl,
            EntryPoint = "sx_host_strdup")]
        private static extern IntPtr sx_host_strdup(byte[] utf8);

        // Interrupt in-flight operation
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sx_interrupt();

        // Working directory
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr sx_getcwd(); // UTF-8 string, free with sx_free

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Ansi)]
        public static extern int sx_chdir([MarshalAs(UnmanagedType.LPUTF8Str)] string path);

        // Settings
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Ansi)]
        public static extern IntPtr sx_config_get_value(string key);
        // levels: 0=default 1=global 2=user 3=project
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Ansi)]
        public static extern int sx_config_save_value_to(string key, string value, int level);

        // Slash-commands
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sx_slashcmd_count();

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr sx_slashcmd_list();

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Ansi)]
        public static extern IntPtr sx_slashcmd_suggest(string prefix);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sx_slashcmd_reload_commands();

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Ansi)]
        public static extern int sx_slashcmd_exec(string command);

        // Profiles
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr sx_profile_list();

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr sx_profile_active();

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sx_config_refresh();

        // Sessions
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr sx_session_list();

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern bool SetDllDirectory(string lpPathName);

        /// <summary>
        /// Appends "\0" before encoding so the bytes end in a terminator: "ok" becomes 6F 6B 00. A
        /// null input returns IntPtr.Zero without calling the library.
        /// </summary>
        public static IntPtr HostStrdup(string s)
        {
            if (s == null) return IntPtr.Zero;
            return sx_host_strdup(Encoding.UTF8.GetBytes(s + "\0"));
        }

        /// <summary>
        /// Counts bytes up to the first zero, so the length is in bytes rather than characters: "é"
        /// is C3 A9, giving a length of 2 and one character. It does not free the pointer.
        /// </summary>
        public static string PtrToStringUtf8(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero) return null;
            int len = 0;
            while (Marshal.ReadByte(ptr, len) != 0) len++;
            if (len == 0) return string.Empty;
            byte[] buf = new byte[len];
            Marshal.Copy(ptr, buf, 0, len);
            return Encoding.UTF8.GetString(buf);
        }

        public static string Recv()
        {
            // The string is copied before sx_free, because the buffer can no longer be read once
            // it has been released. A zero pointer gives null, which is different from an empty
            // string.
            IntPtr p = sx_recv();
            if (p == IntPtr.Zero) return null;
            string s = PtrToStringUtf8(p);
            sx_free(p);
            return s;
        }

        public static string GetCwd()
        {
            IntPtr p = sx_getcwd();
            if (p == IntPtr.Zero) return null;
            string s = PtrToStringUtf8(p);
            sx_free(p);
            return s;
        }

        public static string ConfigGet(string key)
        {
            // Any exception, including a failure to load the library, gives null.
            try
            {
                var ptr = sx_config_get_value(key);
                if (ptr == IntPtr.Zero) return null;
                var result = PtrToStringUtf8(ptr);
                sx_free(ptr);
                return result;
            }
            catch { return null; }
        }

        /// <summary>
        /// The match is case-sensitive, and any other name falls back to level 2: "project" gives
        /// 3, but "Project" gives 2.
        /// </summary>
        private static int TierToLevel(string tier) => tier switch
        {
            "default" => 0, "global" => 1, "user" => 2, "project" => 3, _ => 2,
        };

        public static int ConfigSave(string key, string value, string tier = "user")
        {
            // Returns the library's own result code, or -1 if the call throws.
            try
            {
                return sx_config_save_value_to(key, value, TierToLevel(tier));
            }
            catch { return -1; }
        }

        public static string ConfigGetTier(string key)
        {
            return "unknown";
        }
    }
}
