/*
 * Declares the cdecl entry points of a native RAM-disk library and wraps its string-returning
 * calls as managed strings, while start, stop, mount and unmount pass their native int results
 * straight through.
 */
using System.Runtime.InteropServices;

namespace WhisperUI;

/// <summary>
/// P/Invoke surface over the native library <c>ixrevik-ramdisk.dll</c>:
/// a memory-backed disk served on a port and mountable as a drive letter.
/// </summary>
public static class RamDiskInterop
{
    private const string DLL = "ixrevik-ramdisk.dll";

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    static extern nint ramdisk_version();

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    static extern nint ramdisk_last_error();

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    public static extern int ramdisk_start(long sizeBytes, int port);

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    public static extern int ramdisk_stop();

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    public static extern int ramdisk_mount(byte letter);

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    public static extern int ramdisk_unmount();

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    static extern nint ramdisk_stats();

    /// <summary>
    /// PtrToStringAnsi returns null for a null pointer, so version and last error fall back to an
    /// empty string.
    /// </summary>
    public static string Version()   => Marshal.PtrToStringAnsi(ramdisk_version())   ?? "";
    public static string LastError() => Marshal.PtrToStringAnsi(ramdisk_last_error()) ?? "";
    /// <summary>
    /// Stats fall back to "{}" so a JSON reader still gets an empty object.
    /// </summary>
    public static string StatsJson() => Marshal.PtrToStringAnsi(ramdisk_stats())    ?? "{}";

    /// <summary>
    /// The letter is uppercased invariantly and cast to one byte, e.g. 'e' becomes 'E', byte 69.
    /// </summary>
    public static int Mount(char letter) => ramdisk_mount((byte)char.ToUpperInvariant(letter));
}
