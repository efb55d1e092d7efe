/*
 * Binds the cdecl exports of a native RAM vault library, each resolved through one shared
 * search-path set, and turns its UTF-8 string results into managed strings through one helper. A
 * vault is created with a backend number and a capacity in bytes, filled from file paths or byte
 * arrays, read back by integer id to a path or a caller buffer, and emptied by remove, wipe or
 * destroy. List and stats come back as text that the wrappers name JSON.
 */
using System.Runtime.InteropServices;

namespace WhisperUI;

/// <summary>
/// P/Invoke surface over the native library <c>ixrevik-ramvault.dll</c>.
/// </summary>
public static class RamVaultInterop
{
    private const string DLL = "ixrevik-ramvault.dll";

    // The library is looked up in the assembly directory and the application
    // directory; its own dependencies are resolved through the DLL directory.
    private const DllImportSearchPath SearchPaths =
        DllImportSearchPath.AssemblyDirectory |
        DllImportSearchPath.UseDllDirectoryForDependencies |
        DllImportSearchPath.ApplicationDirectory;

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(SearchPaths)]
    public static extern nint ramvault_version();

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(SearchPaths)]
    public static extern nint ramvault_last_error();

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(SearchPaths)]
    public static extern int ramvault_create(int backend, long capacityBytes);

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(SearchPaths)]
    public static extern void ramvault_destroy();

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(SearchPaths)]
    public static extern int ramvault_put([MarshalAs(UnmanagedType.LPUTF8Str)] string srcPath);

    /// <summary>
    /// Strings here and in put and get are marshalled as null-terminated UTF-8, so names outside
    /// ASCII keep their characters.
    /// </summary>
    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(SearchPaths)]
    public static extern int ramvault_put_data(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string name,
        byte[] data, long len);

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(SearchPaths)]
    public static extern int ramvault_get(int id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string dstPath);

    /// <summary>
    /// The caller owns buf and passes its capacity as bufLen; the long result is returned
    /// unchanged, and id is the same int that get and remove take.
    /// </summary>
    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(SearchPaths)]
    public static extern long ramvault_get_data(int id, byte[] buf, long bufLen);

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(SearchPaths)]
    public static extern int ramvault_remove(int id);

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(SearchPaths)]
    public static extern int ramvault_wipe();

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(SearchPaths)]
    public static extern nint ramvault_list();

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(SearchPaths)]
    public static extern nint ramvault_stats();

    /// <summary>Copies a UTF-8 C string returned by the library into a
    /// managed string; a null pointer yields an empty string.</summary>
    public static string PtrToString(nint p) =>
        Marshal.PtrToStringUTF8(p) ?? string.Empty;

    /// <summary>
    /// All four wrappers go through PtrToString, so a null pointer from any export becomes an empty
    /// string rather than null.
    /// </summary>
    public static string Version()    => PtrToString(ramvault_version());
    public static string LastError()  => PtrToString(ramvault_last_error());
    /// <summary>
    /// Unlike the RAM-disk stats wrapper, these return an empty string and not "{}" when the
    /// pointer is null.
    /// </summary>
    public static string ListJson()   => PtrToString(ramvault_list());
    public static string StatsJson()  => PtrToString(ramvault_stats());
}
