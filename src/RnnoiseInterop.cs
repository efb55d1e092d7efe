using System;
using System.Runtime.InteropServices;

namespace WhisperUI
{
    /// <summary>
    /// C# P/Invoke wrapper for the RNNoise native library.
    /// </summary>
    public static class RnnoiseInterop
    {
        private const string DLL = "ixrevik-rnnoise.dll";

        /// <summary>
        /// Apply RNNoise noise suppression to a file and save the result.
        /// </summary>
        /// <param name="inputPath">Path to the source file.</param>
        /// <param name="outputPath">Path where the noise-suppressed file will be written.</param>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int rnnoise_process_file(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string inputPath,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string outputPath);

        /// <summary>
        /// Get the last error message from the native DLL.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr rnnoise_get_error();

        /// <summary>
        /// Convenience method to get a managed error string.
        /// </summary>
        public static string GetError()
        {
            var ptr = rnnoise_get_error();
            if (ptr == IntPtr.Zero) return null;
            return Marshal.PtrToStringUTF8(ptr);
        }
    }
}
